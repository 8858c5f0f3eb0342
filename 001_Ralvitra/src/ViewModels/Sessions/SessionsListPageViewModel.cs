/*
 * Lists the sessions of the project stored as LastProjectId in the application settings, fills
 * each session's LocationCount from its locations, and handles opening, creating, editing and
 * deleting sessions. OnPageLoad does the loading and is reached from OnNavigatedTo, from the
 * refresh command, and from IsActiveChanged when the tab becomes active; the loading flag makes a
 * call that arrives during a load return without work. Each action pairs a busy flag with
 * RaiseCanExecuteChanged so its command is disabled while it runs. The IsActiveChanged handler is
 * attached in the constructor and again on each arrival, and removed on leaving and in Destroy.
 */
using Ralvitra.Model.Session;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Base;
using Microsoft.AppCenter.Crashes;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism.Commands;
using Prism.Common;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ralvitra.ViewModels.Sessions
{
    public class SessionsListPageViewModel : BaseTabbedPageViewModel, ISessionsListPageViewModel
    {
        public Ralvitra.Model.Project.Project Project
        {
            get => project;
            set => SetProperty(ref project, value);
        }
        /// <summary>
        /// True while sessions load; the refresh command's CanExecute reads it.
        /// </summary>
        public bool RefreshingList
        {
            get => refrshingList;
            set => SetProperty(ref refrshingList, value);
        }
        public bool CreatingSession
        {
            get => creatingSession;
            set => SetProperty(ref creatingSession, value);
        }
        public bool DeletingSesison
        {
            get => deletingSession;
            set => SetProperty(ref deletingSession, value);
        }
        public bool NavigatingToLocationList
        {
            get => navigatingToLocationList;
            set => SetProperty(ref navigatingToLocationList, value);
        }
        /// <summary>
        /// True when the current project has at least one session.
        /// </summary>
        public bool HasData
        {
            get => hasData;
            set => SetProperty(ref hasData, value);
        }

        public ObservableCollection<RalvitraSession> Sessions
        {
            get => sessions;
            set => SetProperty(ref sessions, value);
        }

        public DelegateCommand LoadSessionsCommand { get; set; }
        public DelegateCommand CreateSessionCommand { get; set; }
        public DelegateCommand<RalvitraSession> SessionTappedCommand { get; set; }
        public DelegateCommand<RalvitraSession> SessionEditCommand { get; set; }
        public DelegateCommand<RalvitraSession> SessionDeleteCommand { get; set; }

        private readonly INavigationService navigationService;

        private readonly IModelProvider modelProvider;
        private readonly IPageDialogService dialogService;

        private bool refrshingList;
        private bool creatingSession;
        private bool deletingSession;
        private bool navigatingToLocationList;

        private ObservableCollection<RalvitraSession> sessions;
        private Ralvitra.Model.Project.Project project;

        private bool hasData;
        /// <summary>
        /// Unlike RefreshingList, which the delete path also sets, this flag is read and written
        /// only by OnPageLoad.
        /// </summary>
        private bool loading;

        public SessionsListPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IModelProvider modelProvider)
        {
            this.navigationService = navigationService;
            this.modelProvider = modelProvider;
            this.dialogService = dialogService;

            // Each CanExecute reads the matching busy flag; the edit command has none, so it is
            // always enabled.
            CreateSessionCommand = new DelegateCommand(CreateSessionTapped, () => !CreatingSession);

            LoadSessionsCommand = new DelegateCommand(LoadSessionList, () => !RefreshingList);
            SessionTappedCommand = new DelegateCommand<RalvitraSession>(SesisonTapped, s => !NavigatingToLocationList);
            SessionEditCommand = new DelegateCommand<RalvitraSession>(EditSessionTapped);
            SessionDeleteCommand = new DelegateCommand<RalvitraSession>(DeleteSessionTapped, s => !DeletingSesison);

            // Attached at construction; OnNavigatedTo removes and re-adds it so it stays attached
            // once.
            this.IsActiveChanged += HandleIsActiveTrue;
        }
        private async void HandleIsActiveTrue(object sender, EventArgs args)
        {
            // Only activation reloads; deactivation is ignored.
            if (!IsActive)
            {
                return;
            }

            await OnPageLoad();

        }

        private async void DeleteSessionTapped(RalvitraSession obj)
        {
            // The flag is also checked here, so a call that bypasses CanExecute cannot start a
            // second delete.
            if (obj != null && !DeletingSesison)
            {
                // Nothing is deleted unless the user answers Yes.
                var delete = await dialogService.DisplayAlertAsync("Delete Session", $"Are you sure you want to delete {obj.Name}", "Yes", "No");
                if (delete)
                {
                    DeletingSesison = true;
                    SessionDeleteCommand.RaiseCanExecuteChanged();
                    try
                    {
                        await this.modelProvider.DeleteRalvitraSession(obj.RalvitraSessionId);
                        // The delete flag is cleared before the reload, so a failed reload does
                        // not leave deleting disabled.
                        DeletingSesison = false;
                        SessionDeleteCommand.RaiseCanExecuteChanged();
                        RefreshingList = true;
                        LoadSessionsCommand.RaiseCanExecuteChanged();
                        // This reload repeats the steps of OnPageLoad but neither checks nor sets
                        // the loading flag.
                        try
                        {
                            var settings = await modelProvider.GetApplicationSettings();
                            var query = await modelProvider.GetRalvitraSessions(settings.LastProjectId.GetValueOrDefault());
                            var toList = query.ToList();
                            HasData = toList.Any();


                            foreach (var session in toList)
                            {
                                // One location query per session; a null result leaves that
                                // session's LocationCount unchanged.
                                var ql = await modelProvider.GetRalvitraLocations(session.RalvitraSessionId);
                                if (ql != null)
                                {
                                    session.LocationCount = ql.Count();
                                }
                            }

                            // The whole collection is replaced, so the view is notified through
                            // the Sessions property.
                            Sessions = new ObservableCollection<RalvitraSession>(toList);
                            RefreshingList = false;
                            LoadSessionsCommand.RaiseCanExecuteChanged();
                        }
                        catch (Exception e)
                        {
                            Crashes.TrackError(e);
                            RefreshingList = false;
                            LoadSessionsCommand.RaiseCanExecuteChanged();
                        }
                    }
                    catch (Exception e)
                    {
                        // Only failures of the delete itself land here; the list is then not
                        // reloaded.
                        Crashes.TrackError(e);
                        DeletingSesison = false;
                        SessionDeleteCommand.RaiseCanExecuteChanged();
                    }
                }
            }
        }

        private async void EditSessionTapped(RalvitraSession obj)
        {
            if (obj != null)
            {
                NavigationParameters np = new NavigationParameters();
                // The session is handed to the edit page under the key "Session".
                np.Add("Session", obj);
                try
                {
                    await navigationService.NavigateAsync("EditSessionPage", np);
                }
                catch (Exception e)
                {

                    Crashes.TrackError(e);
                }
            }
        }

        private async void SesisonTapped(RalvitraSession obj)
        {
            if (obj != null)
            {
                // Blocks further taps until the permission prompt and navigation finish; the reset
                // at the end runs on every path because both steps catch their own failures.
                NavigatingToLocationList = true;
                SessionTappedCommand.RaiseCanExecuteChanged();
                NavigationParameters nparma = new NavigationParameters();
                nparma.Add("Session", obj);
                try
                {
                    var locPermStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                    if(locPermStatus != PermissionStatus.Granted)
                    {
                        var resLocPermStatus = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                        locPermStatus = resLocPermStatus[Permission.Location];
                    }

                    // Granted opens the page; Unknown does nothing; any other status shows an
                    // alert.
                    if(locPermStatus == PermissionStatus.Granted)
                    {
                        try
                        {
                            // Pushes the tabbed session page with its info and location tabs,
                            // passing the tapped session as "Session".
                            await navigationService.NavigateAsync("RalvitraTabbedPage?createTab=SessionInfoPage&createTab=LocationListPage", nparma);
                        }
                        catch (Exception e)
                        {
                            Crashes.TrackError(e);
                        }
                    }                    
                    else if(locPermStatus != PermissionStatus.Unknown)
                    {
                        await dialogService.DisplayAlertAsync("Location Denied", "Session Page requires location permissions.", "OK");
                    }
                }
                catch (Exception e)
                {

                    Crashes.TrackError(e);
                }

                NavigatingToLocationList = false;
                SessionTappedCommand.RaiseCanExecuteChanged();
            }
        }

        private async void LoadSessionList()
        {
            await OnPageLoad();
        }

        private async void CreateSessionTapped()
        {
            CreatingSession = true;
            CreateSessionCommand.RaiseCanExecuteChanged();
            try
            {
                NavigationParameters nparam = new NavigationParameters();
                // The current Project value is handed to the create page under "Project".
                nparam.Add("Project", project);
                try
                {
                    await navigationService.NavigateAsync("CreateSessionPage", nparam);
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }

                
                // Cleared once NavigateAsync returns, whether or not it threw, since its failure
                // is caught just above.
                CreatingSession = false;
                CreateSessionCommand.RaiseCanExecuteChanged();

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                CreatingSession = false;
                CreateSessionCommand.RaiseCanExecuteChanged();
            }
            
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Removing before adding keeps a single subscription however often the page is
            // entered; removing a handler that is not attached does nothing.
            IsActiveChanged -= HandleIsActiveTrue;
            IsActiveChanged += HandleIsActiveTrue;
            // If a load started by tab activation is still running, this call returns at once.
            await OnPageLoad();


        }

        /// <summary>
        /// Unsubscribing here stops tab activation from reloading a page that has been left;
        /// OnNavigatedTo reloads it and subscribes again on return.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            IsActiveChanged -= HandleIsActiveTrue;
            base.OnNavigatedFrom(parameters);
        }
        /// <summary>
        /// Only detaches the handler; any failure is logged.
        /// </summary>
        public override void Destroy()
        {
            try
            {
                IsActiveChanged -= HandleIsActiveTrue;

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private async Task OnPageLoad()
        {
            // A call made while a load is running returns at once, so that caller gets no reload
            // of its own.
            if (!loading)
            {
                // Set before the first await so a call arriving while this one awaits sees it.
                this.loading = true;
                RefreshingList = true;
                LoadSessionsCommand.RaiseCanExecuteChanged();
                try
                {
                    var settings = await modelProvider.GetApplicationSettings();
                    // A missing LastProjectId becomes 0 here, so the list holds whatever
                    // GetRalvitraSessions returns for id 0 rather than failing.
                    var query = await modelProvider.GetRalvitraSessions(settings.LastProjectId.GetValueOrDefault());
                    var toList = query.ToList();
                    // Set before the location counts are filled, so it depends on the session
                    // count only.
                    HasData = toList.Any();


                    foreach (var session in toList)
                    {
                        var ql = await modelProvider.GetRalvitraLocations(session.RalvitraSessionId);
                        if (ql != null)
                        {
                            session.LocationCount = ql.Count();

                        }
                    }
                    // Assigned only after every count is filled, so the view never shows a list
                    // with counts still missing.
                    Sessions = new ObservableCollection<RalvitraSession>(toList);
                    RefreshingList = false;
                    LoadSessionsCommand.RaiseCanExecuteChanged();
                }
                catch (Exception e)
                {
                    // On failure the previous Sessions list stays in place and only the refresh
                    // state is reset.
                    Crashes.TrackError(e);
                    RefreshingList = false;
                    LoadSessionsCommand.RaiseCanExecuteChanged();

                }
                // Reached after success and after a caught failure, so later loads can run.
                this.loading = false;

            }
        }
    }
}

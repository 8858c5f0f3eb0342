/*
 * Shows the project list with a session count and a location count for each project. OnPageLoad
 * rebuilds the whole list. It runs on navigation to the page, when the tab becomes active, from
 * the refresh command and after a deletion, and the loading flag keeps two loads from overlapping.
 * Tapping a project stores it as LastProjectId, publishes ProjectSwitchedEvent, asks for location
 * permission and opens its tabbed detail page. Each command that can run long has a busy flag that
 * its CanExecute reads, so the flag is always followed by RaiseCanExecuteChanged.
 */
using Ralvitra.AppResources;
using Ralvitra.Events;
using Ralvitra.Model.App;
using Ralvitra.Model.Location;
using Ralvitra.Model.Project;
using Ralvitra.Model.Session;
using Ralvitra.Services.DataAccess;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Events;
using Prism.Logging;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ralvitra.ViewModels.Project
{
    public class ProjectsListPageViewModel : ViewModels.Base.BaseTabbedPageViewModel, IProjectsListViewModel
    {
        #region Fields 

        private readonly INavigationService navigationService;
        private readonly IModelProvider modelProvider;
        private readonly IPageDialogService dialogService;
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Replaced with a new collection on each load instead of being changed in place.
        /// </summary>
        private ObservableCollection<Model.Project.Project> projects;
        /// <summary>
        /// Set true by a deletion before it reloads, and reset by OnPageLoad on success and on
        /// failure. While true, LoadProjectsCommand can't execute.
        /// </summary>
        private bool refreshingList;
        private bool creatingProject;
        private bool deletingProject;
        private bool hasData;
        #endregion

        #region Const 
        public ProjectsListPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IModelProvider modelProvider, IEventAggregator eventAggregator)
        {
            this.navigationService = navigationService;
            this.modelProvider = modelProvider;
            this.dialogService = dialogService;
            this.eventAggregator = eventAggregator;
            // The predicate is read only when the command asks, so every change to CreatingProject
            // is followed by RaiseCanExecuteChanged.
            CreateProjectCommand = new DelegateCommand(
                () => CreateProjectTapped(),           //Action and 
                () => !CreatingProject                 //Predicate
            );
            LoadProjectsCommand = new DelegateCommand(() => LoadProjectsList(),
                () => !RefreshingList);
            ProjectTappedCommand = new DelegateCommand<Model.Project.Project>(ProjectTapped);
            ProjectEditCommand = new DelegateCommand<Model.Project.Project>(EditProjectTapped);
            // The project argument is ignored. Every deletion is blocked while any deletion is
            // running.
            ProjectDeleteCommand = new DelegateCommand<Model.Project.Project>(DeleteProjectTapped,
                (Model.Project.Project arg) =>
                {
                    return !DeletingProject;
                });
            // Subscribes here as well as in OnNavigatedTo, where the handler is removed before it
            // is added again so it is attached only once.
            this.IsActiveChanged += HandleIsActiveTrue;
        }
        #endregion

        #region Methods 

        /// <summary>
        /// Null projects are ignored. After confirmation the project is deleted, a LastProjectId
        /// that pointed at it is cleared and saved, the switch event is published and the list is
        /// reloaded. DeletingProject is reset on both the success and the failure path.
        /// </summary>
        private async void DeleteProjectTapped(Model.Project.Project obj)
        {
            if (obj != null)
            {
                if (await this.dialogService.DisplayAlertAsync("Delete Project", "Are you sure you want to delete " + obj.Name, "Yes", "No"))
                {
                    DeletingProject = true;
                    ProjectDeleteCommand.RaiseCanExecuteChanged();
                    try
                    {
                        AppSettings appsettings = await this.modelProvider.GetApplicationSettings();
                        await this.modelProvider.DeleteRalvitraProject(obj.RalvitraProjectId);
                        // Settings are changed only when the deleted project was the selected one,
                        // so the stored id never points at a removed project.
                        if (appsettings.LastProjectId == obj.RalvitraProjectId)
                        {
                            appsettings.LastProjectId = null;
                            await this.modelProvider.SaveAppSettings(appsettings);
                        }
                        // Published after any settings save, and also when the deleted project was
                        // not the selected one.
                        this.eventAggregator.GetEvent<ProjectSwitchedEvent>().Publish();
                        RefreshingList = true;
                        LoadProjectsCommand.RaiseCanExecuteChanged();
                        await OnPageLoad();
                        // Reached even when the reload failed, because OnPageLoad catches the
                        // error.
                        DeletingProject = false;
                        ProjectDeleteCommand.RaiseCanExecuteChanged();
                    }
                    catch (Exception e)
                    {
                        Crashes.TrackError(e);
                        DeletingProject = false;
                        ProjectDeleteCommand.RaiseCanExecuteChanged();
                    }
                }
            }
        }
        private async void EditProjectTapped(Model.Project.Project obj)
        {
            if (obj != null)
            {
                //Navigation parameter
                NavigationParameters param = new NavigationParameters();
                // The edit page receives the project object under the key "Project". A navigation
                // failure is only reported.
                param.Add("Project", obj);

                try { await this.navigationService.NavigateAsync("EditProjectPage", param); }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            }
        }
        /// <summary>
        /// The selection is saved and the event is published before the permission check. A denied
        /// permission still leaves the tapped project as the current one, without opening its page.
        /// </summary>
        private async void ProjectTapped(Model.Project.Project obj)
        {
            if (obj != null)
            {
                AppSettings appsettings = await this.modelProvider.GetApplicationSettings();
                appsettings.LastProjectId = obj.RalvitraProjectId;
                await this.modelProvider.SaveAppSettings(appsettings);
                this.eventAggregator.GetEvent<ProjectSwitchedEvent>().Publish();
                try
                {
                    var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Location);
                    if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        // Asked only when not already granted. The result for Location is read
                        // from the dictionary the request returns.
                        status = (await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(new Plugin.Permissions.Abstractions.Permission[] { Plugin.Permissions.Abstractions.Permission.Location }))[Plugin.Permissions.Abstractions.Permission.Location];
                    }

                    if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        // A relative navigation, so the tabbed detail page is pushed onto the
                        // current stack with the ProjectInfoPage and SessionsListPage tabs.
                        try { await this.navigationService.NavigateAsync("RalvitraTabbedPage?createTab=ProjectInfoPage&createTab=SessionsListPage"); }
                        catch (Exception e)
                        {
                            Crashes.TrackError(e); 
                        }
                    }
                    else if (status != Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
                    {
                        await this.dialogService.DisplayAlertAsync("Location Denied", "Project Page requires location permissions.", "OK");
                    }
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            }
        }
        /// <summary>
        /// Wraps the awaitable OnPageLoad in the void action that DelegateCommand takes.
        /// </summary>
        private async void LoadProjectsList()
        {
            await OnPageLoad();
        }
        private async void CreateProjectTapped()
        {
            // Blocks repeated taps while CreateProjectPage is opening. The flag is reset once
            // NavigateAsync returns or fails.
            CreatingProject = true;
            CreateProjectCommand.RaiseCanExecuteChanged();
            try
            {
                //Navigation parameter 
                NavigationParameters param = new NavigationParameters();
                // Passes the name of this view model under the key "parent".
                param.Add("parent", "ProjectsListPageViewModel");
                try { await this.navigationService.NavigateAsync("CreateProjectPage", param); }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
                CreatingProject = false;
                CreateProjectCommand.RaiseCanExecuteChanged();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                CreatingProject = false;
                CreateProjectCommand.RaiseCanExecuteChanged();
            }
        }
        #endregion

        #region BasePageViewModel 
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Removing a handler that isn't attached does nothing, so removing then adding leaves
            // exactly one subscription however often the page is shown.
            this.IsActiveChanged -= HandleIsActiveTrue;
            this.IsActiveChanged += HandleIsActiveTrue;
            await OnPageLoad();
        }
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Detached so that a change of tab activation doesn't reload the list while the page
            // is navigated away.
            this.IsActiveChanged -= HandleIsActiveTrue;
            base.OnNavigatedFrom(parameters);
        }
        public override void Destroy()
        {
            try
            {
                this.IsActiveChanged -= HandleIsActiveTrue;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        /// <summary>
        /// IsActiveChanged fires on deactivation too, so only a change to active triggers a reload.
        /// </summary>
        private async void HandleIsActiveTrue(object sender, EventArgs args)
        {
            if (!IsActive)
                return;
            await OnPageLoad();
        }

        /// <summary>
        /// Set while a load runs. A call that arrives meanwhile returns at once and loads nothing.
        /// </summary>
        private bool loading = false;
        private async System.Threading.Tasks.Task OnPageLoad()
        {
            if (!loading)
            {
                loading = true;
                try
                {
                    IQueryable<Model.Project.Project> objects = await this.modelProvider.GetRalvitraProjects();
                    List<Model.Project.Project> update = objects.ToList();
                    HasData = update.Any();
                    var appSetting = await this.modelProvider.GetApplicationSettings();
                    var lastProjectId = appSetting.LastProjectId ?? 0;
                    // Counts are filled in on each project before the list is shown. For example,
                    // a project with two sessions holding 3 and 4 locations gets SessionCount 2
                    // and LocationCount 7.
                    foreach (var prj in update)
                    {
                        IQueryable<RalvitraSession> sessions = await modelProvider.GetRalvitraSessions(prj.RalvitraProjectId);
                        int locCount = 0;
                        foreach (var ses in sessions)
                        {
                            // LastProjectId is set to the project being counted around the
                            // location query and restored right after; it is not saved here.
                            // The query reads it as it starts, so it is restored before the
                            // query is awaited and no other page sees the counted project.
                            appSetting.LastProjectId = prj.RalvitraProjectId;
                            var locsQuery = modelProvider.GetRalvitraLocations(ses.RalvitraSessionId);
                            appSetting.LastProjectId = lastProjectId;
                            IQueryable<RalvitraLocation> locs = await locsQuery;
                            // A null result from the location query adds nothing to the count.
                            if (locs != null)
                                locCount += locs.Count();
                        }
                        prj.SessionCount = sessions.Count();
                        prj.LocationCount = locCount;
                    }
                    // The finished list is assigned in one step, so the view sees one change
                    // instead of one per project.
                    Projects = new ObservableCollection<Model.Project.Project>(update);
                    RefreshingList = false;
                    LoadProjectsCommand.RaiseCanExecuteChanged();
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    RefreshingList = false;
                    LoadProjectsCommand.RaiseCanExecuteChanged();
                }
                // Reached after both paths, because the catch swallows the error, so a failed load
                // doesn't block later loads.
                loading = false;
            }
        }
        #endregion

        #region Properties 
        public bool RefreshingList
        {
            get => refreshingList;
            set => SetProperty(ref refreshingList, value);
        }
        public bool CreatingProject
        {
            get => creatingProject;
            set => SetProperty(ref creatingProject, value);
        }
        public bool DeletingProject
        {
            get => deletingProject;
            set => SetProperty(ref deletingProject, value);
        }
        public bool HasData
        {
            get => hasData;
            set => SetProperty(ref hasData, value);
        }
        public ObservableCollection<Model.Project.Project> Projects
        {
            get => projects;
            set => SetProperty(ref projects, value);
        }
        #endregion

        #region Commands
        public DelegateCommand LoadProjectsCommand { get; set; }
        public DelegateCommand CreateProjectCommand { get; set; }
        public DelegateCommand<Model.Project.Project> ProjectTappedCommand { get; }
        public DelegateCommand<Model.Project.Project> ProjectEditCommand { get; }
        public DelegateCommand<Model.Project.Project> ProjectDeleteCommand { get; }
        #endregion
    }
}

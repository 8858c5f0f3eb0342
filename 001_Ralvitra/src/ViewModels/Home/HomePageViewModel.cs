/*
 * Backs the home tab: it shows the last opened project with its session and location counts,
 * raises a banner when a paired device's license expires soon, and offers navigation to projects,
 * the map, hardware and settings. OnPageLoad does the loading and runs both on navigation to the
 * page and each time the tab becomes active through IsActiveChanged, with a loading flag that
 * keeps two runs from overlapping. The map and project commands first secure the location
 * permission, and every navigation catches exceptions and reports them to App Center Crashes so
 * they do not escape the async void handlers.
 */
using System;
using Microsoft.AppCenter.Crashes;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using Prism.Navigation;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Ralvitra.Services.DataAccess;
using System.Linq;
using Ralvitra.Model.Project;
using Prism.Services;
using Ralvitra.ViewModels.Common;

namespace Ralvitra.ViewModels.Home
{
    public class HomePageViewModel : BaseTabbedPageViewModel, IHomePageViewModel
    {
        private readonly INavigationService navigationService;
        private readonly IModelProvider modelProvider;
        private readonly IPageDialogService dialogService;
        /// <summary>
        /// Controls whether the project summary is shown; set true once the last project is found
        /// and false when no last project id is stored.
        /// </summary>
        private bool setProjectVisible;
        private Model.Project.Project userProject;
        /// <summary>
        /// Guard for OnPageLoad, set before its first await so a second call during a running load
        /// skips the whole body.
        /// </summary>
        private bool loading;
        /// <summary>
        /// Set true only by OnPageLoad and cleared only by the dismiss command, so a shown warning
        /// stays until the user dismisses it.
        /// </summary>
        private bool showLicenseWarning;

        public HomePageViewModel(INavigationService navigationService, IModelProvider modelProvider, IPageDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.modelProvider = modelProvider;
            this.dialogService = dialogService;

            ChangeProjectCommand = new DelegateCommand(OnChangeProjectCommand);
            OpenProjectCommand = new DelegateCommand(OnOpenProjectCommand);
            OpenMapCommand = new DelegateCommand(OnOpenMapCommand);
            OpenSettingsCommand = new DelegateCommand(OnOpenSettingsCommand);
            OpenHardwareCommand = new DelegateCommand(OnOpenHardwareCommand);
            // The handler reloads the page when the tab becomes active; OnNavigatedTo removes and
            // re-adds it and OnNavigatedFrom removes it.
            IsActiveChanged += HandleIsActiveTrue;

            ShowLicenseWarningInfoCommand = new DelegateCommand(OnShowLicenseWarningInfoCommand);
            DismissLicenseWarningCommand = new DelegateCommand(OnDismissLicenseWarningCommand);
        }

        private void OnDismissLicenseWarningCommand()
        {
            ShowLicenseWarning = false;
        }

        /// <summary>
        /// Shows the warning text, then, once the alert is closed, navigates to the license list
        /// under the settings page.
        /// </summary>
        private async void OnShowLicenseWarningInfoCommand()
        {
            await dialogService.DisplayAlertAsync("License Warning", "One or more of your Device's Licenses will expire soon", "OK");

            try
            {
                await navigationService.NavigateAsync("MainSettingsPage/LicensesListPage");
            }

            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public bool ShowLicenseWarning
        {
            get => showLicenseWarning;
            set => SetProperty(ref showLicenseWarning, value);
        }

        /// <summary>
        /// Only a change to active triggers a reload; a change to inactive returns here.
        /// </summary>
        private async void HandleIsActiveTrue(object sender, EventArgs args)
        {
            if (!IsActive)
                return;

            await OnPageLoad();
        }

        /// <summary>
        /// Removing an event handler that is not subscribed has no effect, so this also works after
        /// OnNavigatedFrom has already removed it.
        /// </summary>
        public override void Destroy()
        {
            try
            {
                IsActiveChanged -= HandleIsActiveTrue;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

            }
        }

        private async void OnOpenHardwareCommand()
        {
            try
            {
                await navigationService.NavigateAsync("PairedDeviceListPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

            }
        }

        private async void OnOpenSettingsCommand()
        {
            try
            {
                await navigationService.NavigateAsync("MainSettingsPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

            }
        }

        /// <summary>
        /// Checks the location permission and asks for it only when it is not already granted; the
        /// map opens only on Granted.
        /// </summary>
        private async void OnOpenMapCommand()
        {
            try
            {
                var statusLocation = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);

                if (statusLocation != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);

                    // The request returns a dictionary keyed by permission; its Location entry
                    // replaces the earlier status.
                    statusLocation = results[Permission.Location];
                }

                if (statusLocation == PermissionStatus.Granted)
                {
                    try
                    {
                        await navigationService.NavigateAsync("MapPage");
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
                else if (statusLocation != PermissionStatus.Unknown)
                {
                    // Unknown gets no alert, so only a definite refusal such as Denied tells the
                    // user why the map did not open.
                    await dialogService.DisplayAlertAsync("Location Denied", "Cannot open map due to locaiton permissions.", "OK");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void OnOpenProjectCommand()
        {
            try
            {
                var statusLocation = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);

                if (statusLocation != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);

                    statusLocation = results[Permission.Location];
                }

                if (statusLocation == PermissionStatus.Granted)
                {
                    try
                    {
                        // Opens the tabbed page with the project info and sessions list tabs,
                        // created in that order.
                        await navigationService.NavigateAsync("RalvitraTabbedPage?createTab=ProjectInfoPage&createTab=SessionsListPage");

                        return;
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);

                    }
                }
                else if (statusLocation != PermissionStatus.Unknown)
                {
                    await dialogService.DisplayAlertAsync("Location Denied", "Project Page requires locaiton permissions.", "OK");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void OnChangeProjectCommand()
        {
            try
            {
                // The leading slash makes Prism navigate absolutely, replacing the navigation
                // stack with a new master-detail root whose tabbed page opens on the projects
                // list.
                await navigationService.NavigateAsync("/RalvitraMasterDetailPage/RalvitraNavigationPage/RalvitraTabbedPage?createTab=HomePage&createTab=ProjectsListPage&selectedTab=ProjectsListPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public bool SetProjectVisible { get => setProjectVisible; set => SetProperty(ref setProjectVisible, value); }
        public Model.Project.Project UserProject { get => userProject; set => SetProperty(ref userProject, value); }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Removing before adding leaves exactly one subscription, however often the page is
            // navigated to.
            IsActiveChanged -= HandleIsActiveTrue;
            IsActiveChanged += HandleIsActiveTrue;

            // If tab activation also calls OnPageLoad while this call is still running, the
            // loading flag makes that second call skip the load.
            await OnPageLoad();
        }

        /// <summary>
        /// Unsubscribes on leaving, so later tab activations no longer reload this page until
        /// OnNavigatedTo subscribes again.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            IsActiveChanged -= HandleIsActiveTrue;
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Reads the application settings, loads the project whose id is LastProjectId and counts
        /// its sessions and the locations across them, then checks the paired devices' licenses.
        /// Any exception is reported and swallowed.
        /// </summary>
        private async System.Threading.Tasks.Task OnPageLoad()
        {
            if (!loading)
            {
                loading = true;
                try
                {
                    var userSettings = await modelProvider.GetApplicationSettings();

                    // A missing LastProjectId becomes 0 through GetValueOrDefault, so null and 0
                    // both count as no project and hide the summary.
                    if (userSettings.LastProjectId.GetValueOrDefault() != 0)
                    {
                        var id = userSettings.LastProjectId.GetValueOrDefault();
                        var project = await modelProvider.GetRalvitraProject(id);

                        if (project != null)
                        {
                            UserProject = project;

                            SetProjectVisible = true;

                            var sessions = await modelProvider.GetRalvitraSessions(project.RalvitraProjectId);

                            // Totals the locations over all sessions, with a null result counting
                            // as none: sessions holding 3, null and 2 locations give 5.
                            int locCount = 0;
                            foreach (var s in sessions)
                            {
                                //Bypass filding Locaitons and session in Project
                                var lstPrjId = userSettings.LastProjectId;
                                // LastProjectId is forced to the loaded project's id for the
                                // duration of each location query and then restored. The query
                                // reads it as it starts, so it is restored before the query is
                                // awaited.
                                userSettings.LastProjectId = id;
                                var locsQuery = modelProvider.GetRalvitraLocations(s.RalvitraSessionId);
                                userSettings.LastProjectId = lstPrjId;
                                var locs = await locsQuery;

                                if (locs != null)
                                {
                                    locCount += locs.Count();
                                }
                            }

                            // The counts are written to the same object just assigned to
                            // UserProject.
                            project.SessionCount = sessions.Count();
                            project.LocationCount = locCount;
                        }
                    }
                    else
                    {
                        SetProjectVisible = false;
                    }

                    // Licenses are gathered from the paired devices and filtered to those expiring
                    // soon; an empty result leaves ShowLicenseWarning as it was instead of
                    // clearing it.
                    var licensesSeen = await AccountUtils.GetPairedDevicesLicenses(modelProvider);
                    var expiringLicenses = AccountUtils.GetSoonExpiringLicenses(licensesSeen);

                    if (expiringLicenses.Any())
                    {
                        ShowLicenseWarning = true;
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
                // Placed after the catch so a failed load never leaves the flag set, which would
                // block every later load.
                loading = false;

            }
        }

        public DelegateCommand ShowLicenseWarningInfoCommand { get; }
        public DelegateCommand DismissLicenseWarningCommand { get; }
        public DelegateCommand ChangeProjectCommand { get; }
        public DelegateCommand OpenProjectCommand { get; }
        public DelegateCommand OpenMapCommand { get; }
        public DelegateCommand OpenHardwareCommand { get; }
        public DelegateCommand OpenSettingsCommand { get; }
    }
}

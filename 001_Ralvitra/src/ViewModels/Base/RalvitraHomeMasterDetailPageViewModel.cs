/*
 * Backs the app's master-detail menu. Most commands go to a fixed Prism route, and export, share,
 * map and About first check a permission. Failures are passed to Crashes.TrackError instead of
 * being thrown. The current project comes from the stored application settings, both on navigation
 * and when a ProjectSwitchedEvent arrives. While the page is shown, handlers on the auto-connect
 * BLE service copy the device, its state and the battery level into bindable properties;
 * OnNavigatedFrom removes them. ExportCommandState holds the export's progress and also decides
 * whether the export command can run.
 */
using Prism.Commands;
using System;
using System.Linq;
using Ralvitra.Events;
using Ralvitra.Model.App;
using Ralvitra.Model.Hardware;
using Ralvitra.Model.Project;
using Ralvitra.Model.Synching;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.DeviceBluetoothLe.Device;
using Ralvitra.Services.DeviceBluetoothLe.Device.AutoConnectService;
using Ralvitra.Services.FileSharing;
using Ralvitra.ViewModels.Common;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using EmailMessage = Xamarin.Essentials.EmailMessage;
using Permissions = Plugin.Permissions;

namespace Ralvitra.ViewModels.Base
{
    public class RalvitraHomeMasterDetailPageViewModel : BasePageViewModel, IRalvitraHomeMasterDetailPageViewModel
    {
        // Private memeber

        private readonly INavigationService navigationService;
        private readonly IModelProvider modelProvider;
        private readonly IDocumentShare documentShareService;
        private readonly IAutoConectService bleservice;
        private readonly IPageDialogService dialogService;
        /// <summary>
        /// Read through Project, which can be null, for example after OnProjectSwitched finds no
        /// last project id.
        /// </summary>
        private Model.Project.Project project;
        /// <summary>
        /// Every state change assigns a new ProcessState instance. State is never changed on the
        /// existing object.
        /// </summary>
        private ProcessState exportCommandState;

        /// <summary>
        /// These four fields are bound copies of the BLE service's data. Only OnNavigatedTo and the
        /// service event handlers write them.
        /// </summary>
        private PairedEquipment currentPairedDevice;
        private UiStateDevice currentDeviceState;
        private double batteryLevel;
        private bool showBatterylevel;
        /// <summary>
        /// Counts calls to AddDemoCommand. The check in OnAddDemoCommand lets only the eleventh
        /// call add a demo project.
        /// </summary>
        private int demoDataCount;

        // Public Member

        // Project Property
        public Model.Project.Project Project {
            get => project;
            set
            {
                SetProperty(ref project, value);               
            }
        }

        // Commands

        public DelegateCommand HomeCommand { get; }
        public DelegateCommand MapCommand { get; }
        public DelegateCommand ShareCommand { get; }
        public DelegateCommand ExportCommand { get; }
        public ProcessState ExportCommandState {
            get => exportCommandState;
            set
            {
                SetProperty(ref exportCommandState, value);
            }
        }
        public DelegateCommand HardwareCommand { get; }
        public DelegateCommand SettingsCommand { get; }
        public DelegateCommand AboutCommand { get; }
        public DelegateCommand ChangeProjectCommand { get; }
        public DelegateCommand UserOptionsCommand { get; }
        public DelegateCommand AddDeviceCommand { get; }
        public DelegateCommand AddDemoCommand { get; }

        public PairedEquipment CurrentPairedDevice {
            get => currentPairedDevice;
            set
            {
                SetProperty(ref currentPairedDevice, value);
            }
        }
        public UiStateDevice CurrentDeviceState {
            get => currentDeviceState;
            set
            {
                SetProperty(ref currentDeviceState, value);
            }
        }
        public double BatteryLevel {
            get => batteryLevel;
            set
            {
                SetProperty(ref batteryLevel, value);
            }
        }

        public bool ShowBatteryLevel {
            get => showBatterylevel;
            set
            {
                SetProperty(ref showBatterylevel, value);
            }
        }


        public RalvitraHomeMasterDetailPageViewModel(INavigationService navigationService,
            IAutoConectService bleservice, IPageDialogService dialogService,
            IModelProvider sqlStorageProvider, IDocumentShare documentShareService,
            IEventAggregator eventAggregator)
        {
            this.navigationService = navigationService;
            this.bleservice = bleservice;
            modelProvider = sqlStorageProvider;
            this.documentShareService = documentShareService;
            this.dialogService = dialogService;

            // The export command's CanExecute delegate reads ExportCommandState.State, so the
            // state starts out as an Idle instance rather than null.
            ExportCommandState = new ProcessState() { State = WorkState.Idle };

            HomeCommand = new DelegateCommand(OnHomeCommand);

            MapCommand = new DelegateCommand(OnMapCommand);
            ShareCommand = new DelegateCommand(OnShareCommand);
            // The command is disabled only while an export is Working; Successful and Idle both
            // allow another run. Bound controls check this again only when OnExportCommand calls
            // RaiseCanExecuteChanged.
            ExportCommand = new DelegateCommand(OnExportCommand, () => { return ExportCommandState.State != WorkState.Working; });
            SettingsCommand = new DelegateCommand(OnSettingsCommand);
            AboutCommand = new DelegateCommand(OnAboutCommand);
            HardwareCommand = new DelegateCommand(OnHardwareCommand);
            ChangeProjectCommand = new DelegateCommand(OnChangeProjectCommand);
            UserOptionsCommand = new DelegateCommand(OnUserOptionsCommand);

            // Reloads Project whenever ProjectSwitchedEvent is published. This subscription is
            // made once, here, and is not tied to navigation like the BLE handlers.
            eventAggregator.GetEvent<ProjectSwitchedEvent>().Subscribe(OnProjectSwitched);

            AddDeviceCommand = new DelegateCommand(OnAddDeviceCommand);
            AddDemoCommand = new DelegateCommand(OnAddDemoCommand);
        }

        /// <summary>
        /// Adds a demo project on exactly one call. Calls 1 to 10 only raise the count, call 11
        /// passes the check (11 &gt; 10 and 11 &lt; 12), and from call 12 on the count is past 11,
        /// so nothing happens.
        /// </summary>
        private async void OnAddDemoCommand()
        {
            demoDataCount++;
            if (demoDataCount > 10 && demoDataCount < 12)
            {
                await DbUtils.AddDemoProject(modelProvider);
            }
        }

        private async void OnAddDeviceCommand()
        {
            try
            {
                // The deep link builds the navigation page with the paired-device list under the
                // pairing page.
                await navigationService.NavigateAsync("RalvitraNavigationPage/PairedDeviceListPage/PairDevicePage");
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Handles ProjectSwitchedEvent. It reads LastProjectId from the settings: a null or zero
        /// id clears Project, and any other id loads that project. Errors, such as a failed
        /// settings read, are only reported.
        /// </summary>
        private async void OnProjectSwitched()
        {
            try
            {
                AppSettings appsettings = await modelProvider.GetApplicationSettings();
                // GetValueOrDefault turns a null id into 0, so null and 0 both take the else
                // branch.
                if (appsettings.LastProjectId.GetValueOrDefault() != 0)
                {
                    Model.Project.Project currentproject = await modelProvider.GetRalvitraProject((int)appsettings.LastProjectId);
                    Project = currentproject;
                }
                else
                {
                     Project = null;
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private async void OnChangeProjectCommand()
        {
            try
            {
                await navigationService.NavigateAsync("RalvitraNavigationPage/ProjectsListPage");
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }


        private async void OnHardwareCommand()
        {
            try
            {
                await navigationService.NavigateAsync("RalvitraNavigationPage/PairedDeviceListPage");
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The About pages open only once storage permission is granted. The check-then-request
        /// steps match the ones used by export, share and the map.
        /// </summary>
        private async void OnAboutCommand()
        {
            try
            {
                // Checks the permission first and prompts only if it is not yet granted. The
                // request returns a dictionary, which is indexed by the same permission to get the
                // new status.
                var storageStatus = await Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Permissions.Abstractions.Permission.Storage);
                if (storageStatus != Permissions.Abstractions.PermissionStatus.Granted)
                {
                    storageStatus = (await Permissions.CrossPermissions.Current.RequestPermissionsAsync(Permissions.Abstractions.Permission.Storage))[Permissions.Abstractions.Permission.Storage];
                }
                if (storageStatus == Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // iOS gets two tabs, About and Version. Other platforms also get a
                    // PrivacyPolicy tab. Each createTab parameter adds one tab, in the order
                    // given.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        await navigationService.NavigateAsync("RalvitraNavigationPage/RalvitraAboutTabbedPage?createTab=AboutPage&createTab=VersionPage");
                    }
                    else
                    {
                        await navigationService.NavigateAsync("RalvitraNavigationPage/RalvitraAboutTabbedPage?createTab=AboutPage&createTab=PrivacyPolicyPage&createTab=VersionPage");
                    }
                   
                }
                else if (storageStatus != Permissions.Abstractions.PermissionStatus.Unknown)
                {
                    await dialogService.DisplayAlertAsync("Storage Denied", "Cannot Load Manual Document without permission.", "OK");
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private async void OnSettingsCommand()
        {
            try
            {
                await navigationService.NavigateAsync("RalvitraNavigationPage/MainSettingsPage");
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private async void OnUserOptionsCommand()
        {
            try
            {
                await navigationService.NavigateAsync("RalvitraNavigationPage/UserSettingsPage");
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Repeats the CanExecute test, so a direct Execute call made while an export is running
        /// does nothing.
        /// </summary>
        private async void OnExportCommand()
        {
            if (ExportCommandState.State != WorkState.Working)
            {
                try
                {
                    var storageStatus = await Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Permissions.Abstractions.Permission.Storage);
                    if (storageStatus != Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        storageStatus = (await Permissions.CrossPermissions.Current.RequestPermissionsAsync(Permissions.Abstractions.Permission.Storage))[Permissions.Abstractions.Permission.Storage];
                    }
                    if (storageStatus == Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        // Sets the state to Working and re-checks CanExecute, so bound controls
                        // are disabled before the export starts.
                        ExportCommandState = new ProcessState() { State = WorkState.Working };
                        ExportCommand.RaiseCanExecuteChanged();
                        // Reads the project field directly. If it is null, the dereference throws
                        // and the catch below resets the state to Idle. A true result from
                        // ExportProject gives Successful, and false gives Idle.
                        if (await ProjectUtils.ExportProject(project.RalvitraProjectId, modelProvider, documentShareService))
                        {
                            ExportCommandState = new ProcessState() { State = WorkState.Successful };
                        }
                        else
                        {
                            ExportCommandState = new ProcessState() { State = WorkState.Idle };
                        }
                        ExportCommand.RaiseCanExecuteChanged();
                    }
                    else if (storageStatus != Permissions.Abstractions.PermissionStatus.Unknown)
                    {
                        await dialogService.DisplayAlertAsync("Storage Denied", "Cannot export DB due to storage permissions.", "OK");
                    }
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    // Resets the state to Idle and re-checks CanExecute, so a failed export does
                    // not leave the command disabled.
                    ExportCommandState = new ProcessState() { State = WorkState.Idle };
                    ExportCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Does nothing when there is no current project. Otherwise, once storage permission is
        /// granted, it compresses the project's database and offers its files that do not end in
        /// .jpg as email attachments.
        /// </summary>
        private async void OnShareCommand()
        {
            if (Project != null)
            {
                try
                {
                    var storageStatus = await Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Permissions.Abstractions.Permission.Storage);
                    if (storageStatus != Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        storageStatus = (await Permissions.CrossPermissions.Current.RequestPermissionsAsync(Permissions.Abstractions.Permission.Storage))[Permissions.Abstractions.Permission.Storage];
                    }
                    if (storageStatus == Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        // If CompressDb returns false, nothing is shared and no message is shown.
                        if (await modelProvider.CompressDb(Project.RalvitraProjectId))
                        {
                            // Create non protected file for allowing email attachement.
                            var dbToShare = (await modelProvider.GetProjectFiles(Project.RalvitraProjectId)).Where(k=>!k.EndsWith(".jpg")).ToList();
                            EmailMessage message = new EmailMessage
                            {
                                Subject = "RALVITRA Export",
                                Body = "Database export of Project",
                            };
                            // Each file is copied into FileSystem.CacheDirectory under its own
                            // file name, replacing any earlier copy, and the copy is attached
                            // rather than the source. For example, a file named project.db is
                            // attached as CacheDirectory/project.db.
                            foreach (string dbPath in dbToShare)
                            {
                                var fileName = System.IO.Path.GetFileName(dbPath);
                                var pathToShare = System.IO.Path.Combine(FileSystem.CacheDirectory, fileName);
                                System.IO.File.Copy(dbPath, pathToShare, true);
                                message.Attachments.Add(new EmailAttachment(pathToShare, "application/octet-stream"));
                            }
                          
                            // A separate catch around ComposeAsync lets the user see a
                            // mail-unavailable alert. Other failures only reach the outer catch,
                            // which reports them without telling the user.
                            try
                            {
                                await Email.ComposeAsync(message);
                            }
                            catch (Exception ex)
                            {
                                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                                await dialogService.DisplayAlertAsync("Mail Error", "Mail functionality not currently available on your device.", "OK");
                            }
                        }
                    }
                    else if (storageStatus != Permissions.Abstractions.PermissionStatus.Unknown)
                    {
                        await dialogService.DisplayAlertAsync("Storage Denied", "Cannot export DB due to storage permissions.", "OK");
                    }
                }

                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }
            }
        }

        /// <summary>
        /// Uses the same check-then-request steps, here for location. Once location is granted, the
        /// current Project, which may be null, goes to the map page under the key "Project".
        /// </summary>
        private async void OnMapCommand()
        {
            try
            {
                var permissionStatus = await Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Permissions.Abstractions.Permission.Location);
                if (permissionStatus != Permissions.Abstractions.PermissionStatus.Granted)
                {
                    permissionStatus = (await Permissions.CrossPermissions.Current.RequestPermissionsAsync(Permissions.Abstractions.Permission.Location))[Permissions.Abstractions.Permission.Location];
                }
                if (permissionStatus == Permissions.Abstractions.PermissionStatus.Granted)
                {
                    var navigationParameters = new NavigationParameters();
                    navigationParameters.Add("Project",Project);
                    try
                    {
                        await navigationService.NavigateAsync("RalvitraNavigationPage/MapPage",navigationParameters);
                    }
                    catch (Exception ex)
                    {
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    }
                }
                else if (permissionStatus != Permissions.Abstractions.PermissionStatus.Unknown)
                {
                    
                    await dialogService.DisplayAlertAsync("Location Denied", "Cannot open map due to locaiton permissions.", "OK");
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Rebuilds the tabbed home page with a HomePage tab and a ProjectsListPage tab, passing
        /// Project under the same "Project" key the map uses.
        /// </summary>
        private async void OnHomeCommand()
        {
            var navigationParameters = new NavigationParameters();
            navigationParameters.Add("Project", Project);
            try
            {
                await navigationService.NavigateAsync("RalvitraNavigationPage/RalvitraTabbedPage?createTab=HomePage&createTab=ProjectsListPage", navigationParameters);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Removes the four BLE handlers that OnNavigatedTo adds, so the service stops updating
        /// this view model while the page is away. Removing a handler that was never added does
        /// nothing. A second OnNavigatedTo without an OnNavigatedFrom in between would attach every
        /// handler twice.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            if (bleservice != null)
            {
                bleservice.StateChanged -= BleService_StateChanged;
                bleservice.DeviceModeChanged -= BleService_DeviceModeChanged;
                bleservice.BatteryLevelChanged -= Bleservice_BatteryLevelChanged;
                bleservice.DeviceShutDown -= Bleservice_DeviceShutDown;
            }
        }

        /// <summary>
        /// Loads the last project. Only when a last-used device id above zero is stored does it
        /// restore the paired device, attach the BLE handlers and copy the service's current state.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                var appsettings = await modelProvider.GetApplicationSettings();
                // A null LastProjectId is passed as 0. Unlike OnProjectSwitched, there is no
                // separate branch for that case, so Project becomes whatever GetRalvitraProject
                // returns for the id.
                var currentproject = await modelProvider.GetRalvitraProject(appsettings.LastProjectId.GetValueOrDefault());
                Project = currentproject;
                // Handlers are attached only inside this check. Without a last-used device, the
                // page shows no live BLE state.
                if (appsettings.LastUsedDeviceId > 0)
                {
                    var equipmnetlist = await modelProvider.GetPairedEquipments();
                    if (equipmnetlist.Any())
                    {
                        // FirstOrDefault leaves CurrentPairedDevice null when no stored equipment
                        // matches the id.
                        CurrentPairedDevice = equipmnetlist.FirstOrDefault(k=>k.PairedEquipmentId == appsettings.LastUsedDeviceId.GetValueOrDefault());
                    }
                    if (bleservice != null)
                    {
                        bleservice.StateChanged += BleService_StateChanged;
                        bleservice.DeviceModeChanged += BleService_DeviceModeChanged;
                        bleservice.BatteryLevelChanged += Bleservice_BatteryLevelChanged;
                        bleservice.DeviceShutDown += Bleservice_DeviceShutDown;

                        // The battery level is copied even when the service is disconnected. It is
                        // shown only while connected and when it is not NaN, which the code treats
                        // as having no reading.
                        BatteryLevel = bleservice.Batterylevel;
                        if (bleservice.State == ServiceState.Connected)
                        {
                            if (!Double.IsNaN(BatteryLevel))
                            {
                                ShowBatteryLevel = true;
                            }
                            // While connected, the UI state comes from the device's own mode.
                            // Otherwise it comes from the service's connection state.
                            CurrentDeviceState = bleservice.DeviceState.GetUiState();
                        }
                        else
                        {
                            ShowBatteryLevel = false;
                            CurrentDeviceState = bleservice.State.GetUiState();
                        }
                      
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        private void Bleservice_DeviceShutDown(object sender, EventArgs e)
        {
            // Posts the alert to the main thread, whichever thread raised the event, and reports
            // any failure to show it.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await dialogService.DisplayAlertAsync("Device Info", "The connected device has powered off", "Ok");
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }
            });
        }

        /// <summary>
        /// A NaN value hides the battery indicator. Any other value shows it, and a value of 0.2 or
        /// below also opens a low-battery alert: 0.2 alerts and 0.21 does not. A low alert opens
        /// again on every such event.
        /// </summary>
        private void Bleservice_BatteryLevelChanged(object sender, double e)
        {
            if (Double.IsNaN(e))
            {
                ShowBatteryLevel = false;

            }
            else
            {
                ShowBatteryLevel = true;
                if (e <= 0.2)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            await dialogService.DisplayAlertAsync("Device Battery Level", "The connected device battery level is low", "Ok");
                        }
                        catch (Exception ex)
                        {
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                        }
                    });
                }
            }

            // The value is stored in every case, NaN included, after its visibility has been
            // decided.
            BatteryLevel = e;
        }

        /// <summary>
        /// Copies the service state into the UI. It takes the service's equipment when there is one
        /// and shows the battery only when connected with a reading. It then reads the settings
        /// again and clears CurrentPairedDevice when LastUsedDeviceId is 0, which overrides the
        /// device set above.
        /// </summary>
        private async void BleService_StateChanged(object sender, ServiceState e)
        {
            if (bleservice != null)
            {
                if (bleservice.Equipment != null)
                {
                    CurrentPairedDevice = bleservice.Equipment;
                }
                CurrentDeviceState = e.GetUiState();
                if (e == ServiceState.Connected)
                {
                    BatteryLevel = bleservice.Batterylevel;
                    if (!Double.IsNaN(BatteryLevel))
                    {
                        ShowBatteryLevel = true;
                    }
                }
                else
                {
                    ShowBatteryLevel = false;
                }
                var currentappsettings = await modelProvider.GetApplicationSettings();
                // Comparing a nullable to 0 is false when the value is null, so only an id stored
                // as exactly 0 clears the device.
                if (currentappsettings.LastUsedDeviceId == 0)
                {
                    CurrentPairedDevice = null;
                }
            }

        }

        /// <summary>
        /// On a mode change, the UI state comes from the new mode. The battery level is refreshed
        /// only when the current value is not NaN, so a NaN level stays as it is until a battery or
        /// connection event.
        /// </summary>
        private void BleService_DeviceModeChanged(object sender, DeviceMode e)
        {
            if (bleservice != null)
            {
                if (bleservice.Equipment != null)
                {
                    CurrentPairedDevice = bleservice.Equipment;
                }
                CurrentDeviceState = e.GetUiState();
                if (!Double.IsNaN(BatteryLevel))
                {
                    BatteryLevel = bleservice.Batterylevel;
                }
            }
        }
    }
}

/*
 * View model for a Bluetooth LE device page: it scans for devices, connects and disconnects the
 * chosen one, arms and disarms data collection, and reads battery level and drop count. A scan
 * fills foundDevices and AvailableDevices by device name, and picking a name through
 * SelectedDeviceKey hands that device to bleService, which every later action drives. Each long
 * action sets a busy flag, polls the service state once a second for up to 30 seconds, then clears
 * the flag and calls RaiseCanExecuteChanged, because the DelegateCommand predicates are not
 * re-evaluated on their own. Battery and drop reads go through bleService.SendCommand with two
 * callbacks that set the shown value and clear the busy flag. When the page loads or its tab
 * becomes active, a device the service already has selected is adopted.
 */
using Ralvitra.Model.Settings;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.DeviceBluetoothLe.Commands;
using Ralvitra.Services.DeviceBluetoothLe.Device;
using Plugin.BluetoothLE;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using Ralvitra.ViewModels.Base;
using IDevice = Ralvitra.Services.DeviceBluetoothLe.Device.IDevice;

namespace Ralvitra.ViewModels.Hardware
{
    /// <summary>
    /// Most of its state is a set of bool flags. Each setter raises change events for the derived
    /// AllowDataCollection and DisableDataCollection, so the view can show or hide the arm and
    /// disarm controls.
    /// </summary>
    public class DeviceDataCollectionControlPageViewModel : BaseTabbedPageViewModel, IDeviceDataCollectionControlPageViewModel
    {
        readonly IModelProvider modelProvider;
        readonly IBleService bleService;
        readonly IPageDialogService dialogService;
        /// <summary>
        /// Maps each scanned device's name to its device. It must stay in step with
        /// AvailableDevices, because a name picked from that list is looked up here. When two
        /// devices share a name, only the first one found is kept.
        /// </summary>
        Dictionary<string, IDevice> foundDevices;

        /// <summary>
        /// Names shown for selection, in the order they were found; cleared at the start of every
        /// scan.
        /// </summary>
        ObservableCollection<string> availableDevices;
        public ObservableCollection<string> AvailableDevices
        {
            get { return availableDevices; }
            set { SetProperty(ref availableDevices, value); }
        }

        string selectedDeviceKey;
        public string SelectedDeviceKey
        {
            get { return selectedDeviceKey; }
            set
            {
                SetProperty(ref selectedDeviceKey, value);
                // A null name or one not in foundDevices still updates the key, but it leaves
                // SelectedDevice and the service's selection as they were.
                if (selectedDeviceKey != null && foundDevices.TryGetValue(selectedDeviceKey, out var device))
                {
                    SelectedDevice = device;
                    // The service's selection is what Connect, Disconnect and the arm and disarm
                    // calls act on, so it must follow the user's pick.
                    bleService.SetSelectedDevice(SelectedDevice);
                }
            }
        }

        IDevice selectedDevice;
        public IDevice SelectedDevice
        {
            get { return selectedDevice; }
            set
            {
                // The two data-collection properties read SelectedDevice.ConnectState, so they
                // must be re-raised whenever the device object changes.
                SetProperty(ref selectedDevice, value);
                RaisePropertyChanged(nameof(AllowDataCollection));
                RaisePropertyChanged(nameof(DisableDataCollection));
            }
        }

        /// <summary>
        /// True while a battery read is outstanding; it blocks CheckBatteryLevelCommand and makes
        /// OnCheckBatteryLevelCommand return early.
        /// </summary>
        bool determiningBatteryLevel;
        public bool DeterminingBatteryLevel
        {
            get { return determiningBatteryLevel; }
            set { SetProperty(ref determiningBatteryLevel, value); }
        }

        /// <summary>
        /// Backs DeterminingDropCount; true while a drop-count read is outstanding.
        /// </summary>
        bool determiningDropCountLevel;
        public bool DeterminingDropCount
        {
            get { return determiningDropCountLevel; }
            set { SetProperty(ref determiningDropCountLevel, value); }
        }

        /// <summary>
        /// Shows NaN after a failed read. Until the first reply it stays 0.0.
        /// </summary>
        double batteryLevel = 0.0;
        public double BatteryLevel
        {
            get { return batteryLevel; }
            set { SetProperty(ref batteryLevel, value); }
        }

        /// <summary>
        /// Set only around the connect poll; it disables ConnectDeviceCommand while a connect is in
        /// progress.
        /// </summary>
        bool connecting;
        public bool Connecting
        {
            get { return connecting; }
            set
            {
                SetProperty(ref connecting, value);
                RaisePropertyChanged(nameof(AllowDataCollection));
                RaisePropertyChanged(nameof(DisableDataCollection));
            }
        }

        bool disconnecting;
        public bool Disconnecting
        {
            get { return disconnecting; }
            set
            {
                SetProperty(ref disconnecting, value);
                RaisePropertyChanged(nameof(AllowDataCollection));
                RaisePropertyChanged(nameof(DisableDataCollection));
            }
        }


        /// <summary>
        /// Set for the whole scan, including the two-second wait on iOS, and cleared on every exit
        /// path of OnScanForDevicesCommand.
        /// </summary>
        bool scanningForDevices;
        public bool ScanningForDevices
        {
            get { return scanningForDevices; }
            set { SetProperty(ref scanningForDevices, value); }
        }

        int dropCount;
        public int DropCount
        {
            get { return dropCount; }
            set { SetProperty(ref dropCount, value); }
        }

        /// <summary>
        /// Backs Arming, declared further down. Both the arm and disconnect handlers clear it.
        /// </summary>
        bool arming;

        /// <summary>
        /// Free-text status shown to the user. The handlers only assign "Idle" and "Collecting
        /// Data".
        /// </summary>
        string deviceState;
        public string DeviceState
        {
            get { return deviceState; }
            set 
            { 
                SetProperty(ref deviceState, value); 
                RaisePropertyChanged(nameof(AllowDataCollection));
                RaisePropertyChanged(nameof(DisableDataCollection));
            }
        }

        /// <summary>
        /// True while the device is collecting data. It disables the battery and drop-count
        /// commands, since their predicates require !Armed.
        /// </summary>
        bool armed;
        public bool Armed
        {
            get { return armed; }
            set 
            { 
                SetProperty(ref armed, value);
                RaisePropertyChanged(nameof(AllowDataCollection));
                RaisePropertyChanged(nameof(DisableDataCollection));
            }
        }
        /// <summary>
        /// True from the start of an arm request until its poll resolves. Battery and drop-count
        /// reads stay disabled during this time.
        /// </summary>
        public bool Arming
        {
            get { return arming; }
            set
            {
                SetProperty(ref arming, value);
                RaisePropertyChanged(nameof(AllowDataCollection));
                RaisePropertyChanged(nameof(DisableDataCollection));
            }
        }

        bool disarming;
        public bool Disarming
        {
            get { return disarming; }
            set
            {
                SetProperty(ref disarming, value);
                RaisePropertyChanged(nameof(AllowDataCollection));
                RaisePropertyChanged(nameof(DisableDataCollection));
            }
        }

        public DelegateCommand CheckBatteryLevelCommand { get; }

        public DelegateCommand ScanForDevicesCommand { get; }

        CancellationTokenSource batteryToken;

        /// <summary>
        /// Cancels the previous source before storing the new one. Starting a battery read
        /// therefore signals cancellation to any read still pending on the old token. For example,
        /// tapping refresh twice leaves only the second read's token live.
        /// </summary>
        public CancellationTokenSource BatteryToken
        {
            get { return batteryToken; }
            set
            {
                if (batteryToken != null)
                {
                    batteryToken.Cancel();
                }

                SetProperty(ref batteryToken, value);
            }
        }

        CancellationTokenSource dropsToken;

        /// <summary>
        /// Works like BatteryToken, but for drop-count reads. Each new drop read cancels the token
        /// of the one before it.
        /// </summary>
        public CancellationTokenSource DropsToken
        {
            get { return dropsToken; }
            set
            {
                if (dropsToken != null)
                {
                    dropsToken.Cancel();
                }

                SetProperty(ref dropsToken, value);
            }
        }

        public DelegateCommand ConnectDeviceCommand { get; }

        public DelegateCommand DisconnectDeviceCommand { get; }

        public DelegateCommand DropCountRefreshCommand { get; }


        public DelegateCommand ArmDeviceCommand { get; }

        public DelegateCommand DisarmDeviceCommand { get; }

        /// <summary>
        /// The collections are created before any command so the scan callback and OnPageLoad
        /// always find non-null lists.
        /// </summary>
        public DeviceDataCollectionControlPageViewModel(IModelProvider modelProvider, IBleService bleService, IPageDialogService dialogService)
        {
            this.modelProvider = modelProvider;
            this.bleService = bleService;
            this.dialogService = dialogService;
            AvailableDevices = new ObservableCollection<string>();
            foundDevices = new Dictionary<string, IDevice>();

            // If a device is selected, scanning is allowed only when it is not connected and no
            // scan is running. With no device selected, only a running scan blocks it. Connect and
            // disconnect raise CanExecuteChanged on this command because ConnectState can change
            // without any property setter here running.
            ScanForDevicesCommand = new DelegateCommand
            (
                OnScanForDevicesCommand,
                () => SelectedDevice != null ? !ScanningForDevices && SelectedDevice.ConnectState != Ralvitra.Services.DeviceBluetoothLe.Device.DeviceState.Connected : !ScanningForDevices
            );

            // Both handlers listen to the same event and each checks IsActive itself, so only the
            // matching one does any work on a given change.
            IsActiveChanged += HandleIsActiveTrue;
            IsActiveChanged += HandleIsActiveFalse;

            // Connect and disconnect are gated only by their own busy flag. The handlers also
            // return early when SelectedDevice is null or a request is already running.
            ConnectDeviceCommand = new DelegateCommand
            (
                OnConnectDeviceCommand,
                () => !Connecting
            );

            DisconnectDeviceCommand = new DelegateCommand
            (
                OnDisconnectDeviceCommand,
                () => !Disconnecting
            );

            // The reads are blocked while the device is arming, armed or disarming. That is why
            // the arm and disarm handlers raise CanExecuteChanged on these two commands as well as
            // on their own.
            CheckBatteryLevelCommand = new DelegateCommand
            (
                OnCheckBatteryLevelCommand,
                () => !DeterminingBatteryLevel && !Arming && !Armed && !Disarming
            );

            DropCountRefreshCommand = new DelegateCommand
            (
                OnDropCountRefreshCommand,
                () => !DeterminingDropCount && !Arming && !Armed && !Disarming
            );

            // Arm and disarm are gated only by their own flags. Their handlers return without
            // action unless the selected device is connected.
            ArmDeviceCommand = new DelegateCommand
            (
                OnArmDeviceCommand,
                () => !Arming
            );

            DisarmDeviceCommand = new DelegateCommand
            (
                OnDisarmDeviceCommand,
                () => !Disarming
            );
        }

        /// <summary>
        /// Reloading when the tab becomes active picks up a device that the service had selected
        /// while this view model was inactive.
        /// </summary>
        private void HandleIsActiveTrue(object sender, EventArgs args)
        {
            if (!IsActive)
                return;

            
            OnPageLoad();
        }

        private void HandleIsActiveFalse(object sender, EventArgs args)
        {
            if (IsActive)
                return;


        }


        // overide from BaseTabbedPageViewModel.cs
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // This runs before the base call, so the device state is in place before the base
            // navigation logic runs. A second call from the IsActiveChanged handler does not add
            // the same device again, because of the ContainsKey guard.
            OnPageLoad();
            base.OnNavigatedTo(parameters);
              
        }

        /// <summary>
        /// Set for the length of one OnPageLoad body. A nested call made during that time, for
        /// example from a property-change handler, returns without doing anything.
        /// </summary>
        bool loading;
        private void OnPageLoad()
        {
            if (!loading)
            {
                loading = true;
                // The device is adopted only when the service has one selected and it is not yet
                // in foundDevices. On later loads with the same device, nothing below runs.
                if (bleService.SelectedDevice != null && !foundDevices.ContainsKey(bleService.SelectedDevice.Name))
                {
                    foundDevices.Add(bleService.SelectedDevice.Name, bleService.SelectedDevice);
                    AvailableDevices.Add(bleService.SelectedDevice.Name);
                    // This assigns SelectedDevice directly rather than through SelectedDeviceKey,
                    // so SetSelectedDevice is not called again for a device the service already
                    // holds.
                    SelectedDevice = bleService.SelectedDevice;
                    if (SelectedDevice.ConnectState == Ralvitra.Services.DeviceBluetoothLe.Device.DeviceState.Connected)
                    {
                        // A device that is already armed or sending data is shown as armed, and no
                        // reads are started. The read commands would be disabled by Armed anyway.
                        if (bleService.ArmedState == DeviceConnectedArmStates.Armed || bleService.ArmedState == DeviceConnectedArmStates.RetrivingData)
                        {
                            Armed = true;
                        }
                        else
                        {
                            try
                            {
                                // A new token source is stored first; the setter cancels any
                                // earlier battery read. The busy flag is then set before the send,
                                // so the command is disabled while the reply is awaited.
                                BatteryToken = new CancellationTokenSource();
                                DeterminingBatteryLevel = true;
                                CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                                bleService.SendCommand(new GetProgramCommand("BvoltageLevel"), BatteryToken.Token, 3,
                                    a =>
                                    {
                                        // The reply is used only if it is a string that parses as
                                        // an integer. The service converts that raw value into the
                                        // displayed level. A non-numeric reply leaves the previous
                                        // BatteryLevel in place but still clears the busy flag.
                                        if(a is string data && int.TryParse(data, out var level))
                                        {
                                            var resolvedLevel = bleService.ResolveBatteryLevel(level);                                            
                                            BatteryLevel = resolvedLevel;
                                        }
                                        DeterminingBatteryLevel = false;
                                        CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                                    },
                                    () =>
                                    {
                                        // The argument-less callback marks the level as unknown
                                        // with NaN and re-enables the command.
                                        BatteryLevel = double.NaN;
                                        DeterminingBatteryLevel = false;
                                        CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                                    }
                                );
                            }
                            catch (Exception exception)
                            {
                                // A throw from the send itself is only logged. The busy flag stays
                                // set in that case, because only the callbacks clear it.
                                Crashes.TrackError(exception);
                            }

                            try
                            {
                                // This follows the same pattern as the battery read, using
                                // DropsToken, and the parsed integer is shown as it is.
                                DropsToken = new CancellationTokenSource();
                                DeterminingDropCount = true;
                                DropCountRefreshCommand.RaiseCanExecuteChanged();
                                bleService.SendCommand(new GetProgramCommand("DropCount"), DropsToken.Token, 3,
                                    a =>
                                    {
                                        if (a is string data && int.TryParse(data, out var level))
                                        {
                                            DropCount = level;
                                        }
                                        DeterminingDropCount = false;
                                        DropCountRefreshCommand.RaiseCanExecuteChanged();
                                    },
                                    () =>
                                    {
                                        // The argument-less callback shows 0 rather than an
                                        // unknown marker, then re-enables the refresh.
                                        DropCount = 0;
                                        DeterminingDropCount = false;
                                        DropCountRefreshCommand.RaiseCanExecuteChanged();
                                    }
                                );
                            }
                            catch (Exception exception)
                            {
                                Crashes.TrackError(exception);
                            }
                        }
                    }
                }
                // Cleared on every path, including when no device was adopted.
                loading = false;
            }
        }

        /// <summary>
        /// async void: exceptions after the first await are caught inside, because no caller can
        /// observe them.
        /// </summary>
        private async void OnDisarmDeviceCommand()
        {
            if (Disarming)
                return;
                
            // It does nothing unless the selected device reports Connected. A null device fails
            // this test through the null-conditional.
            if (SelectedDevice?.ConnectState == Ralvitra.Services.DeviceBluetoothLe.Device.DeviceState.Connected)
            {
                try
                {
                    Disarming = true;
                    DisarmDeviceCommand.RaiseCanExecuteChanged();
                    CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                    DropCountRefreshCommand.RaiseCanExecuteChanged();
                    var deviceSettings = await modelProvider.GetDeviceSettings();
                    // CtrlAbort reports whether the abort was accepted. On false the device is
                    // treated as still collecting, which is the else branch further down.
                    if (await bleService.CtrlAbort())
                    {
                        // Polls once a second while the service reports Disarming, at most 30
                        // times. For example, if the state becomes Idle on the fifth check, the
                        // loop ends after about five seconds, and the worst case is about 30
                        // seconds.
                        var timeOut = 0;
                        while (bleService.ArmedState == DeviceConnectedArmStates.Disarming && timeOut < 30)
                        {
                            timeOut++;
                            await Task.Delay(TimeSpan.FromSeconds(1));
                        }

                        // Only a final Idle state counts as disarmed. The device is then marked
                        // idle, and a fresh battery and drop reading is taken, since both were
                        // blocked while armed.
                        if (bleService.ArmedState == DeviceConnectedArmStates.Idle)
                        {
                            Armed = false;
                            DeviceState = "Idle";
                            Disarming = false;
                            DisarmDeviceCommand.RaiseCanExecuteChanged();
                            CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                            DropCountRefreshCommand.RaiseCanExecuteChanged();

                            try
                            {
                                BatteryToken = new CancellationTokenSource();
                                DeterminingBatteryLevel = true;
                                CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                                bleService.SendCommand(new GetProgramCommand("BvoltageLevel"), BatteryToken.Token, 3,
                                    a =>
                                    {
                                        if (a is string data && int.TryParse(data, out var level))
                                        {
                                            var resolvedLevel = bleService.ResolveBatteryLevel(level);
                                            BatteryLevel = resolvedLevel;
                                        }
                                        DeterminingBatteryLevel = false;
                                        CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                                    },
                                    () =>
                                    {
                                        BatteryLevel = double.NaN;
                                        DeterminingBatteryLevel = false;
                                        CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                                    }
                                );
                            }
                            catch (Exception exception)
                            {
                                Crashes.TrackError(exception);
                            }

                            try
                            {
                                DropsToken = new CancellationTokenSource();
                                DeterminingDropCount = true;
                                DropCountRefreshCommand.RaiseCanExecuteChanged();
                                bleService.SendCommand(new GetProgramCommand("DropCount"), DropsToken.Token, 3,
                                    a =>
                                    {
                                        if (a is string data && int.TryParse(data, out var level))
                                        {
                                            DropCount = level;
                                        }
                                        DeterminingDropCount = false;
                                        DropCountRefreshCommand.RaiseCanExecuteChanged();
                                    },
                                    () =>
                                    {
                                        DropCount = 0;
                                        DeterminingDropCount = false;
                                        DropCountRefreshCommand.RaiseCanExecuteChanged();
                                    }
                                );
                            }
                            catch (Exception exception)
                            {
                                Crashes.TrackError(exception);
                            }
                        }
                        else
                        {
                            // Any state other than Idle after the poll, including still Disarming
                            // at timeout, leaves the page showing the device as collecting.
                            Armed = true;
                            DeviceState = "Collecting Data";
                            Disarming = false;
                            DisarmDeviceCommand.RaiseCanExecuteChanged();
                            CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                            DropCountRefreshCommand.RaiseCanExecuteChanged();
                        }
                    }
                    else
                    {
                        // CtrlAbort returned false, so the device is shown as collecting, as
                        // before the request.
                        Armed = true;
                        DeviceState = "Collecting Data";
                        Disarming = false;
                        DisarmDeviceCommand.RaiseCanExecuteChanged();
                        CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                        DropCountRefreshCommand.RaiseCanExecuteChanged();
                    }
                }
                catch (Exception exception)
                {
                    // An exception here clears Disarming so the commands are enabled again.
                    Crashes.TrackError(exception);
                    Disarming = false;
                    DisarmDeviceCommand.RaiseCanExecuteChanged();
                    CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                    DropCountRefreshCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// async void like the disarm handler. Arming is cleared on every exit path inside the
        /// connected branch, so the command never stays disabled after a failure.
        /// </summary>
        private async void OnArmDeviceCommand()
        {
            if (Arming)
                return;

            if (SelectedDevice?.ConnectState == Ralvitra.Services.DeviceBluetoothLe.Device.DeviceState.Connected)
            {
                try
                {
                    Arming = true;
                    ArmDeviceCommand.RaiseCanExecuteChanged();
                    CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                    DropCountRefreshCommand.RaiseCanExecuteChanged();
                    var deviceSettings = await modelProvider.GetDeviceSettings();
                    // The settings from modelProvider are sent with the arm request. A false
                    // result means the request was not accepted and leads to the Idle branch
                    // below.
                    if (await bleService.CtrlArmCompressed(deviceSettings, null))
                    {
                        // Polls once a second while the service reports Arming, for up to 30
                        // seconds.
                        var timeOut = 0;
                        while (bleService.ArmedState == DeviceConnectedArmStates.Arming && timeOut < 30)
                        {
                            timeOut++;
                            await Task.Delay(TimeSpan.FromSeconds(1));
                        }

                        // RetrivingData counts as armed here, the same as in OnPageLoad.
                        if (bleService.ArmedState == DeviceConnectedArmStates.Armed || bleService.ArmedState == DeviceConnectedArmStates.RetrivingData)
                        {
                            Armed = true;
                            Arming = false;
                            DeviceState = "Collecting Data";
                            ArmDeviceCommand.RaiseCanExecuteChanged();
                            CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                            DropCountRefreshCommand.RaiseCanExecuteChanged();
                        }
                        else
                        {
                            // The poll ended in some other state, or timed out still arming, so
                            // the page shows Idle.
                            Arming = false;
                            DeviceState = "Idle";
                            ArmDeviceCommand.RaiseCanExecuteChanged();
                            CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                            DropCountRefreshCommand.RaiseCanExecuteChanged();
                        }
                    }
                    else
                    {
                        DeviceState = "Idle";
                        Arming = false;
                        ArmDeviceCommand.RaiseCanExecuteChanged();
                        CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                        DropCountRefreshCommand.RaiseCanExecuteChanged();
                    }
                }
                catch (Exception exception)
                {
                    // An exception here clears Arming so the commands are enabled again.
                    Crashes.TrackError(exception);
                    Arming = false;
                    ArmDeviceCommand.RaiseCanExecuteChanged();
                    CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                    DropCountRefreshCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// A click while a read is outstanding, or with no connected device, does nothing. The
        /// replacement token cancels any earlier drop read.
        /// </summary>
        private void OnDropCountRefreshCommand()
        {
            if (DeterminingDropCount)
                return;

            if (SelectedDevice?.ConnectState == Ralvitra.Services.DeviceBluetoothLe.Device.DeviceState.Connected)
            {
                try
                {
                    DropsToken = new CancellationTokenSource();
                    DeterminingDropCount = true;
                    DropCountRefreshCommand.RaiseCanExecuteChanged();
                    bleService.SendCommand(new GetProgramCommand("DropCount"), DropsToken.Token, 3,
                        a =>
                        {
                            if (a is string data && int.TryParse(data, out var level))
                            {
                                DropCount = level;
                            }
                            DeterminingDropCount = false;
                            DropCountRefreshCommand.RaiseCanExecuteChanged();
                        },
                        () => 
                        {
                            DropCount = 0;
                            DeterminingDropCount = false;
                            DropCountRefreshCommand.RaiseCanExecuteChanged();
                        }
                    );
                }
                catch (Exception exception)
                {
                    Crashes.TrackError(exception);
                }
            }
        }

        /// <summary>
        /// This uses the same guard and callback pattern as the drop refresh, but with the battery
        /// token, and the raw reply is converted through ResolveBatteryLevel.
        /// </summary>
        private void OnCheckBatteryLevelCommand()
        {
            if (DeterminingBatteryLevel)
                return;

            if (SelectedDevice?.ConnectState == Ralvitra.Services.DeviceBluetoothLe.Device.DeviceState.Connected)
            {
                try
                {
                    BatteryToken = new CancellationTokenSource();
                    DeterminingBatteryLevel = true;
                    CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                    bleService.SendCommand(new GetProgramCommand("BvoltageLevel"), BatteryToken.Token, 3,
                        a =>
                        {
                            if (a is string data && int.TryParse(data, out var level))
                            {
                                var resolvedLevel = bleService.ResolveBatteryLevel(level);
                                BatteryLevel = resolvedLevel;
                            }
                            DeterminingBatteryLevel = false;
                            CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                        },
                        () =>
                        {
                            BatteryLevel = double.NaN;
                            DeterminingBatteryLevel = false;
                            CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                        }
                    );
                }
                catch (Exception exception)
                {
                    Crashes.TrackError(exception);
                }
            }
        }

        /// <summary>
        /// Returns at once when a disconnect is already running or no device is selected, so the
        /// SelectedDevice reads below never see null at entry.
        /// </summary>
        private async void OnDisconnectDeviceCommand()
        {
            if (Disconnecting || SelectedDevice == null)
                return;

            // Unsupported is accepted together with PoweredOn, so a Status of Unsupported does not
            // stop the request. Any other adapter status shows an alert instead.
            if (CrossBleAdapter.Current.Status == Plugin.BluetoothLE.AdapterStatus.PoweredOn || CrossBleAdapter.Current.Status == Plugin.BluetoothLE.AdapterStatus.Unsupported)
            {
                try
                {
                    Disconnecting = true;
                    DisconnectDeviceCommand.RaiseCanExecuteChanged();
                    ScanForDevicesCommand.RaiseCanExecuteChanged();
                    // Disconnect is not awaited. The loop below watches the device's ConnectState
                    // for up to 30 one-second waits until it reads Disconnected.
                    bleService.Disconnect();
                    var timeOut = 0;
                    while (SelectedDevice.ConnectState != Ralvitra.Services.DeviceBluetoothLe.Device.DeviceState.Disconnected && timeOut < 30)
                    {
                        timeOut++;
                        await Task.Delay(TimeSpan.FromSeconds(1));
                    }

                    Disconnecting = false;
                    DisconnectDeviceCommand.RaiseCanExecuteChanged();
                    ScanForDevicesCommand.RaiseCanExecuteChanged();

                    // The result is decided by the final ConnectState, not by the loop count. A
                    // device that disconnects on the last check still counts as a success.
                    if (SelectedDevice.ConnectState != Ralvitra.Services.DeviceBluetoothLe.Device.DeviceState.Disconnected)
                    {
                        await dialogService.DisplayAlertAsync("Bluetooth", "Device failed to disconnect", "Ok");
                    }
                    else
                    {
                        // Clears any arm-in-progress flag. It also re-raises SelectedDevice,
                        // because its ConnectState changed while the object stayed the same, so
                        // views bound through it re-read it.
                        Arming = false;
                        DeviceState = "Idle";
                        RaisePropertyChanged(nameof(SelectedDevice));
                        ScanForDevicesCommand.RaiseCanExecuteChanged();
                    }
                }
                catch (Exception exception)
                {
                    Crashes.TrackError(exception);
                    Disconnecting = false;
                    DisconnectDeviceCommand.RaiseCanExecuteChanged();
                    ScanForDevicesCommand.RaiseCanExecuteChanged();
                }
            }
            else
            {
                await dialogService.DisplayAlertAsync("Bluetooth", "Please check your Bluetooth Settings", "Ok");
            }
        }

        /// <summary>
        /// Mirrors the disconnect handler. If the connect succeeds, it also starts a battery and a
        /// drop-count read so the page has fresh values.
        /// </summary>
        private async void OnConnectDeviceCommand()
        {
            if (Connecting || SelectedDevice == null)
                return;

            if(CrossBleAdapter.Current.Status == Plugin.BluetoothLE.AdapterStatus.PoweredOn || CrossBleAdapter.Current.Status == Plugin.BluetoothLE.AdapterStatus.Unsupported)
            {
                try
                {
                    Connecting = true;
                    ConnectDeviceCommand.RaiseCanExecuteChanged();
                    ScanForDevicesCommand.RaiseCanExecuteChanged();

                    // Connect is not awaited; success is judged only by polling ConnectState, for
                    // up to 30 seconds.
                    bleService.Connect();

                    var timeOut = 0;
                    while (SelectedDevice.ConnectState != Ralvitra.Services.DeviceBluetoothLe.Device.DeviceState.Connected && timeOut < 30)
                    {
                        timeOut++;
                        await Task.Delay(TimeSpan.FromSeconds(1));
                    }

                    Connecting = false;
                    ConnectDeviceCommand.RaiseCanExecuteChanged();
                    ScanForDevicesCommand.RaiseCanExecuteChanged();

                    // A device that is still not Connected after the poll shows an alert, and no
                    // reads are started.
                    if (SelectedDevice.ConnectState != Ralvitra.Services.DeviceBluetoothLe.Device.DeviceState.Connected)
                    {
                        await dialogService.DisplayAlertAsync("Bluetooth", "Device failed to connect, please check if the device is On", "Ok");
                    }
                    else
                    {
                        // The same device object now reports Connected. Re-raising the property
                        // lets views bound through it update, and the scan command is re-checked
                        // because its predicate reads ConnectState.
                        RaisePropertyChanged(nameof(SelectedDevice));
                        ScanForDevicesCommand.RaiseCanExecuteChanged();

                        try
                        {
                            BatteryToken = new CancellationTokenSource();
                            DeterminingBatteryLevel = true;
                            CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                            bleService.SendCommand(new GetProgramCommand("BvoltageLevel"), BatteryToken.Token, 3,
                                a =>
                                {
                                    if (a is string data && int.TryParse(data, out var level))
                                    {
                                        var resolvedLevel = bleService.ResolveBatteryLevel(level);
                                        BatteryLevel = resolvedLevel;
                                    }
                                    DeterminingBatteryLevel = false;
                                    CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                                },
                                () =>
                                {
                                    BatteryLevel = double.NaN;
                                    DeterminingBatteryLevel = false;
                                    CheckBatteryLevelCommand.RaiseCanExecuteChanged();
                                }
                            );
                        }
                        catch(Exception exception)
                        {
                            Crashes.TrackError(exception);
                        }

                        try
                        {
                            DropsToken = new CancellationTokenSource();
                            DeterminingDropCount = true;
                            DropCountRefreshCommand.RaiseCanExecuteChanged();
                            bleService.SendCommand(new GetProgramCommand("DropCount"), DropsToken.Token, 3,
                                a =>
                                {
                                    if (a is string data && int.TryParse(data, out var level))
                                    {
                                        DropCount = level;
                                    }
                                    DeterminingDropCount = false;
                                    DropCountRefreshCommand.RaiseCanExecuteChanged();
                                },
                                () =>
                                {
                                    DropCount = 0;
                                    DeterminingDropCount = false;
                                    DropCountRefreshCommand.RaiseCanExecuteChanged();
                                }
                            );
                        }
                        catch (Exception exception)
                        {
                            Crashes.TrackError(exception);
                        }
                        
                        // Set after both reads have been started. Its setter also re-raises
                        // AllowDataCollection, which now reads true for an unarmed connected
                        // device.
                        DeviceState = "Idle";
                    }
                }
                catch (Exception exception) 
                {
                    Crashes.TrackError(exception);
                    Connecting = false;
                    ConnectDeviceCommand.RaiseCanExecuteChanged();
                    ScanForDevicesCommand.RaiseCanExecuteChanged();
                }
            }
            else
            {
                await dialogService.DisplayAlertAsync("Bluetooth", "Please check your Bluetooth Settings", "Ok");
            }
        }

        /// <summary>
        /// Guarded by ScanningForDevices, so only one scan runs at a time. The busy flag is raised
        /// before any delay, so the button is disabled at once.
        /// </summary>
        private async void OnScanForDevicesCommand()
        {
            if (ScanningForDevices)
                return;

            ScanningForDevices = true;
            ScanForDevicesCommand.RaiseCanExecuteChanged();
            var status = CrossBleAdapter.Current.Status;
            // On iOS the adapter status is read again after two seconds, and the scan is decided
            // by that second reading.
            if(Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                await Task.Delay(TimeSpan.FromSeconds(2));
                status = CrossBleAdapter.Current.Status;
            }

            // Unknown is accepted here, unlike in connect and disconnect, together with PoweredOn
            // and Unsupported.
            if(status == Plugin.BluetoothLE.AdapterStatus.PoweredOn || status == Plugin.BluetoothLE.AdapterStatus.Unknown || status == Plugin.BluetoothLE.AdapterStatus.Unsupported)
            {
                // Both collections are cleared together so that every listed name still resolves
                // in foundDevices.
                AvailableDevices.Clear();
                foundDevices.Clear();

                try
                {
                    bleService.ScanForDevicesCommand(TimeSpan.FromSeconds(10), device =>
                    {
                        // Devices with no name are skipped, and a name already seen is ignored, so
                        // the first device reported under a name wins.
                        if (device != null && device.Name != null && !foundDevices.ContainsKey(device.Name))
                        {
                            foundDevices.Add(device.Name, device);                            
                            if (device.Name != null)
                                AvailableDevices.Add(device.Name);
                        }

                    });

                    // The wait matches the 10-second scan window passed above, so
                    // ScanningForDevices stays true while results can still arrive.
                    await Task.Delay(TimeSpan.FromSeconds(10));
                    ScanningForDevices = false;
                    ScanForDevicesCommand.RaiseCanExecuteChanged();
                    // Raised once more so that views re-read the list after the scan.
                    RaisePropertyChanged(nameof(AvailableDevices));
                }
                catch(Exception exception) 
                {
                    Crashes.TrackError(exception);
                    ScanningForDevices = false;
                    ScanForDevicesCommand.RaiseCanExecuteChanged();
                    await dialogService.DisplayAlertAsync("Bluetooth", "Please check your Bluetooth Settings", "Ok");
                }
            }
            else
            {
                // Any other adapter status ends the scan before it starts. The alert is awaited
                // before the busy flag is cleared, so the button stays disabled while the alert is
                // open.
                await dialogService.DisplayAlertAsync("Bluetooth", "Please check your Bluetooth Settings", "Ok");
                ScanningForDevices = false;
                ScanForDevicesCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// True only for a connected device that is not armed. With no device selected, the
        /// null-conditional yields null, which is not equal to Connected, so the result is false.
        /// </summary>
        public bool AllowDataCollection => !Armed && SelectedDevice?.ConnectState == Ralvitra.Services.DeviceBluetoothLe.Device.DeviceState.Connected;
        /// <summary>
        /// The opposite case: a connected device that is armed. When the device is not connected,
        /// both this and AllowDataCollection are false.
        /// </summary>
        public bool DisableDataCollection => Armed && SelectedDevice?.ConnectState == Ralvitra.Services.DeviceBluetoothLe.Device.DeviceState.Connected;
        
    }
}

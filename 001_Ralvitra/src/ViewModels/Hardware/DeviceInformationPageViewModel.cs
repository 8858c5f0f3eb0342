/*
 * Drives the page for one paired device: it takes the PairedEquipment from navigation, reads
 * battery level and drop count on demand through the auto-connect BLE service, deletes the pairing
 * on request, and reveals a calibration entry after repeated taps. On arrival it copies the
 * service's cached battery level when the service is tracking the same serial number, then stops
 * the service. On leaving it starts the service again unless the calibration page was opened,
 * which the restartService flag records. Each read has a Loading flag that ignores repeat taps
 * while a read is pending. Read failures show an alert and are sent to crash tracking.
 */
using System;
using Ralvitra.Model.Hardware;
using Ralvitra.ViewModels.Base;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.DeviceBluetoothLe.Device.AutoConnectService;

namespace Ralvitra.ViewModels.Hardware
{
    public class DeviceInformationPageViewModel : BasePageViewModel, IDeviceInformationPageViewModel
    {
        private readonly INavigationService navigationService;
        private readonly IModelProvider modelProvider;
        private readonly IAutoConectService bleService;
        private readonly IPageDialogService dialogService;

        private PairedEquipment equipment;
        /// <summary>
        /// NaN marks "no reading yet". It stays NaN until a refresh succeeds or OnNavigatedTo
        /// copies the service's cached level.
        /// </summary>
        private double batteryLevel = double.NaN;
        private bool showCalibration;
        private bool loadingBlevel;
        private bool loadingDropCount;
        /// <summary>
        /// Only OnCalibrationPageCommand clears it, and OnNavigatedTo sets it back to true.
        /// OnNavigatedFrom starts the service only while it is true.
        /// </summary>
        private bool restartService = true;
        private int dropCount;

        /// <summary>
        /// Taps counted by OnTappedCounterCommand. It is never reset, so every tap after the tenth
        /// keeps ShowCalibration true.
        /// </summary>
        private int count;

        public DeviceInformationPageViewModel(

            INavigationService navigationService,
            IModelProvider modelProvider,
            IAutoConectService bleService,
            IPageDialogService dialogService

            )
        {
            this.navigationService = navigationService;
            this.modelProvider = modelProvider;
            this.bleService = bleService;
            this.dialogService = dialogService;
            RefreshBatteryLevelCommand = new DelegateCommand(OnRefreshBatteryLevelCommand);
            TappedCounterCommand = new DelegateCommand(OnTappedCounterCommand);
            DeviceDeleteCommand = new DelegateCommand(OnDeviceDeleteCommand);
            CalibrationPageCommand = new DelegateCommand(OnCalibrationPageCommand);
            RefreshDropCountCommand = new DelegateCommand(OnRefreshDropCountCommand);
        }

        private async void OnRefreshDropCountCommand()
        {
            // Re-entry guard: a tap while a read is pending does nothing. The flag is cleared
            // after both the success path and the catch, and on failure DropCount keeps its
            // previous value.
            if (!LoadingDropCount)
            {
                LoadingDropCount = true;
                try
                {
                    // The 15-second limit is passed to the service, and any exception it throws,
                    // including one from that limit, lands in the catch below.
                    DropCount = await bleService.GetDeviceDropCount(TimeSpan.FromSeconds(15));
                }
                catch (Exception ex)
                {
                    await dialogService.DisplayAlertAsync("Drop Count", "There was an issue reading the drop count of the device", "Ok");
                    Crashes.TrackError(ex);
                }
                LoadingDropCount = false;
            }
        }

        /// <summary>
        /// The saved last-used device id is cleared only when this device was the last used one
        /// and the delete succeeds. The page only closes when the delete succeeds.
        /// </summary>
        private async void OnDeviceDeleteCommand()
        {
            // Answering "No" leaves the pairing, the settings and the page unchanged.
            var del = await dialogService.DisplayAlertAsync("Delete Paired Device", $"Are you sure you want to delete {Equipment.DeviceSn}","Yes", "No");
            if (del)
            {
                try
                {
                    // Settings are loaded before the delete so the last-used id can be compared
                    // with this device's id afterwards.
                    var appsettings = await modelProvider.GetApplicationSettings();
                    var state = await modelProvider.DeletePairedEquipment(Equipment.PairedEquipmentId);
                    if (state && appsettings.LastUsedDeviceId == Equipment.PairedEquipmentId)
                    {
                        appsettings.LastUsedDeviceId = 0;
                        await modelProvider.SaveAppSettings(appsettings);
                    }
                    // When the delete returns false the page stays open with no message.
                    // Exceptions are only tracked, and no alert is shown.
                    if (state)
                    {
                        await navigationService.GoBackAsync();
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
        }

        private async void OnCalibrationPageCommand()
        {
            NavigationParameters np = new NavigationParameters();
            np.Add("Equipment", Equipment);
            try
            {
                // Cleared before navigating, so the OnNavigatedFrom raised by this navigation
                // leaves the service stopped. Returning to this page sets it back to true in
                // OnNavigatedTo.
                restartService = false;
                await navigationService.NavigateAsync("CalibrationPage", np);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void OnTappedCounterCommand()
        {
            count++; 

            // Example: the tenth call raises count from 9 to 10 and shows the calibration entry.
            if(count >= 10)
            {
                ShowCalibration = true;
            }
        }

        private async void OnRefreshBatteryLevelCommand()
        {
            if (!LoadingBatteryLevel)
            {
                LoadingBatteryLevel = true;
                try
                {
                    // Same guard, timeout and failure handling as the drop-count read. On failure
                    // BatteryLevel keeps its previous value, possibly NaN.
                    BatteryLevel = await bleService.GetBatteryLevel(TimeSpan.FromSeconds(15));
                }
                catch (Exception ex)
                {
                    await dialogService.DisplayAlertAsync("Battery level", "There was an issue reading the battery level of the device", "Ok");
                    Crashes.TrackError(ex);
                }
                LoadingBatteryLevel = false;
            }
        }

        public PairedEquipment Equipment
        {
            get { return equipment; }
            set { SetProperty(ref equipment, value); }
        }

        public double BatteryLevel
        {
            get { return batteryLevel; }
            set { SetProperty(ref batteryLevel, value); }
        }

        public DelegateCommand RefreshBatteryLevelCommand { get; }
        public DelegateCommand RefreshDropCountCommand { get; }

        public DelegateCommand CalibrationPageCommand { get; }
        public DelegateCommand TappedCounterCommand { get; }
        public DelegateCommand DeviceSetupPageCommand { get; }

        public bool ShowCalibration
        {
            get {return showCalibration; }
            set {SetProperty( ref showCalibration, value); }
        }

        public bool LoadingBatteryLevel
        {
            get { return loadingBlevel; }
            set { SetProperty(ref loadingBlevel, value); }
        }

        public bool LoadingDropCount
        {
            get { return loadingDropCount; }
            set { SetProperty(ref loadingDropCount, value); }
        }

        public int DropCount
        {
            get { return dropCount; }
            set { SetProperty(ref dropCount, value); }
        }

        public DelegateCommand DeviceDeleteCommand { get; }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Equipment is taken only while unset, so later arrivals, such as the return from
            // calibration, keep the device already shown.
            if(parameters.ContainsKey("Equipment") && Equipment == null)
            {
                Equipment = parameters["Equipment"] as PairedEquipment;
            }

            if(bleService != null)
            {
                // The cached level is copied only when the service's equipment has the same
                // DeviceSn as this page's. Otherwise BatteryLevel keeps its value until a refresh.
                if (bleService.Equipment != null && Equipment.DeviceSn == bleService.Equipment.DeviceSn)
                {
                    BatteryLevel = bleService.Batterylevel;
                }
                // Re-armed on every arrival, so only a navigation away through
                // OnCalibrationPageCommand skips the restart.
                restartService = true;
                await bleService.Stop();
               
            }
          
        }

        public override async void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // The service is started again when the page is left, unless the calibration page was
            // opened from here.
            if(bleService != null && restartService)
            {
                await bleService.Start();
            }
        }


    }
}

/*
 * Shows a page that scans for nearby Bluetooth devices, connects to one the user picks by name and
 * then pairs it. Scan clears earlier results and runs a 10-second scan through the auto-connect
 * service, which reports each result to OnDeviceResult; that method fills FoundDevices, keyed by
 * name, and ScanResults for the picker. Connect looks up the selected name, builds a fresh Device
 * from that scan result and asks the service to connect and validate within 30 seconds, while
 * OnDeviceDataInfoUpdate copies reported details into Device. Pair needs a Validated connect and a
 * selected scan result whose Uuid still matches Device, then asks the service to pair and
 * navigates back on success. The auto-connect service is stopped while this page is shown and
 * started again when it is left.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Ralvitra.Services.DataAccess;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Ralvitra.Model.Hardware;
using Ralvitra.Services.DeviceBluetoothLe.Device.AutoConnectService;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Ralvitra.ViewModels.Hardware
{
    public class PairDevicePageViewModel: BasePageViewModel, IPairDevicePageViewModel
    {
        // locals
        private readonly IModelProvider modelProvider;
        private readonly IAutoConectService autoConnectService;
        private readonly INavigationService navigationService;
        private readonly IPageDialogService dialogService;

        private ObservableCollection<string> scanResults;
        private string selectedScanResult;
        /// <summary>
        /// Backing store for FoundDevices, keyed by advertised device name. The first result with a
        /// given name is kept and later results with the same name are dropped, so two devices that
        /// share a name appear once.
        /// </summary>
        private Dictionary<string, IScanResult> foundDevices;

        /// <summary>
        /// Backing field for Device. A connect attempt replaces it with a new object, and both a
        /// new scan and a failed connect set it to null, which makes OnPairCommand do nothing.
        /// </summary>
        private PairedEquipment connecitonDevice;



        /// <summary>
        /// Busy flags for the three commands. Each handler sets its flag, calls
        /// RaiseCanExecuteChanged so bound buttons update, and clears the flag when it finishes.
        /// </summary>
        private bool scanning;
        private bool connected;
        private bool connecting;
        private bool pairing;

        public PairDevicePageViewModel(INavigationService navigationService, IModelProvider modelProvider, IAutoConectService autoConnectService, IPageDialogService dialogService)
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.modelProvider = modelProvider;
            this.autoConnectService = autoConnectService;
            this.FoundDevices = new Dictionary<string, IScanResult>();
            this.ScanResults = new ObservableCollection<string>();
            // Scan is enabled only while no scan runs, and Pair only while no pairing runs.
            // Connect is gated on Connected.
            this.ScanCommand = new DelegateCommand(OnScanCommand, () => !Scanning);
            this.ConnectCommand = new DelegateCommand(OnConnectCommand, () => !Connected);
            this.PairCommand = new DelegateCommand(OnPairCommand, () => !Pairing);

        }



        /// <summary>
        /// Called to pair with the selected device
        /// </summary>
        private async void OnPairCommand()
        {
            // The same three guards as connect run in order: a scan is running, nothing was found,
            // nothing is selected. Only the first that matches shows its alert.
            if (this.Scanning)
            {
                await this.dialogService.DisplayAlertAsync("Bluetooth Scanning", "You are in a middle of scanning for devices, please wait out the scan process", "Ok");
            }
            else if (this.FoundDevices.Count == 0)
            {
                await this.dialogService.DisplayAlertAsync("Bluetooth Scanning", "You need to scan first and select a device from the list", "Ok");
            }
            else if (this.SelectedScanResult == null)
            {
                await this.dialogService.DisplayAlertAsync("Bluetooth Scanning", "Select a device from the list", "Ok");
            }
            else
            {
                // If a pairing is already running or no device has been connected, the command
                // returns with no alert.
                if (!Pairing && this.Device != null)
                {

                    // Three checks must pass: the last connect returned Validated, so CanPair is
                    // true; the selected name still maps to a scan result; and that result's Uuid
                    // string equals the one stored at connect time. For example, after connecting
                    // to "A" and then picking "B", the Uuids differ and the "not validated" alert
                    // is shown.
                    if (this.Device.CanPair && this.FoundDevices.TryGetValue(this.SelectedScanResult, out IScanResult selected) && selected.Uuid.ToString() == this.Device.Uuid)
                    {
                        this.Pairing = true;
                        this.PairCommand.RaiseCanExecuteChanged();
                        try
                        {
                            // A true result goes back to the previous page. A false result stays
                            // on this page and shows the license hint.
                            var state = await this.autoConnectService.PairDeviceCommand(this.Device);
                            if (state)
                            {
                                try
                                {
                                    // Pairing has already succeeded here, so a navigation failure
                                    // is only logged.
                                    await this.navigationService.GoBackAsync();
                                }
                                catch (Exception ex)
                                {
                                    Crashes.TrackError(ex);
                                }

                            }
                            else
                            {
                                await this.dialogService.DisplayAlertAsync("Device setup", "This device was not set as default, If you are registering a brand new device please make sure you have the latest license information", "Ok");
                            }

                        }
                        catch (Exception ex)
                        {
                            // On an exception the flag is cleared before the alert is awaited, so
                            // the button is enabled again while the alert is open.
                            this.Pairing = false;
                            this.PairCommand.RaiseCanExecuteChanged();
                            Crashes.TrackError(ex);
                            await this.dialogService.DisplayAlertAsync("Device setup", "This device was not set as default", "Ok");
                        }


                        // Both the success path and the failure path reach this point, so Pairing
                        // always ends false.
                        this.Pairing = false;
                        this.PairCommand.RaiseCanExecuteChanged();
                    }
                    else
                    {
                        await this.dialogService.DisplayAlertAsync("Device setup", "This device was not validated", "Ok");
                    }

                }

            }

        }

        private async void OnConnectCommand()
        {
            if (this.Scanning)
            {
                await this.dialogService.DisplayAlertAsync("Bluetooth Scanning", "You are in a middle of scanning for devices, please wait out the scan process", "Ok");
            }
            else if (this.FoundDevices.Count == 0)
            {
                await this.dialogService.DisplayAlertAsync("Bluetooth Scanning", "You need to scan first and select a device from the list", "Ok");
            }
            else if (this.SelectedScanResult == null)
            {
                await this.dialogService.DisplayAlertAsync("Bluetooth Scanning", "Select a device from the list", "Ok");
            }
            else
            {
                // If a connect is already running, or the selected name is not a key in
                // FoundDevices, the command does nothing.
                if (!Connecting && FoundDevices.TryGetValue(selectedScanResult, out IScanResult device))
                {
                    this.Connecting = true;
                    this.ConnectCommand.RaiseCanExecuteChanged();
                    // A new object means CanPair starts false and details from an earlier connect
                    // do not carry over. The temporary name is replaced straight away by the scan
                    // result's name.
                    this.Device = new PairedEquipment() { DeviceName = "Connecitng" };
                    try
                    {
                        this.Device.DeviceName = device.Name;
                        // Stored as a string so OnPairCommand can compare it with the selected
                        // scan result's Uuid.ToString().
                        this.Device.Uuid = device.Uuid.ToString();
                        // Waits up to 30 seconds. The callback runs OnDeviceDataInfoUpdate, which
                        // fills Device as device details arrive. Only Validated enables pairing;
                        // any other result leaves CanPair false.
                        var state = await this.autoConnectService.ConnectToPotentialRalvitra(TimeSpan.FromSeconds(30), device, (g) => OnDeviceDataInfoUpdate(g));
                        if (state == DeviceConnectionValidation.NotConnected)
                        {
                            await this.dialogService.DisplayAlertAsync("Bluetooth Connection", "The connection process was unsuccessful, make sure you have selected a RALVITRA device and try again", "Ok");
                        }

                        if (state == DeviceConnectionValidation.FailedValidation)
                        {
                            await this.dialogService.DisplayAlertAsync("Bluetooth Connection", "Failed to determine the connected device is a RALVITRA, make sure you have selected a RALVITRA device and try again", "Ok");
                        }

                        if (state == DeviceConnectionValidation.Validated)
                        {
                            this.Device.CanPair = true;
                        }

                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                        await this.dialogService.DisplayAlertAsync("Bluetooth Connection", "An error was encountered while tring to connect, please try agian", "Ok");
                        // Clearing Device here makes OnPairCommand return silently until a later
                        // connect succeeds.
                        this.Device = null;
                    }

                    // Reached whether or not the connect threw, so the Connect button is enabled
                    // again.
                    this.Connecting = false;
                    this.ConnectCommand.RaiseCanExecuteChanged();
                }
            }


        }

        private async void OnScanCommand()
        {
            // A second Scan tap while a scan is running does nothing.
            if (!Scanning)
            {
                // clear our previous searches
                this.Scanning = true;
                // The current device, the selection and both result lists are cleared first, so
                // nothing from an earlier scan can be connected or paired.
                this.Device = null;
                this.ScanCommand.RaiseCanExecuteChanged();
                this.SelectedScanResult = null;
                this.ScanResults.Clear();
                this.FoundDevices.Clear();
                // start scanning
                try
                {
                    // Scans for 10 seconds and passes each result to OnDeviceResult. An exception
                    // is only logged, so the flag reset and result check below still run.
                    await this.autoConnectService.ScanForDevicesCommand(TimeSpan.FromSeconds(10), (g) => OnDeviceResult(g));
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }

                this.Scanning = false;
                this.ScanCommand.RaiseCanExecuteChanged();
                // An empty scan shows an alert. Otherwise the picker, which the page's code-behind
                // supplies and which may be null, gets focus so the user can choose a device.
                if (FoundDevices.Count == 0)
                {
                    await this.dialogService.DisplayAlertAsync("Bluetooth Scanning", "The scan returned 0 results, please try again.", "Ok");
                }
                else
                {
                    if (this.DevicePicker != null)
                    {
                        this.DevicePicker.Focus();
                    }
                }


            }
        }

        /// <summary>
        /// Copies the reported fields into the existing Device rather than replacing it, so the
        /// Uuid and CanPair set by OnConnectCommand are kept. The awaited result is already
        /// complete, so the method finishes at once.
        /// </summary>
        private async Task OnDeviceDataInfoUpdate(PairedEquipment ep)
        {
            Device.DeviceName = ep.DeviceName;
            Device.DeviceSn = ep.DeviceSn;
            Device.CalibrationDate = ep.CalibrationDate;
            Device.CalibrationData = ep.CalibrationData;
            Device.LoadCellSn = ep.LoadCellSn;
            Device.GeophoneOneSn = ep.GeophoneOneSn;
            Device.GeophoneTwoSn = ep.GeophoneTwoSn;
            Device.GeophoneThreeSn = ep.GeophoneThreeSn;
            await Task.FromResult(TaskStatus.RanToCompletion);
        }

        /// <summary>
        /// Skips null results, results without a name, and names already seen. Each new name goes
        /// into both FoundDevices and ScanResults and becomes the selection, so after a scan that
        /// finds A then B, B is selected.
        /// </summary>
        private async Task OnDeviceResult(IScanResult rl)
        {
            if (rl != null)
            {
                if (rl.Name != null && !this.foundDevices.ContainsKey(rl.Name))
                {
                    // store our discovered devices
                    this.foundDevices.Add(rl.Name, rl);
                    // add the device name to our results, this is used by our picker
                    if (rl.Name != null)
                    {
                        this.ScanResults.Add(rl.Name);
                    }

                    // select the new result
                    this.SelectedScanResult = rl.Name;
                }
            }


            await Task.FromResult(TaskStatus.RanToCompletion);
        }

        /// <summary>
        /// Auto-connect is stopped for as long as this page is shown; OnNavigatedFrom starts it
        /// again.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // disable autoconnect
            if (autoConnectService != null)
            {
                await autoConnectService.Stop();
            }

            
        }
        public override async void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // enable auto connect service
            if(autoConnectService != null)
            {
                await autoConnectService.Start();
            }

            
        }

        /// <summary>
        /// Used to inlde automated scan results from the bluetooth device
        /// </summary>
        public ObservableCollection<string> ScanResults
        {
            get { return this.scanResults; }
            set
            {
                SetProperty(ref this.scanResults, value);
            }
        }
        public string SelectedScanResult
        {
            get { return this.selectedScanResult; }
            set
            {
                SetProperty(ref this.selectedScanResult, value);
            }
        }

        /// <summary>
        /// Stores all found devices
        /// </summary>
        public Dictionary<string, IScanResult> FoundDevices
        {
            get { return foundDevices; }
            set
            {
                this.SetProperty(ref this.foundDevices, value);
            }
        }
        public DelegateCommand ScanCommand { get; set; }
        public bool Scanning
        {
            get { return this.scanning; }
            set
            {
                SetProperty(ref this.scanning, value);
            }
        }
        public DelegateCommand ConnectCommand { get; set; }
        public bool Connected
        {
            get { return this.connected; }
            set
            {
                SetProperty(ref this.connected, value);
            }
        }
        public bool Connecting
        {
            get { return this.connecting; }
            set
            {
                SetProperty(ref this.connecting, value);
            }
        }
        public DelegateCommand PairCommand { get; set; }
        public bool Pairing
        {
            get { return this.pairing; }
            set
            {
                SetProperty(ref this.pairing, value);
            }
        }
        /// <summary>
        /// We sometime need to focus on the picker view from the code behind
        /// </summary>
        public Picker DevicePicker { private get; set; }
        /// <summary>
        /// Current device that we are trying to connect to
        /// </summary>
        public PairedEquipment Device
        {
            get { return this.connecitonDevice; }
            set
            {
                SetProperty(ref this.connecitonDevice, value);
            }
        }
    }
}

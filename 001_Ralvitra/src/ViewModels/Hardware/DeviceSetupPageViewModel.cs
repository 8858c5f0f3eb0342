/*
 * Lets the user read and rewrite identifying values on the BLE device currently selected in
 * IBleService. Five values are system values (device, load-cell and three geophone serial numbers)
 * and two are program values (update date and version). On arrival, if that device is connected,
 * OnNavigatedTo sends one Get command per value and fills the properties from the callbacks. Each
 * value has a Setting flag that is true while its request is pending, and each Set command can run
 * only while its flag is false. SendCommand is never awaited: each request ends in a success or
 * failure callback, and both clear the flag. All system requests share one CancellationTokenSource
 * and all program requests share another, and replacing either source cancels the old one.
 */
using System;
using Ralvitra.Services.DeviceBluetoothLe.Commands;
using Ralvitra.Services.DeviceBluetoothLe.Device;
using Ralvitra.ViewModels.Base;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using System.Threading;
using Prism.Services;

namespace Ralvitra.ViewModels.Hardware
{
    public class DeviceSetupPageViewModel : BasePageViewModel, IDeviceSetupPageViewModel
    {
        private readonly IBleService bleService;
        private readonly IPageDialogService dialogService;

        /// <summary>
        /// Copied from the service in OnNavigatedTo and only read afterwards. Each Set handler
        /// checks its ConnectState before sending.
        /// </summary>
        private IDevice selectedDevice;

        private string deviceSerialNumber;
        /// <summary>
        /// Each Setting flag pairs with one value and serves as both its busy indicator and the
        /// CanExecute source of its Set command.
        /// </summary>
        private bool settingDeviceSerialNumber;

        private string loadCellSerialNumber;
        private bool settingLoadCellSerialNumber;

        private string geophoneOneSerialNumber;
        private bool settingGeophoneOneSerialNumber;

        private string geophoneTwoSerialNumber;
        private bool settingGeophoneTwoSerialNumber;

        private string geophoneThreeSerialNumber;
        private bool settingGeophoneThreeSerialNumber;

        private DateTime programDate;
        private bool settingProgramDate;

        private string version;
        private bool settingVersion;

        /// <summary>
        /// The Set handlers reuse these tokens from OnNavigatedTo, so a send needs a visit that
        /// found the device connected.
        /// </summary>
        private CancellationTokenSource systemToken;
        private CancellationTokenSource programToken;


        public DeviceSetupPageViewModel(
            IBleService bleService,
            IPageDialogService dialogService
            )
        {
            this.bleService = bleService;
            this.dialogService = dialogService;

            // Each CanExecute delegate negates its Setting flag. DelegateCommand re-checks it only
            // on RaiseCanExecuteChanged, which the Set handlers call and the OnNavigatedTo
            // callbacks do not.
            SetDeviceSerialNumberCommand = new DelegateCommand(OnSetDeviceSerialNumberCommand, 
                () => { return !SettingDeviceSerialNumber; });

            SetLoadCellSerialNumber = new DelegateCommand(OnSetLoadCellSerialNumber,
                () => { return !SettingLoadCellSerialNumber; });

            SetGeophoneOneSerialNumber = new DelegateCommand(OnSetGeophoneOneSerialNumber,
                () => { return !SettingGeophoneOneSerialNumber; });

            SetGeophoneTwoSerialNumber = new DelegateCommand(OnSetGeophoneTwoSerialNumber,
                () => { return !SettingGeophoneTwoSerialNumber; });

            SetGeophoneThreeSerialNumber = new DelegateCommand(OnSetGeophoneThreeSerialNumber,
                () => { return !SettingGeophoneThreeSerialNumber; });

            SetProgramDate = new DelegateCommand(OnSetProgramDate,
                () => { return !SettingProgramDate; });

            SetVersion = new DelegateCommand(OnSetVersion,
                () => { return !SettingVersion; });
        }

        private async  void OnSetVersion()
        {
            // SelectedDevice is set only in OnNavigatedTo, and only when the service has one. A
            // null device here skips the send.
            if (!SettingVersion && SelectedDevice?.ConnectState == DeviceState.Connected)
            {
                // The flag is raised and the command re-queried before the send, so the button is
                // disabled until a callback clears it.
                SettingVersion = true;
                SetVersion.RaiseCanExecuteChanged();
                try
                {

                    // The value goes out under the key "Version" on the program token. The success
                    // callback ignores its argument, and either callback clears the flag and
                    // re-queries the command.
                    bleService.SendCommand(new SetProgramCommand("Version", Version), ProgramToken.Token, 3,
                        new Action<object>(_ =>
                        {
                            SettingVersion = false;
                            SetVersion.RaiseCanExecuteChanged();
                        }),
                        new Action(() =>
                        {
                            SettingVersion = false;
                            SetVersion.RaiseCanExecuteChanged();
                        }));
                }
                catch (Exception ex)
                {
                    // Only an exception thrown by SendCommand while it is called lands here. A
                    // failure reported later goes through the second callback, which clears the
                    // flag but shows no alert.
                    Crashes.TrackError(ex);
                    SettingVersion = false;
                    SetVersion.RaiseCanExecuteChanged();
                    await dialogService.DisplayAlertAsync("Problem", $"Failed setting {Version}", "Ok");
                }
            }
        }

        private async void OnSetProgramDate()
        {
            // Same flow as OnSetVersion, but this check reads SelectedDevice.ConnectState
            // directly.
            if (!SettingProgramDate && SelectedDevice.ConnectState == DeviceState.Connected)
            {
                SettingProgramDate = true;
                SetProgramDate.RaiseCanExecuteChanged();
                try
                {

                    // The date is sent as ToShortDateString text, which depends on the current
                    // culture. OnNavigatedTo reads it back with DateTime.TryParse, which also uses
                    // the current culture.
                    bleService.SendCommand(new SetProgramCommand("UpdateDate", ProgramDate.ToShortDateString()), ProgramToken.Token, 3,
                        new Action<object>(_ =>
                        {
                            SettingProgramDate = false;
                            SetProgramDate.RaiseCanExecuteChanged();
                        }),
                        new Action(() =>
                        {
                            SettingProgramDate = false;
                            SetProgramDate.RaiseCanExecuteChanged();
                        }));
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    SettingProgramDate= false;
                    SetProgramDate.RaiseCanExecuteChanged();
                    // The alert shows the date text that failed to send.
                    await dialogService.DisplayAlertAsync("Problem", $"Failed setting {ProgramDate.ToShortDateString()}", "Ok");
                }
            }
        }

        private async void OnSetGeophoneThreeSerialNumber()
        {
            // Same busy-flag flow as OnSetVersion, but it uses a system command and SystemToken.
            if (!SettingGeophoneThreeSerialNumber && SelectedDevice.ConnectState == DeviceState.Connected)
            {
                SettingGeophoneThreeSerialNumber = true;
                SetGeophoneThreeSerialNumber.RaiseCanExecuteChanged();
                try
                {
                    
                    // The key "Geo3Sn" matches the key read in OnNavigatedTo, and the value is
                    // sent exactly as typed.
                    bleService.SendCommand(new SetSystemCommand("Geo3Sn", GeophoneThreeSerialNumber), SystemToken.Token, 3,
                        new Action<object>(_ =>
                        {
                            SettingGeophoneThreeSerialNumber = false;
                            SetGeophoneThreeSerialNumber.RaiseCanExecuteChanged();
                        }),
                        new Action(() =>
                        {
                            SettingGeophoneThreeSerialNumber = false;
                            SetGeophoneThreeSerialNumber.RaiseCanExecuteChanged();
                        }));
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    SettingGeophoneThreeSerialNumber = false;
                    SetGeophoneThreeSerialNumber.RaiseCanExecuteChanged();
                    await dialogService.DisplayAlertAsync("Problem", $"Failed setting {GeophoneThreeSerialNumber}", "Ok");
                }
            }
        }

        private async void OnSetGeophoneTwoSerialNumber()
        {
            // Same flow as the geophone-three setter, with the key "Geo2Sn".
            if (!SettingGeophoneTwoSerialNumber && SelectedDevice.ConnectState == DeviceState.Connected)
            {
                SettingGeophoneTwoSerialNumber = true;
                SetGeophoneTwoSerialNumber.RaiseCanExecuteChanged();
                try
                {
                    // Cancelling SystemToken, as a later OnNavigatedTo does, affects this request
                    // as well as every other system request.
                    bleService.SendCommand(new SetSystemCommand("Geo2Sn", GeophoneTwoSerialNumber),
                        SystemToken.Token, 3,
                        new Action<object>(_ =>
                        {
                            SettingGeophoneTwoSerialNumber = false;
                            SetGeophoneTwoSerialNumber.RaiseCanExecuteChanged();
                        }),
                        new Action(() =>
                        {
                            SettingGeophoneTwoSerialNumber = false;
                            SetGeophoneTwoSerialNumber.RaiseCanExecuteChanged();
                        }));
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    SettingGeophoneTwoSerialNumber = false;
                    SetGeophoneTwoSerialNumber.RaiseCanExecuteChanged();
                    await dialogService.DisplayAlertAsync("Problem", $"Failed setting {GeophoneTwoSerialNumber}", "Ok");
                }

            }
        }

        private async void OnSetGeophoneOneSerialNumber()
        {
            // Same flow as the other geophone setters, with the key "Geo1Sn".
            if (!SettingGeophoneOneSerialNumber && SelectedDevice.ConnectState == DeviceState.Connected)
            {
                SettingGeophoneOneSerialNumber = true;
                SetGeophoneOneSerialNumber.RaiseCanExecuteChanged();
                try
                {
                    bleService.SendCommand(new SetSystemCommand("Geo1Sn", GeophoneOneSerialNumber), SystemToken.Token,
                        3,
                        new Action<object>(_ =>
                        {
                            SettingGeophoneOneSerialNumber = false;
                            SetGeophoneOneSerialNumber.RaiseCanExecuteChanged();
                        }),
                        new Action(() =>
                        {
                            SettingGeophoneOneSerialNumber = false;
                            SetGeophoneOneSerialNumber.RaiseCanExecuteChanged();
                        }));
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    SettingGeophoneOneSerialNumber = false;
                    SetGeophoneOneSerialNumber.RaiseCanExecuteChanged();
                    await dialogService.DisplayAlertAsync("Problem", $"Failed setting {GeophoneOneSerialNumber}", "Ok");
                }
            }
        }

        private async void OnSetLoadCellSerialNumber()
        {
            // Same flow, with the key "LcellSn" for the load-cell serial number.
            if (!SettingLoadCellSerialNumber && SelectedDevice.ConnectState == DeviceState.Connected)
            {
                SettingLoadCellSerialNumber = true;
                SetLoadCellSerialNumber.RaiseCanExecuteChanged();
                try
                {
                      bleService.SendCommand(new SetSystemCommand("LcellSn", LoadCellSerialNumber), SystemToken.Token, 3,
                        new Action<object>(_ =>
                        {
                            SettingLoadCellSerialNumber = false;
                            SetLoadCellSerialNumber.RaiseCanExecuteChanged();
                        }),
                        new Action(() =>
                        {
                            SettingLoadCellSerialNumber = false;
                            SetLoadCellSerialNumber.RaiseCanExecuteChanged();
                        }));
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    SettingLoadCellSerialNumber = false;
                    SetLoadCellSerialNumber.RaiseCanExecuteChanged();
                    await dialogService.DisplayAlertAsync("Problem", $"Failed setting {LoadCellSerialNumber}", "Ok");
                }
            }
        }

        private async void OnSetDeviceSerialNumberCommand()
        {
            // Same flow, with the key "SerialNumber".
            if (!SettingDeviceSerialNumber && SelectedDevice.ConnectState == DeviceState.Connected)
            {
                SettingDeviceSerialNumber = true;
                SetDeviceSerialNumberCommand.RaiseCanExecuteChanged();
                try
                {

                    // The text is sent as is. If the earlier read failed and the field still shows
                    // "Failed To Fetch", that text is what gets sent.
                    bleService.SendCommand(new SetSystemCommand("SerialNumber", DeviceSerialNumber),SystemToken.Token, 3,
                        new Action<object>(_ =>
                        {
                            SettingDeviceSerialNumber = false;
                            SetDeviceSerialNumberCommand.RaiseCanExecuteChanged();
                        }), 
                        new Action(() =>
                        {
                            SettingDeviceSerialNumber = false;
                            SetDeviceSerialNumberCommand.RaiseCanExecuteChanged();
                        }));

                }
                catch(Exception ex)
                {
                    Crashes.TrackError(ex);
                    SettingDeviceSerialNumber = false;
                    SetDeviceSerialNumberCommand.RaiseCanExecuteChanged();
                    await dialogService.DisplayAlertAsync("Problem", $"Failed setting {DeviceSerialNumber}", "Ok");
                }
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // With no selected device, or one that is not connected, no request is made and every
            // property keeps its earlier value.
            if (bleService.SelectedDevice != null)
            {


                SelectedDevice = bleService.SelectedDevice;
                if(SelectedDevice.ConnectState == DeviceState.Connected)
                {
                    try
                    {
                        // Assigning a new source cancels the one from any earlier visit before the
                        // five system reads start.
                        SystemToken = new CancellationTokenSource();
                        // Cleared before the request, so a reply containing "Not Set" leaves the
                        // field empty rather than showing stale text.
                        DeviceSerialNumber = "";
                        SettingDeviceSerialNumber = true;
                        // The flag is raised without RaiseCanExecuteChanged, so the Set button's
                        // enabled state is not refreshed when the read starts or when its callback
                        // clears the flag.
                        bleService.SendCommand(new GetSystemCommand("SerialNumber"), SystemToken.Token, 3,
                            new Action<object>(serial =>
                            {
                                // A reply is shown only when it is a string without "Not Set". For
                                // example, "Not Set" or a non-string reply leaves "", and the flag
                                // is cleared either way.
                                if ((serial is string sn) && !sn.Contains("Not Set"))
                                {
                                    DeviceSerialNumber = sn;
                                }
                                SettingDeviceSerialNumber = false;
                            }),
                            new Action(() =>
                            {
                                // On failure the placeholder text goes into the same editable
                                // field the user types into.
                                DeviceSerialNumber = "Failed To Fetch";
                                SettingDeviceSerialNumber = false;
                            }));


                        // The load-cell read follows the same pattern, with the key "LcellSn".
                        LoadCellSerialNumber = "";
                        SettingLoadCellSerialNumber = true;
                        bleService.SendCommand(new GetSystemCommand("LcellSn"), SystemToken.Token, 3,
                            new Action<object>(serial =>
                            {
                                if ((serial is string sn) && !sn.Contains("Not Set"))
                                {
                                    LoadCellSerialNumber = sn;
                                }
                                SettingLoadCellSerialNumber = false;
                            }),
                            new Action(() =>
                            {
                                LoadCellSerialNumber = "Failed To Fetch";
                                SettingLoadCellSerialNumber = false;
                            }));

                        // The geophone reads follow the same pattern, with keys "Geo1Sn", "Geo2Sn"
                        // and "Geo3Sn".
                        GeophoneOneSerialNumber = "";
                        SettingGeophoneOneSerialNumber = true;
                        bleService.SendCommand(new GetSystemCommand("Geo1Sn"), SystemToken.Token, 3,
                            new Action<object>(serial =>
                            {
                                if ((serial is string sn) && !sn.Contains("Not Set"))
                                {
                                    GeophoneOneSerialNumber = sn;
                                }
                                SettingGeophoneOneSerialNumber = false;
                            }),
                            new Action(() =>
                            {
                                GeophoneOneSerialNumber = "Failed To Fetch";
                                SettingGeophoneOneSerialNumber = false;
                            }));

                        // The second geophone read, with the key "Geo2Sn".
                        GeophoneTwoSerialNumber = "";
                        SettingGeophoneTwoSerialNumber = true;
                        bleService.SendCommand(new GetSystemCommand("Geo2Sn"), SystemToken.Token, 3,
                            new Action<object>(serial =>
                            {
                                if ((serial is string sn) && !sn.Contains("Not Set"))
                                {
                                    GeophoneTwoSerialNumber = sn;
                                }
                                SettingGeophoneTwoSerialNumber = false;
                            }),
                            new Action(() =>
                            {
                                GeophoneTwoSerialNumber = "Failed To Fetch";
                                SettingGeophoneTwoSerialNumber = false;
                            }));

                        // The third geophone read, with the key "Geo3Sn".
                        GeophoneThreeSerialNumber = "";
                        SettingGeophoneThreeSerialNumber = true;
                        bleService.SendCommand(new GetSystemCommand("Geo3Sn"), SystemToken.Token, 3,
                            new Action<object>(serial =>
                            {
                                if ((serial is string sn) && !sn.Contains("Not Set"))
                                {
                                    GeophoneThreeSerialNumber = sn;
                                }
                                SettingGeophoneThreeSerialNumber = false;
                            }),
                            new Action(() =>
                            {
                                GeophoneThreeSerialNumber = "Failed To Fetch";
                                SettingGeophoneThreeSerialNumber = false;
                            }));

                    }
                    catch(Exception ex)
                    {
                        // One try covers all five system reads. If one SendCommand throws, the
                        // reads after it are not sent, and the flag raised just before it stays
                        // true.
                        Crashes.TrackError(ex);
                    }

                    // A separate try, so a throw among the system reads does not stop the program
                    // reads.
                    try
                    {
                        // Replacing the source cancels the program token of any earlier visit.
                        ProgramToken = new CancellationTokenSource();
                        SettingProgramDate = true;
                        bleService.SendCommand(new GetProgramCommand("UpdateDate"), ProgramToken.Token, 3,
                            new Action<object>(date =>
                            {
                                // ProgramDate is not reset before this read, so an unparseable
                                // reply keeps the previous date, which is default(DateTime) on the
                                // first visit.
                                if ((date is string dat) && DateTime.TryParse(dat, out DateTime val))
                                {
                                    ProgramDate = val;
                                }
                                SettingProgramDate = false;
                            }),
                            new Action(() =>
                            {
                                // On failure the field falls back to the current local time rather
                                // than to placeholder text.
                                ProgramDate = DateTime.Now;
                                SettingProgramDate = false;
                            }));

                        Version = "";
                        SettingVersion = true;
                        bleService.SendCommand(new GetProgramCommand("Version"), ProgramToken.Token, 3,
                            new Action<object>(version =>
                            {
                                // Same acceptance rule as the serial numbers: a string without
                                // "Not Set" replaces the empty field.
                                if ((version is string vers) && !vers.Contains("Not Set"))
                                {
                                    Version = vers;
                                }
                                SettingVersion = false;
                            }),
                            new Action(() =>
                            {
                                // On failure "Failed To Fetch" goes into the editable Version
                                // field.
                                Version = "Failed To Fetch";
                                SettingVersion = false;
                            }));
                    }
                    catch(Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
            }
        }

      

        /// <summary>
        /// The setter cancels the current source before storing the new one. Nothing is cancelled
        /// on the first assignment, while the field is still null.
        /// </summary>
        public CancellationTokenSource SystemToken
        {
            get { return systemToken; }
            set
            {
                if(systemToken != null)
                {
                    // Cancelling here is how a new visit stops callbacks that are waiting on the
                    // old token, if SendCommand observes it.
                    systemToken.Cancel();
                }
                SetProperty(ref systemToken, value);
            }
        }

        public CancellationTokenSource ProgramToken
        {
            get { return programToken; }
            set
            {
                // Same replace-and-cancel rule as SystemToken, applied to the date and version
                // requests.
                if(programToken != null)
                {
                    programToken.Cancel();
                }
                SetProperty(ref programToken, value);
            }
        }

        /// <summary>
        /// Set only from bleService.SelectedDevice in OnNavigatedTo, and it stays null if the
        /// service has none.
        /// </summary>
        public IDevice SelectedDevice
        {
            get { return selectedDevice; }
            set { SetProperty(ref selectedDevice, value); }
        }

        /// <summary>
        /// Holds either the device's reply, an empty string, or "Failed To Fetch", and it is also
        /// the text sent by its Set command.
        /// </summary>
        public string DeviceSerialNumber
        {
            get { return deviceSerialNumber;  }
            set { SetProperty(ref deviceSerialNumber, value); }
        }

        /// <summary>
        /// Also true while the first read is pending, so it covers both get and set, not only set.
        /// </summary>
        public bool SettingDeviceSerialNumber
        {
            get { return settingDeviceSerialNumber;}
            set { SetProperty(ref settingDeviceSerialNumber, value); }
        }

        public DelegateCommand SetDeviceSerialNumberCommand { get; }

        public string LoadCellSerialNumber
        {
            get { return loadCellSerialNumber; }
            set { SetProperty(ref loadCellSerialNumber, value); }
        }

        public bool SettingLoadCellSerialNumber
        {
            get { return settingLoadCellSerialNumber; }
            set { SetProperty(ref settingLoadCellSerialNumber, value); }
        }

        /// <summary>
        /// Runs only while SettingLoadCellSerialNumber is false, once the command has been
        /// re-queried.
        /// </summary>
        public DelegateCommand SetLoadCellSerialNumber { get; }

        public string GeophoneOneSerialNumber
        {
            get { return geophoneOneSerialNumber; }
            set { SetProperty(ref geophoneOneSerialNumber, value); }
        }

        public bool SettingGeophoneOneSerialNumber
        {
            get { return settingGeophoneOneSerialNumber; }
            set { SetProperty(ref settingGeophoneOneSerialNumber, value); }
        }

        public DelegateCommand SetGeophoneOneSerialNumber { get; }

        public string GeophoneTwoSerialNumber
        {
            get { return geophoneTwoSerialNumber; }
            set { SetProperty(ref geophoneTwoSerialNumber, value); }
        }

        public bool SettingGeophoneTwoSerialNumber
        {
            get { return settingGeophoneTwoSerialNumber; }
            set { SetProperty(ref settingGeophoneTwoSerialNumber, value); }
        }

        public DelegateCommand SetGeophoneTwoSerialNumber { get; }

        public string GeophoneThreeSerialNumber
        {
            get { return geophoneThreeSerialNumber; }
            set { SetProperty(ref geophoneThreeSerialNumber, value); }
        }

        public bool SettingGeophoneThreeSerialNumber
        {
            get { return settingGeophoneThreeSerialNumber; }
            set { SetProperty(ref settingGeophoneThreeSerialNumber, value); }
        }

        public DelegateCommand SetGeophoneThreeSerialNumber { get; }

        /// <summary>
        /// Bound to the date shown and sent. Only the short-date text reaches the device, so any
        /// time of day is dropped.
        /// </summary>
        public DateTime ProgramDate
        {
            get { return programDate; }
            set { SetProperty(ref programDate, value); }
        }

        public bool SettingProgramDate
        {
            get { return settingProgramDate; }
            set { SetProperty(ref settingProgramDate, value); }
        }

        public DelegateCommand SetProgramDate { get; }

        /// <summary>
        /// Filled by the "Version" read and sent back unchanged by SetVersion.
        /// </summary>
        public string Version
        {
            get { return version; }
            set { SetProperty(ref version, value); }
        }

        public bool SettingVersion
        {
            get { return settingVersion; }
            set { SetProperty(ref settingVersion, value); }
        }

        /// <summary>
        /// Runs only while SettingVersion is false. OnSetVersion also checks the flag itself before
        /// sending.
        /// </summary>
        public DelegateCommand SetVersion { get; }
    }
}

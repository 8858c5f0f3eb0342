/*
 * Lets the user view and change the calibration of a paired device's load cell and three geophone
 * channels, keeping the stored equipment record and the device in step. OnNavigatedTo takes the
 * PairedEquipment from the navigation parameters, decodes its CalibrationData into display
 * strings, and stops the auto-connect service until OnNavigatedFrom starts it again. Each set
 * command parses the edited text, asks for confirmation, rewrites the affected fields in the
 * decoded calibration, saves the re-encoded payload through the model provider and then sends the
 * same values to the device over the auto-connect service. A busy flag per command disables that
 * command while its update runs.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.DeviceBluetoothLe.Calibration;
using Ralvitra.Services.DeviceBluetoothLe.Device;
using Ralvitra.Services.DeviceBluetoothLe.Device.AutoConnectService;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Ralvitra.Model.Hardware;
using Microsoft.AppCenter.Crashes;

namespace Ralvitra.ViewModels.Hardware
{
    public class CalibrationPageViewModel : BasePageViewModel, ICalibrationPageViewModel
    {
        private readonly IModelProvider modelProvider;
        private readonly IPageDialogService dialogService;
        /// <summary>
        /// Auto-connect service used to push calibration values to the device and, through Stop and
        /// Start, paused for as long as this page is shown.
        /// </summary>
        private readonly IAutoConectService bleService;
        /// <summary>
        /// Equipment whose CalibrationData payload is decoded on entry and rewritten by both set
        /// commands; exposed through Equipment.
        /// </summary>
        private PairedEquipment equipment;
        /// <summary>
        /// True while the load cell update runs; the command's CanExecute returns its negation, so
        /// the command is disabled for that time.
        /// </summary>
        private bool updateLCellCalibration;
        /// <summary>
        /// Busy flag for the geophone update, used the same way by SetCalibrationCommand.
        /// </summary>
        private bool updateLGeoCalibration;

        /// <summary>
        /// Text of the code the user types; the geophone's resonance frequency and damping come
        /// from this code, not from separate fields, and it must be 8 characters from the set in
        /// the command's regex.
        /// </summary>
        private string calibrationCode = "";
        /// <summary>
        /// Zero-based geophone channel, 0 to 2; alerts and the device call use it plus one, so 1 to
        /// 3.
        /// </summary>
        private int geophoneIndex;
        /// <summary>
        /// Editable gain and offset text for the channel chosen by GeophoneIndex; these, not the
        /// per-channel fields below, are parsed when a geophone calibration is set.
        /// </summary>
        private string selectedGeoGain = "";
        private string selectedGeoOffset = "";

        /// <summary>
        /// Display strings for each geophone, filled from the decoded calibration in OnNavigatedTo
        /// with four decimals; the gain and offset ones reach the commands only by being copied in
        /// the GeophoneIndex setter.
        /// </summary>
        private string geophoneOneSerialNumber = "";
        private string geophoneOneResonanceFrequency = "";
        private string geophoneOneDamping = "";
        private string geophoneOneChannelOffset = "";
        private string geophoneOneGain = "";

        private string geophoneTwoSerialNumber = "";
        private string geophoneTwoResonanceFrequency = "";
        private string geophoneTwoDamping = "";
        private string geophoneTwoChannelOffset = "";
        private string geophoneTwoGain = "";

        private string geophoneThreeSerialNumber = "";
        private string geophoneThreeResonanceFrequency = "";
        private string geophoneThreeDamping = "";
        private string geophoneThreeChannelOffset = "";
        private string geophoneThreeGain = "";

        /// <summary>
        /// Load cell values as editable text, shown with four decimals for the offset and ten for
        /// the gain, and parsed back in OnSetLoadcellCalibrationCommand.
        /// </summary>
        private string loadcellOffset = "";
        private string loadcellGain = "";

        public CalibrationPageViewModel(IAutoConectService autoService, IModelProvider modelProvider, IPageDialogService dialogService)
        {
            bleService = autoService;
            this.modelProvider = modelProvider;
            this.dialogService = dialogService;

            // Each command is enabled only while its own busy flag is false; the handlers call
            // RaiseCanExecuteChanged after flipping the flag so the view asks again.
            SetLoadcellCalibrationCommand = new DelegateCommand(OnSetLoadcellCalibrationCommand, () => !UpdateLCellCalibration);

            SetCalibrationCommand = new DelegateCommand(OnSetCalibrationCommand, () => !UpdateLGeoCalibration);
        }

        /// <summary>
        /// Sets one geophone channel. Checks run in the order offset, gain, code, and the first
        /// failure shows its own alert and stops; nothing is changed until the user confirms.
        /// </summary>
        private async void OnSetCalibrationCommand()
        {
            // Checked again inside the handler because it can be invoked while an earlier run is
            // still awaiting a dialog or the device.
            if (!UpdateLGeoCalibration)
            {
                // Parsed with en-US rules and NumberStyles.Float: "0.0125" and "-1.5e-3" parse,
                // while "0,0125" fails because thousands separators are not allowed; an empty
                // field also fails, and both get the "not set" alert.
                if (double.TryParse(SelectedGeoOffset, NumberStyles.Float, CultureInfo.CreateSpecificCulture("en-US"), out double geoOffset))
                {
                    if (double.TryParse(SelectedGeoGain, NumberStyles.Float, CultureInfo.CreateSpecificCulture("en-US"), out double geoGain))
                    {
                        // The pattern matches any character outside the listed set, so a code is
                        // accepted only when it has exactly 8 characters and all of them come from
                        // that set.
                        var rgx = new Regex("[^@BDFHJLNPRTVXZ<>]");

                        if (rgx.IsMatch(CalibrationCode) || CalibrationCode.Length != 8)
                        {
                            await dialogService.DisplayAlertAsync("Error", "Calibration Code is invalid!", "Ok");
                            return;
                        }
                        // Frequency and damping below come from this decoded result, not from the
                        // display fields; a code that passes the character check can still be
                        // rejected here, with the same invalid-code alert.
                        var data = Services.DeviceBluetoothLe.Calibration.CalibrationCalculation.Decrypt(CalibrationCode);
                        if (data.isValid)
                        {
                            var result = await dialogService.DisplayAlertAsync("Warning", $"Are you sure you want to change the Calibration values of Geophone {GeophoneIndex + 1}? Setting wrong calibration values mey result in unusable RALVITRA measurments.", "Ok", "Cancel");
                            if (result)
                            {
                                // The busy flag goes up only after confirmation, so cancelling
                                // leaves the command enabled.
                                UpdateLGeoCalibration = true;
                                SetCalibrationCommand.RaiseCanExecuteChanged();
                                try
                                {
                                    // Read-modify-write: the stored payload is decoded, only the
                                    // slot at GeophoneIndex in each array is replaced, and the
                                    // other two channels and the load cell values are kept as
                                    // stored. With GeophoneIndex 1, slot 1 of each of the four
                                    // arrays changes.
                                    var curCalibration = Calibration.GetCalibration(Equipment.CalibrationData);
                                    curCalibration.GeoResonanceFrequency[GeophoneIndex] = data.f0;
                                    curCalibration.GeoDamping[GeophoneIndex] = data.h;
                                    curCalibration.GeoSlope[GeophoneIndex] = geoGain;
                                    curCalibration.GeoOffset[GeophoneIndex] = geoOffset;
                                    Equipment.CalibrationData = curCalibration.GetCalibrationPayload();
                                    // The local record is saved before the device is contacted, so
                                    // a false result or exception below still leaves the new
                                    // values stored locally; the alerts then report only that the
                                    // device was not updated.
                                    await modelProvider.SavePairedEquipment(equipment);
                                    try
                                    {
                                        // The device takes a one-based channel number, so array
                                        // slot 0 goes out as channel 1; a false result is reported
                                        // as a likely timeout of the 30-second limit.
                                        var calibDeviceRes = await bleService.SetDeviceGeophoneCalibration(TimeSpan.FromSeconds(30), GeophoneIndex + 1, data.f0, data.h, geoOffset, geoGain);
                                        if (!calibDeviceRes)
                                        {
                                            await dialogService.DisplayAlertAsync("Error", "Geophone calibration was not set on the device,most likely due to connection timeout Please Try again.", "Ok");

                                        }
                                        else
                                        {
                                            await dialogService.DisplayAlertAsync("Confirmation", "Geophone Calibration was saved on the device.", "Ok");
                                        }

                                    }
                                    catch (Exception e)
                                    {
                                        await dialogService.DisplayAlertAsync("Error", "Geophone calibration was not set on the device, Please Try again.", "Ok");
                                        Crashes.TrackError(e);

                                    }
                                }
                                catch (Exception e)
                                {
                                    // Reached when decoding, encoding or saving fails; in that
                                    // case nothing was sent to the device.
                                    await dialogService.DisplayAlertAsync("Error", "Geophone calibration was not set, Please Try again.", "Ok");
                                    Crashes.TrackError(e);

                                }

                                // Reset after both try blocks so the command is enabled again
                                // whether the update succeeded, returned false or threw.
                                UpdateLGeoCalibration = false;
                                SetCalibrationCommand.RaiseCanExecuteChanged();
                            }
                        }
                        else
                        {
                            await dialogService.DisplayAlertAsync("Error", "Calibration Code is invalid!", "Ok");
                        }
                    }
                    else
                    {
                        await dialogService.DisplayAlertAsync("Warning", $"Geophone {GeophoneIndex + 1} Gain value is not set", "Ok");
                    }
                }
                else
                {
                    await dialogService.DisplayAlertAsync("Warning", $"Geophone {GeophoneIndex + 1} Offset value is not set", "Ok");
                }
            }
        }

        /// <summary>
        /// Same flow as the geophone command for the two load cell values, but without a code:
        /// offset and gain are parsed, confirmed, written into ForceOffset and ForceSlope, saved
        /// locally and then sent to the device.
        /// </summary>
        private async void OnSetLoadcellCalibrationCommand()
        {
            if (!UpdateLCellCalibration)
            {

                if (double.TryParse(LoadcellOffset, NumberStyles.Float, CultureInfo.CreateSpecificCulture("en-US"), out double lcO))
                {
                    if (double.TryParse(LoadcellGain, NumberStyles.Float, CultureInfo.CreateSpecificCulture("en-US"), out double lcg))
                    {
                        var result = await dialogService.DisplayAlertAsync("Warning", "Are you sure you want to change the Load Cell Calibration values? Setting wrong calibration values mey result in rendering the RALVITRA unusable.", "Ok", "Cancel");
                        if (result)
                        {
                            UpdateLCellCalibration = true;
                            SetLoadcellCalibrationCommand.RaiseCanExecuteChanged();

                            try
                            {
                                // Only the force fields change; every geophone value is carried
                                // over from the stored payload.
                                var curCalibration = Calibration.GetCalibration(Equipment.CalibrationData);
                                curCalibration.ForceOffset = lcO;
                                curCalibration.ForceSlope = lcg;
                                Equipment.CalibrationData = curCalibration.GetCalibrationPayload();
                                await modelProvider.SavePairedEquipment(equipment);
                                try
                                {
                                    // Sends offset then gain, with the same 30-second limit as the
                                    // geophone update.
                                    var calibDeviceRes = await bleService.SetDeviceLoadCellCalibration(TimeSpan.FromSeconds(30), lcO, lcg);
                                    if (!calibDeviceRes)
                                    {
                                        await dialogService.DisplayAlertAsync("Error", "Load Cell Calibration was not set on the device,most likely due to connection timeout Please Try again.", "Ok");

                                    }
                                    else
                                    {
                                        await dialogService.DisplayAlertAsync("Confirmation", "Load Cell Calibration was saved on the device.", "Ok");
                                    }

                                }
                                catch (Exception e)
                                {
                                    await dialogService.DisplayAlertAsync("Error", "Load Cell Calibration was not set on the device, Please Try again.", "Ok");
                                    Crashes.TrackError(e);
                                }
                            }
                            catch (Exception e)
                            {
                                await dialogService.DisplayAlertAsync("Error", "Load Cell Calibration was not set, Please Try again.", "Ok");
                                Crashes.TrackError(e);
                            }

                            UpdateLCellCalibration = false;
                            SetLoadcellCalibrationCommand.RaiseCanExecuteChanged();
                        }
                    }
                    else
                    {
                        await dialogService.DisplayAlertAsync("Warning", "Load Cell Gain value is not set", "Ok");
                    }
                }
                else
                {
                    await dialogService.DisplayAlertAsync("Warning", "Load Cell Offset value is not set", "Ok");
                }
            }
        }
        /// <summary>
        /// Fills every display field from the equipment's decoded calibration, then stops the
        /// auto-connect service.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // An Equipment already set is kept, so a later navigation to this page does not
            // replace it from the parameters; with no equipment at all the fields stay empty.
            if (parameters.ContainsKey("Equipment") && Equipment == null)
            {
                // A parameter of another type becomes null through as, which leaves the page
                // unfilled.
                Equipment = parameters["Equipment"] as PairedEquipment;
            }

            if (Equipment != null)
            {
                // Decoded once and used for every field below; the arrays are indexed 0 to 2 for
                // geophones one to three.
                var calibValues  = Calibration.GetCalibration(Equipment.CalibrationData);
                // Formatted with the invariant culture so the decimal separator is always '.',
                // which the en-US parse in the handlers reads back: an offset of 12.5 shows as
                // "12.5000", a gain of 0.000123 as "0.0001230000".
                LoadcellOffset = calibValues.ForceOffset.ToString("F4", CultureInfo.InvariantCulture); 
                LoadcellGain = calibValues.ForceSlope.ToString("F10", CultureInfo.InvariantCulture); 

                GeophoneOneSerialNumber = Equipment.GeophoneOneSn;
                GeophoneOneResonanceFrequency = calibValues.GeoResonanceFrequency[0].ToString("F4", CultureInfo.InvariantCulture ); 
                GeophoneOneDamping = calibValues.GeoDamping[0].ToString("F4", CultureInfo.InvariantCulture); 
                GeophoneOneChannelOffset = calibValues.GeoOffset[0].ToString("F4", CultureInfo.InvariantCulture); 
                GeophoneOneGain = calibValues.GeoSlope[0].ToString("F4", CultureInfo.InvariantCulture); 

                GeophoneTwoSerialNumber = Equipment.GeophoneTwoSn;
                GeophoneTwoResonanceFrequency = calibValues.GeoResonanceFrequency[1].ToString("F4", CultureInfo.InvariantCulture); 
                GeophoneTwoDamping = calibValues.GeoDamping[1].ToString("F4", CultureInfo.InvariantCulture);
                GeophoneTwoChannelOffset = calibValues.GeoOffset[1].ToString("F4", CultureInfo.InvariantCulture);
                GeophoneTwoGain = calibValues.GeoSlope[1].ToString("F4", CultureInfo.InvariantCulture); 

                GeophoneThreeSerialNumber = Equipment.GeophoneThreeSn;
                GeophoneThreeResonanceFrequency = calibValues.GeoResonanceFrequency[2].ToString("F4", CultureInfo.InvariantCulture); 
                GeophoneThreeDamping = calibValues.GeoDamping[2].ToString("F4", CultureInfo.InvariantCulture); 
                GeophoneThreeChannelOffset = calibValues.GeoOffset[2].ToString("F4", CultureInfo.InvariantCulture); 
                GeophoneThreeGain = calibValues.GeoSlope[2].ToString("F4", CultureInfo.InvariantCulture); 

                // Runs the GeophoneIndex setter again so these fields match the channel that is
                // currently selected.
                GeophoneIndex = geophoneIndex;
            }
            
            // The auto-connect service stays stopped while this page is shown and is started again
            // in OnNavigatedFrom.
            if (bleService != null)
            {
                await bleService.Stop();
            }
        }

        public override async void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            if (bleService != null)
            {
                await bleService.Start();
            }
        }

        public DelegateCommand SetLoadcellCalibrationCommand { get; }

        public DelegateCommand SetCalibrationCommand { get; }


        public string CalibrationCode
        {
            get => calibrationCode;
            set => SetProperty(ref calibrationCode, value);
        }

        public bool UpdateLCellCalibration
        {
            get => updateLCellCalibration;
            set => SetProperty(ref updateLCellCalibration, value);
        }

        public bool UpdateLGeoCalibration
        {
            get => updateLGeoCalibration;
            set => SetProperty(ref updateLGeoCalibration, value);
        }

        /// <summary>
        /// Changing the channel copies that channel's stored gain and offset text into the selected
        /// fields, overwriting any edits not yet set; a value other than 0, 1 or 2 leaves them as
        /// they were.
        /// </summary>
        public int GeophoneIndex
        {
            get => geophoneIndex;
            set
            {
                SetProperty(ref geophoneIndex, value);
                //Select indexed Channel
                if (GeophoneIndex == 0)
                {
                    SelectedGeoGain = GeophoneOneGain;
                    SelectedGeoOffset = GeophoneOneChannelOffset;
                }

                if (GeophoneIndex == 1)
                {
                    SelectedGeoGain = GeophoneTwoGain;
                    SelectedGeoOffset = GeophoneTwoChannelOffset;
                }

                if (GeophoneIndex == 2)
                {
                    SelectedGeoGain = GeophoneThreeGain;
                    SelectedGeoOffset = GeophoneThreeChannelOffset;
                }
            }
        }

        public string SelectedGeoOffset { get => selectedGeoOffset; set => SetProperty(ref selectedGeoOffset, value); }
        public string SelectedGeoGain { get => selectedGeoGain; set => SetProperty(ref selectedGeoGain, value); }
        public string LoadcellOffset
        {
            get => loadcellOffset;
            set => SetProperty(ref loadcellOffset, value);
        }

        public string LoadcellGain
        {
            get => loadcellGain;
            set => SetProperty(ref loadcellGain, value);
        }

        public string GeophoneOneSerialNumber
        {
            get => geophoneOneSerialNumber;
            set => SetProperty(ref geophoneOneSerialNumber, value);
        }

        public string GeophoneOneResonanceFrequency
        {
            get => geophoneOneResonanceFrequency;
            set => SetProperty(ref geophoneOneResonanceFrequency, value);
        }

        public string GeophoneOneDamping
        {
            get => geophoneOneDamping;
            set => SetProperty(ref geophoneOneDamping, value);
        }

        public string GeophoneOneChannelOffset
        {
            get => geophoneOneChannelOffset;
            set => SetProperty(ref geophoneOneChannelOffset, value);
        }

        public string GeophoneOneGain
        {
            get => geophoneOneGain;
            set => SetProperty(ref geophoneOneGain, value);
        }

        public string GeophoneTwoSerialNumber
        {
            get => geophoneTwoSerialNumber;
            set => SetProperty(ref geophoneTwoSerialNumber, value);
        }

        public string GeophoneTwoResonanceFrequency
        {
            get => geophoneTwoResonanceFrequency;
            set => SetProperty(ref geophoneTwoResonanceFrequency, value);
        }

        public string GeophoneTwoDamping
        {
            get => geophoneTwoDamping;
            set => SetProperty(ref geophoneTwoDamping, value);
        }

        public string GeophoneTwoChannelOffset
        {
            get => geophoneTwoChannelOffset;
            set => SetProperty(ref geophoneTwoChannelOffset, value);
        }

        public string GeophoneTwoGain
        {
            get => geophoneTwoGain;
            set => SetProperty(ref geophoneTwoGain, value);
        }

        public string GeophoneThreeSerialNumber
        {
            get => geophoneThreeSerialNumber;
            set => SetProperty(ref geophoneThreeSerialNumber, value);
        }

        public string GeophoneThreeResonanceFrequency
        {
            get => geophoneThreeResonanceFrequency;
            set => SetProperty(ref geophoneThreeResonanceFrequency, value);
        }

        public string GeophoneThreeDamping
        {
            get => geophoneThreeDamping;
            set => SetProperty(ref geophoneThreeDamping, value);
        }

        public string GeophoneThreeChannelOffset
        {
            get => geophoneThreeChannelOffset;
            set => SetProperty(ref geophoneThreeChannelOffset, value);
        }

        public string GeophoneThreeGain
        {
            get => geophoneThreeGain;
            set => SetProperty(ref geophoneThreeGain, value);
        }

        /// <summary>
        /// Set from the navigation parameters; both set commands write its CalibrationData and save
        /// this same instance.
        /// </summary>
        public PairedEquipment Equipment { get => equipment; set => SetProperty(ref equipment, value); }
    }
}

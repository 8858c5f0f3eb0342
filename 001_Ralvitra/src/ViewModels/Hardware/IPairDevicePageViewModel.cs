/*
 * View model for pairing a new device: scanning, connecting and pairing each have a command and a
 * busy flag. Scan results are shown as strings in ScanResults, and FoundDevices is keyed by string
 * to look up the matching IScanResult.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using Xamarin.Forms;

using Ralvitra.Model.Hardware;
using Ralvitra.Services.DeviceBluetoothLe.Device.AutoConnectService;

namespace Ralvitra.ViewModels.Hardware
{
    public interface IPairDevicePageViewModel : IBasePageViewModel
    {
        ObservableCollection<string> ScanResults { get; set; }
        string SelectedScanResult { get; set; }
        Dictionary<string, IScanResult> FoundDevices { get; set; }


        DelegateCommand ScanCommand { get; set; }
        bool Scanning { get; set; }

        DelegateCommand ConnectCommand { get; set; }
        bool Connected { get; set; }
        bool Connecting { get; set; }

        DelegateCommand PairCommand { get; set; }
        bool Pairing { get; set; }
        /// <summary>
        /// DevicePicker has only a setter, letting the page hand its picker to the view model.
        /// </summary>
        Xamarin.Forms.Picker DevicePicker { set; }

        PairedEquipment Device { get; set; }
    }
}

using Ralvitra.Services.DeviceBluetoothLe.Device;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using System.Collections.ObjectModel;

namespace Ralvitra.ViewModels.Hardware
{
    /// <summary>
    /// Page for connecting, arming and disarming a device, and for reading its battery level and
    /// drop count.
    /// </summary>
    public interface IDeviceDataCollectionControlPageViewModel : IBaseTabbedPageViewModel
    {
        /// <summary>
        /// AvailableDevices lists keys; SelectedDeviceKey holds the chosen key and SelectedDevice
        /// the matching device.
        /// </summary>
        ObservableCollection<string> AvailableDevices { get; set; }
        string SelectedDeviceKey { get; set; }
        IDevice SelectedDevice { get; set; }

        // Toggles
        bool DeterminingBatteryLevel { get; set; }
        bool DeterminingDropCount { get; set; }

        double BatteryLevel { get; set; }



        /// <summary>
        /// Indicates if the system is talking to the device
        /// </summary>
        bool Connecting { get; set; }
        bool Disconnecting { get; set; }


        /// <summary>
        /// Talking to the device for registration
        /// </summary>
        bool ScanningForDevices { get; set; }

        /// <summary>
        /// Show the device drop count
        /// </summary>
        int DropCount { get; set; }




        string DeviceState { get; set; }
        /// <summary>
        /// Armed, Arming and Disarming mirror the stages of the device's arm cycle.
        /// </summary>
        bool Armed { get; set; }
        bool Arming { get; set; }
        bool Disarming { get; set; }
        /// <summary>
        /// Either its connected to the device
        /// </summary>
        bool AllowDataCollection { get; }

        /// <summary>
        /// Indicates if the user should not be allowed to collect data
        /// </summary>
        bool DisableDataCollection { get; }

        // UI Commands
        DelegateCommand CheckBatteryLevelCommand { get; }
        DelegateCommand ScanForDevicesCommand { get; }
        DelegateCommand ConnectDeviceCommand { get; }

        DelegateCommand DisconnectDeviceCommand { get; }
        // Change the drop count
        DelegateCommand DropCountRefreshCommand { get; }
        DelegateCommand ArmDeviceCommand { get; }
        DelegateCommand DisarmDeviceCommand { get; }
    }
}

using System;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.BluetoothLE;

namespace Ralvitra.Services.DeviceBluetoothLe.Device.AutoConnectService
{
    /// <summary>
    /// A scan result for a detected LW device
    /// </summary>
    public class ScanResult : IScanResult
    {
        private readonly Plugin.BluetoothLE.IDevice device;
        private string name;
        private string uuid;

        /// <summary>
        /// Name and Uuid are copied from the device when the result is created; only Name is kept
        /// current afterwards, through the name-update subscription.
        /// </summary>
        public ScanResult(Plugin.BluetoothLE.IDevice dev)
        {
            device = dev;
            Name = dev.Name;
            Uuid = dev.Uuid.ToString();
            // A later name change from the device overwrites Name. Errors in the stream are sent
            // to crash reporting instead of being thrown on the subscribing thread.
            device.WhenNameUpdated().Subscribe(g => { Name = g; }, exception => Crashes.TrackError(exception));
        }

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get => name;
            set => name = value;
        }

        /// <summary>
        /// Gets or sets the device's UUID.
        /// </summary>
        /// <value>The uuid.</value>
        public string Uuid
        {
            get => uuid;
            set => uuid = value;
        }

        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <value>The device.</value>
        public Plugin.BluetoothLE.IDevice Device => device;
    }
}

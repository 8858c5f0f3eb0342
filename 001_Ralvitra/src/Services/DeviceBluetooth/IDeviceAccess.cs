/*
 * Contract for a Bluetooth device link that covers scanning, connecting, drop detection and saving
 * calibration. Most operations return void or a bare Task, so their results reach callers through
 * events: located devices, scan completion, connection changes, detected issues and drops.
 */
using System;
using System.Threading.Tasks;
using Ralvitra.Model.Drop;
using Ralvitra.Model.Hardware.Contracts;
using Ralvitra.Model.Hardware.Implementation;

namespace Ralvitra.Services.DeviceBluetooth
{
    /// <summary>
    /// Defines device access
    /// </summary>
    public interface IDeviceAccess
    {
        event EventHandler<DropArgs> DropDetectedEvent;

        event EventHandler<RemoteDeviceArgs> DeviceLocatedEvent;

        event EventHandler DeviceScanCompleted;

        event EventHandler<RemoteDeviceArgs> DeviceConnectedEventArgs;

        event EventHandler<RemoteDeviceArgs> DeviceReconnectingEventArgs;

        event EventHandler<RemoteDeviceArgs> DeviceDisconnectedEventArgs;

        event EventHandler<RemoteDeviceArgs> DeviceIssueDetectedEventArgs;

        string LastConnectedDevice { get; set; }

        DeviceState State
        {
            get;
        }

        IRalvitraDataModel DataModel
        {
            get;
        }

        int DelayBetweenDrops { get; set; }

        Calculation Calculation { get; }

        void StartScan(int timeout);

        void StopScan();

        /// <summary>
        /// Connect and ConnectV2 both take a device id and a timeout and return nothing, so callers
        /// learn the outcome from the connection events.
        /// </summary>
        void Connect(string deviceId, int timeout);

        void Disconnect();

        void StartDropDetection();

        void StopDropDetection();

        void SetConfiguration(RalvitraDropSettings s);

        void ConnectV2(string deviceId, int timeout);

        Task DisconnectAsync();

        Task StartDropDetectionAsync();

        Task StopDropDetectionAsync();

        /// <summary>
        /// Unlike the other operations, saving calibration returns its success directly as a bool.
        /// </summary>
        bool SaveCalibrationParameters(Model.Hardware.Globals.CalibrationParameters cp, Model.Hardware.Globals.FileParameters fp);
    }
}

/*
 * Declares the service that finds, connects to and talks with the device over Bluetooth LE.
 * Callers scan for devices, connect to one scan result, and through the same service read the
 * battery level and drop count or write calibration values. Connection state, device mode, battery
 * changes, shutdown and measured drops are reported through events. UiStateDevice repeats every
 * ServiceState value and adds the DeviceMode values, so one property can show both to the UI.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ralvitra.Model.Hardware;
using Ralvitra.Services.DeviceBluetoothLe.Commands;

namespace Ralvitra.Services.DeviceBluetoothLe.Device.AutoConnectService
{
	public enum AutoConnectState
	{
		Stopped,
		Running
	}

	public enum DeviceConnectionValidation
	{
		NotConnected,
		FailedValidation,
		Validated
	}

	public enum DeviceMode
	{
		Idle,
		Armed
	}

	public enum ServiceState
	{
		Disconnected,
		Disconnecting,
		Scanning,
		Connected,
		Connecting
	}

	public enum UiStateDevice
	{
		Disconnected,
		Disconnecting,
		Scanning,
		Connected,
		Connecting,
		Idle,
		Armed
	}

	public interface IAutoConectService
	{
		// Events
		event EventHandler<ServiceState> StateChanged;
		event EventHandler<DeviceMode> DeviceModeChanged;
		event EventHandler<double> BatteryLevelChanged;
		event EventHandler DeviceShutDown;
		event EventHandler StartGettingDrop;
		event EventHandler<Ralvitra.Services.DeviceBluetoothLe.Calibration.RawMeasurment> DropMeasured;

		PairedEquipment Equipment { get; }
		Calibration Calibration { get; }
		double Batterylevel { get; set; }
		ServiceState State { get; set; }
		DeviceMode DeviceState { get; set; }

		// Methods
		Task<CommandResponse> SendCommand(ICommand command, CancellationToken token, int retryCount = 3);

		Task<bool> ScanForDevicesCommand(TimeSpan scanIntercal, Func<IScanResult, Task> scanResult = null);

		Task<DeviceConnectionValidation> ConnectToPotentialRalvitra(TimeSpan scanIntercal, IScanResult device, Func<PairedEquipment, Task> equipmentUpdate = null);

		Task<double> GetBatteryLevel(TimeSpan attempTimout, IScanResult device = null);

		Task<int> GetDeviceDropCount(TimeSpan attempTimout, IScanResult device = null);

		Task<bool> SetDeviceLoadCellCalibration(TimeSpan attempTimout, double lcellOffset, double lcellGain, IScanResult device = null);

		/// <summary>
		/// geoindex picks the geophone that the five values are written to; the load cell has its
		/// own setter taking only an offset and a gain.
		/// </summary>
		Task<bool> SetDeviceGeophoneCalibration(TimeSpan attempTimout, int geoindex, double rfrequency, double damping, double channelOffset, double slope, IScanResult device = null);

		Task<bool> PairDeviceCommand(PairedEquipment equipment);

		Task Start();

		Task<bool> Stop();
	}
}

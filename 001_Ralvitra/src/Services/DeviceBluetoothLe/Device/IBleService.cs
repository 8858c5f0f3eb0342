using System;
using System.Threading;
using System.Threading.Tasks;
using Ralvitra.Services.DeviceBluetoothLe.Commands;

namespace Ralvitra.Services.DeviceBluetoothLe.Device
{
	/// <summary>
	/// Manual BLE service: scan, select, connect and send single commands to a device, on top of
	/// the arm and drop api of IHardwareApiService.
	/// </summary>
	public interface IBleService : IHardwareApiService
	{
		IDevice SelectedDevice { get; }

		void SetSelectedDevice(IDevice device);

		void Connect();

		void Disconnect();

		/// <summary>
		/// Scans for the given time and passes each device found to deviceFound.
		/// </summary>
		void ScanForDevicesCommand(TimeSpan scanTime, Action<IDevice> deviceFound);

		/// <summary>
		/// Sends the command, retrying up to retries times, then calls doneAction with the value
		/// of the answer, or failedAction.
		/// </summary>
		Task SendCommand(ICommand command, CancellationToken token, int retries, Action<object> doneAction, Action failedAction);

		/// <summary>
		/// Charge fraction from 0 to 1 for a battery reading in millivolts.
		/// </summary>
		double ResolveBatteryLevel(int batteryMilivolts);
	}
}

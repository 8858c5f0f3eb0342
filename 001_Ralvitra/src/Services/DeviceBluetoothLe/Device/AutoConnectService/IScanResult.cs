/*
 * Describes one device found by a scan: its name, id and plugin device handle.
 */
using Plugin.BluetoothLE;

namespace Ralvitra.Services.DeviceBluetoothLe.Device.AutoConnectService
{
	public interface IScanResult
	{
		string Name { get; set; }
		string Uuid { get; set; }
		Plugin.BluetoothLE.IDevice Device { get; }
	}
}

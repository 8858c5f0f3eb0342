/*
 * Bluetooth device states, from Disconnected at 0 through ListeningForDrops at 5.
 */
namespace Ralvitra.Services.DeviceBluetooth
{
    public enum DeviceState
    {
        Disconnected,
        ScanningForDevices,
        Connecting,
        Connected,
        Disconnecting,
        ListeningForDrops
    }
}

/*
 * Lists the two forms a command response can take: text or raw bytes.
 */
namespace Ralvitra.Services.DeviceBluetoothLe.Commands
{
    public enum CommandResponseType
    {
        String,
        ByteArray
    }
}

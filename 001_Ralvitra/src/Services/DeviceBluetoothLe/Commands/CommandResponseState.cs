/*
 * Failed and Failure are aliases that share value 0, and Successful is 1.
 */
namespace Ralvitra.Services.DeviceBluetoothLe.Commands
{
    public enum CommandResponseState
    {
        Failed = 0,
        Failure = 0,
        Successful = 1,
    }
}

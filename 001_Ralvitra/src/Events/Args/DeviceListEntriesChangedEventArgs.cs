namespace Ralvitra.Events.Args
{
    /// <summary>
    /// Event arguments for the DeviceListEntriesChanged event.
    /// </summary>
    public class DeviceListEntriesChangedEventArgs
    { }
}

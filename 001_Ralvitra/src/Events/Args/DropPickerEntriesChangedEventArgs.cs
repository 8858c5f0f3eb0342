namespace Ralvitra.Events.Args
{
    /// <summary>
    /// Event arguments for the DropPickerEntriesChanged event.
    /// </summary>
    public class DropPickerEntriesChangedEventArgs
    { }
}

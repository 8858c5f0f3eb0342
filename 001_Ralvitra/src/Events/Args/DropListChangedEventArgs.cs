namespace Ralvitra.Events.Args
{
    /// <summary>
    /// Event arguments for the DropListChanged event.
    /// </summary>
    public class DropListChangedEventArgs
    { }
}

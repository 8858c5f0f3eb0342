namespace Ralvitra.Events.Args
{
    /// <summary>
    /// Event arguments for the SessionListChanged event.
    /// </summary>
    public class SessionListChangedEventArgs
    { }
}

namespace Ralvitra.Events.Args
{
    /// <summary>
    /// Event arguments for the LocationListChanged event.
    /// </summary>
    public class LocationListChangedEventArgs
    { }
}

namespace Ralvitra.Events.Args
{
    /// <summary>
    /// Event arguments for the NavigationRequest event.
    /// </summary>
    public class NavigationRequestEventArgs
    { }
}

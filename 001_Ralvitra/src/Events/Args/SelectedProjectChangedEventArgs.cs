namespace Ralvitra.Events.Args
{
    /// <summary>
    /// Event arguments for the SelectedProjectChanged event.
    /// </summary>
    public class SelectedProjectChangedEventArgs
    { }
}

namespace Ralvitra.Events.Args
{
    /// <summary>
    /// Event arguments for the DeleteLocationFile event.
    /// </summary>
    public class DeleteLocationFileEventArgs
    { }
}

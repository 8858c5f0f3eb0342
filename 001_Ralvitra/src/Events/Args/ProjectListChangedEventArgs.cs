namespace Ralvitra.Events.Args
{
    /// <summary>
    /// Event arguments for the ProjectListChanged event.
    /// </summary>
    public class ProjectListChangedEventArgs
    { }
}

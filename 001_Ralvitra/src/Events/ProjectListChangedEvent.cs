using Ralvitra.Events.Args;
using Prism.Events;

namespace Ralvitra.Events
{
    /// <summary>
    /// Global event definition, used to notify interested parties
    /// about changes in which projects the user are working within
    /// </summary>
    public class ProjectListChangedEvent : PubSubEvent<ProjectListChangedEventArgs>
    { }
}

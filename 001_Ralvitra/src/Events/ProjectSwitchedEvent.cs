using Prism.Events;

namespace Ralvitra.Events
{
    /// <summary>
    /// Global event definition, used when the user wants to switch to another project.
    /// </summary>
    public class ProjectSwitchedEvent : PubSubEvent
    { }
}

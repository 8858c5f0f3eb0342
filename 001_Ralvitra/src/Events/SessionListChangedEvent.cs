using Ralvitra.Events.Args;
using Prism.Events;

namespace Ralvitra.Events
{
    /// <summary>
    /// Global event definition, used to notify interested parties of a
    /// change in the list of all sessions
    /// </summary>
    public class SessionListChangedEvent : PubSubEvent<SessionListChangedEventArgs>
    { }
}

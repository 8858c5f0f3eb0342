using Ralvitra.Events.Args;
using Prism.Events;

namespace Ralvitra.Events
{
    /// <summary>
    /// Global event definition, used to request page navigation
    /// </summary>
    public class NavigationRequestEvent : PubSubEvent<NavigationRequestEventArgs>
    { }
}

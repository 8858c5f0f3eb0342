using Ralvitra.Events.Args;
using Prism.Events;

namespace Ralvitra.Events
{
    /// <summary>
    /// Global event definition, used to center the map on a given location
    /// </summary>
    public class CenterMapToLocationEvent : PubSubEvent<CenterMapToLocationEventArgs>
    { }
}

using Ralvitra.Events.Args;
using Prism.Events;

namespace Ralvitra.Events
{
    /// <summary>
    /// Global event definition, used to notify interested parties of
    /// a change in the location annotation list
    /// </summary>
    public class LocationListChangedEvent : PubSubEvent<LocationListChangedEventArgs>
    { }
}

using Ralvitra.Events.Args;
using Prism.Events;

namespace Ralvitra.Events
{
    /// <summary>
    /// Global event definition, used to notify interested parties of 
    /// a change in the device lists the user are working with (or should not work with) 
    /// </summary>
    public class DeviceListEntriesChangedEvent : PubSubEvent<DeviceListEntriesChangedEventArgs>
    { }
}

using Ralvitra.Events.Args;
using Prism.Events;

namespace Ralvitra.Events
{
    /// <summary>
    /// Global event definition, used to notify interested parties of 
    /// a change in the drop picker list
    /// </summary>
    public class DropPickerEntriesChangedEvent : PubSubEvent<DropPickerEntriesChangedEventArgs>
    { }
}

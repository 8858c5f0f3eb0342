using Ralvitra.Events.Args;
using Prism.Events;

namespace Ralvitra.Events
{
    /// <summary>
    /// Global event definition, used to notify interested parties of a change 
    /// in which project the user are working at
    /// </summary>
    public class SelectedProjectChangedEvent : PubSubEvent<SelectedProjectChangedEventArgs>
    { }
}

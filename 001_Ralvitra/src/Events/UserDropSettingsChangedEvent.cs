using Ralvitra.Events.Args;
using Prism.Events;

namespace Ralvitra.Events
{
    /// <summary>
    /// Global event definition, used to notify interested parties of a 
    /// change in the drop settings the user are working with
    /// </summary>
    public class UserDropSettingsChangedEvent : PubSubEvent<UserDropSettingsChangedEventArgs>
    { }
}

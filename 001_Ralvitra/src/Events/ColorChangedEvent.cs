using Ralvitra.Events.Args;
using Prism.Events;

namespace Ralvitra.Events
{
    /// <summary>
    /// Global event definition, used to initiate the refresh of chart colors
    /// </summary>
    public class ColorChangedEvent : PubSubEvent<ColorChangedEventArgs>
    { }
}

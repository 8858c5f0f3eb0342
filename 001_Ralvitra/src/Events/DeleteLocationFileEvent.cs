using Ralvitra.Events.Args;
using Prism.Events;

namespace Ralvitra.Events
{
    /// <summary>
    /// Global event definition, used to signal deletion of a location file
    /// </summary>
    public class DeleteLocationFileEvent : PubSubEvent<DeleteLocationFileEventArgs>
    {

    }
}

/*
 * Declares the phases a tracked touch can report and the handler signature that carries them.
 */
namespace Ralvitra.Component.TouchTracking
{
    public enum TouchActionType
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }

    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}

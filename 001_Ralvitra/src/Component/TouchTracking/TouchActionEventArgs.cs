using System;
using Xamarin.Forms;

namespace Ralvitra.Component.TouchTracking
{
    /// <summary>
    /// One touch event: which finger (Id), what happened (Type), where in the view's coordinates
    /// (Location) and whether the finger is still on the screen (IsInContact).
    /// </summary>
    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(long id, TouchActionType type, Point location, bool isInContact)
        {
            Id = id;
            Type = type;
            Location = location;
            IsInContact = isInContact;
        }

        /// <summary>
        /// Stays the same for one finger from Pressed to Released, so moves can be told apart.
        /// </summary>
        public long Id { get; }

        public TouchActionType Type { get; }

        public Point Location { get; }

        public bool IsInContact { get; }
    }
}

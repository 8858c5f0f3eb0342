// Stand-in for Android.Views (View, Window and its flags), Android.Widget (the content frame) and
// Android.Support.Design.Widget.Snackbar.
using System;

namespace Android.Views
{
    public class View
    {
        public View(Android.Content.Context context) { Context = context; }
        public Android.Content.Context Context { get; }
    }

    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 0x80 }

    /// <summary>An activity's window; it keeps its flags (KeepScreenOn is how a wake lock shows).</summary>
    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }
}

namespace Android.Widget
{
    /// <summary>What Activity.FindViewById(Android.Resource.Id.Content) finds: the content frame.</summary>
    public class FrameLayout : Android.Views.View
    {
        public FrameLayout(Android.Content.Context context) : base(context) { }
    }
}

namespace Android.Support.Design.Widget
{
    /// <summary>Stand-in for the design library's Snackbar: Show prints "[snackbar] text" to stdout.</summary>
    public class Snackbar
    {
        public const int LengthIndefinite = -2, LengthShort = -1, LengthLong = 0;
        readonly string text;
        Snackbar(string text) { this.text = text; }
        public static Snackbar Make(Android.Views.View view, string text, int duration) => new Snackbar(text);
        public void Show() => Console.WriteLine("[snackbar] " + text);
    }
}

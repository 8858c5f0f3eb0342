/*
 * Keeps the screen on by setting the KeepScreenOn flag on the window of whichever activity is
 * current, and clears that flag to cancel.
 */
using Android.Views;
using Ralvitra.Services.WakeLockProvider;
using Xamarin.Forms;

namespace Ralvitra.Droid.Services.WakeLockProvider
{
    public class AndroidWakeLockProvider : IWakeLockProvider
    {
        public void ApplyWakeLock()
        {
            // The flag is also passed as the mask, so only this bit changes and the window's other
            // flags stay as they are.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.Window.SetFlags(WindowManagerFlags.KeepScreenOn,
                                                WindowManagerFlags.KeepScreenOn);
        }

        public void CancelWakeLock()
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
        }
    }
}

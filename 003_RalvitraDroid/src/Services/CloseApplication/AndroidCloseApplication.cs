/*
 * Closes the app on Android by finishing the activity that the CurrentActivity plugin currently
 * tracks.
 */
using Ralvitra.Services.CloseApplication;
using Plugin.CurrentActivity;

namespace Ralvitra.Droid.Services.CloseApplication
{
    public class AndroidCloseApplication : ICloseApplication
    {
        public void CloseApplication()
        {
            CrossCurrentActivity.Current.Activity.Finish();
        }
    }
}

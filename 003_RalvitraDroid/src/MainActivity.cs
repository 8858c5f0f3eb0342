using Android.App;
using Android.OS;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Ralvitra.Droid
{
    /// <summary>
    /// The activity that hosts the Forms app; SplashActivity starts it.
    /// </summary>
    [Activity(Theme = "@style/MainTheme")]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The Android services read the current activity, so it is set before the app loads.
            CrossCurrentActivity.Current.Init(this, bundle);
            Forms.Init(this, bundle);

            LoadApplication(new App(new AndroidInitializer()));
        }
    }
}

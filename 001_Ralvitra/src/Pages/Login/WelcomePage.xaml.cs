/*
 * Builds the compiled XAML welcome page and keeps its content inside the iOS safe area.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;


namespace Ralvitra.Pages.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : ContentPage
	{
		public WelcomePage ()
		{
			InitializeComponent ();
			// This iOS-specific setting has no effect on other platforms.
			On<iOS>().SetUseSafeArea(true);
		}
	}
}

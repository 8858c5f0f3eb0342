/*
 * Code-behind for a calibration page whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Hardware
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CalibrationPage : ContentPage
	{
		public CalibrationPage()
		{
			InitializeComponent();
            // Insets content on iOS away from the notch and home indicator.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}

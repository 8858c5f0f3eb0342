/*
 * Builds a Xamarin.Forms page from its compiled XAML and, on iOS, keeps its content inside the
 * screen's safe area.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Ralvitra.Pages.Session
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditSessionAggregationPage : ContentPage
    {
		public EditSessionAggregationPage()
		{
			InitializeComponent ();

            // Only iOS reads this setting; it keeps content clear of the notch and home indicator.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
	}
}

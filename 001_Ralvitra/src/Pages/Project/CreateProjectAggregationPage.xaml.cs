/*
 * Code-behind for a XAML page that builds its compiled layout and keeps content inside the iOS
 * safe area.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Project
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CreateProjectAggregationPage : ContentPage
	{
		public CreateProjectAggregationPage ()
		{
			InitializeComponent ();
			// Only iOS reads this setting; other platforms ignore it.
			On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
		}
	}
}

/*
 * Code-behind for a compiled XAML page that builds its markup and keeps content inside the iOS
 * safe area.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Location
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditLocationAggregationPage : ContentPage
    {
        public EditLocationAggregationPage()
        {
            InitializeComponent();
            // This iOS-specific setting pads content clear of the notch and status bar; other
            // platforms ignore it.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}

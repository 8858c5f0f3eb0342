/*
 * A page whose layout comes from XAML compiled at build time, with content kept inside the iOS
 * safe area.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Location
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateLocationAggregationPage : ContentPage
    {
        public CreateLocationAggregationPage()
        {
            InitializeComponent();

            // This setting applies only on iOS; other platforms ignore it.
            On<iOS>().SetUseSafeArea(true);
        }
    }
}

/*
 * Creates a page from compiled XAML markup and keeps its content inside the iOS safe area.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditUserAggregationSettingsPage : ContentPage
    {
        public EditUserAggregationSettingsPage()
        {
            InitializeComponent();
            // Other platforms ignore this setting; without it, iOS content can sit under the notch
            // or status bar.
            On <iOS>().SetUseSafeArea(true);
        }
    }
}

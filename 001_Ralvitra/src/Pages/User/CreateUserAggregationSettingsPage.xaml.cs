/*
 * Builds a compiled XAML page whose content stays inside the iOS safe area.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateUserAggregationSettingsPage : ContentPage
    {
        public CreateUserAggregationSettingsPage()
        {
            InitializeComponent();
            
            // Only iOS applies this, keeping content clear of the notch and home indicator.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}

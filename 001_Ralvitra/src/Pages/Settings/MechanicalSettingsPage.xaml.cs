/*
 * Code-behind for a Xamarin.Forms page that loads its compiled XAML layout and, on iOS, keeps the
 * content inside the safe area.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MechanicalSettingsPage : ContentPage
    {
        public MechanicalSettingsPage()
        {
            InitializeComponent();
            // This only has an effect on iOS, where it insets the page content away from the
            // screen edges that the system reserves.
            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}

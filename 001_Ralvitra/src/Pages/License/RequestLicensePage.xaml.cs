/*
 * Code-behind for a XAML page that builds its compiled layout and keeps its content inside the iOS
 * safe area.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.License
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestLicensePage : ContentPage
    {
        public RequestLicensePage()
        {
            InitializeComponent();
            // Only iOS reads this setting; it pads the page so content stays clear of the status
            // bar and screen notch.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}

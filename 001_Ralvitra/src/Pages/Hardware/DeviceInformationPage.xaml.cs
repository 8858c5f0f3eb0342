/*
 * Builds a Xamarin.Forms page from its compiled XAML and keeps its content inside the iOS safe
 * area.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Ralvitra.Pages.Hardware
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceInformationPage : ContentPage
    {
        public DeviceInformationPage()
        {
            InitializeComponent();
            // On iOS this insets the page content away from the notch and home indicator; other
            // platforms ignore this setting.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}

/*
 * Builds a settings page from compiled XAML and, on iOS, keeps its content inside the device safe
 * area.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Settings {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataAcquisitionSettingsPage : ContentPage {
        public DataAcquisitionSettingsPage()
        {
            InitializeComponent();

            // This platform-specific setting only takes effect on iOS, where it pads content away
            // from the notch and rounded screen edges.
            On<iOS>().SetUseSafeArea(true);
        }
    }

}

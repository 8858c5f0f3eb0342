/*
 * Compiled XAML settings page that loads its markup and, on iOS, keeps its content inside the safe
 * area.
 */
using Ralvitra.Pages.Settings;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Settings {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainSettingsPage : ContentPage {
        public MainSettingsPage() {
            InitializeComponent();
            // Pads content clear of the notch and home indicator; other platforms ignore this
            // iOS-only setting.
            On<iOS>().SetUseSafeArea(true);
        }
    }
}

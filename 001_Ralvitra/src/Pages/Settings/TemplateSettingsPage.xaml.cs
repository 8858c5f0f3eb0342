/*
 * Code-behind for a compiled XAML settings page that loads its layout and keeps its content inside
 * the iOS safe area.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TemplateSettingsPage : ContentPage
    {
        public TemplateSettingsPage()
        {
            InitializeComponent();
            // This is an iOS-specific setting, so it pads the page only on iOS.
            On<iOS>().SetUseSafeArea(true);
        }
    }
}

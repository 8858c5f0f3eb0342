/*
 * Builds a settings page from compiled XAML, keeping its content inside the iOS safe area.
 */
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormulaSettingsPage : ContentPage
    {
        public FormulaSettingsPage()
        {
            InitializeComponent();

            // Keeps iOS content clear of the status bar and home indicator.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}

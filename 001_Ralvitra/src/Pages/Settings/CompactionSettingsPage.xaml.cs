/*
 * Code-behind for a Xamarin.Forms page whose constructor builds its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompactionSettingsPage : ContentPage
    {
        public CompactionSettingsPage()
        {
            InitializeComponent();
            // On iOS only, keeps content within the safe area, clear of notches and the status
            // bar.
            this.On<iOS>().SetUseSafeArea(true);
        }
    }
}

/*
 * Code-behind for a Xamarin.Forms content page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Settings {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainSettingsPage : ContentPage {
        public MainSettingsPage() {
            // Builds the controls declared in the paired XAML, so none exist before this call.
            InitializeComponent();
        }
    }
}

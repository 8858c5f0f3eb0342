/*
 * Builds the home page from its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        public HomePage()
        {
            InitializeComponent();
            // On iOS, insets page content so it stays clear of the notch and status bar.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }
    }
}

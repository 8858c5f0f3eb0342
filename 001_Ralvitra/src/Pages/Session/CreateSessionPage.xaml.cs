/*
 * Loads the session creation page from its compiled XAML and, on iOS, keeps the page content
 * inside the device safe area.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Session
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateSessionPage : ContentPage
    {
        public CreateSessionPage()
        {
            InitializeComponent();

            // Insets content away from iOS screen areas such as the notch and home indicator.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}

/*
 * Code-behind for a compiled XAML page that loads its markup and keeps content inside the iOS safe
 * area.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Ralvitra.Pages.Location
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationImagesPage : ContentPage
    {
        public LocationImagesPage()
        {
            InitializeComponent();
            // Insets content from notches and system bars on iOS; other platforms ignore this
            // setting.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}

/*
 * Loads the picture page's XAML and, on iOS, keeps its content inside the safe area.
 */
using Ralvitra.Pages.Location;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Location
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationImagePage : ContentPage
    {
        public LocationImagePage()
        {
            InitializeComponent();

            this.On<iOS>().SetUseSafeArea(true);
        }
    }
}

/*
 * Builds a page from compiled XAML, then turns on iOS safe-area insets.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Project
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditProjectPage : ContentPage
    {
        public EditProjectPage()
        {
            InitializeComponent();
            // On iOS this pads content away from the notch and home indicator; other platforms
            // ignore it.
            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}

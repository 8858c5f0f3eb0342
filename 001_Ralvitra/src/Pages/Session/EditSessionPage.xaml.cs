/*
 * Builds the session editing page from its XAML and, on iOS, keeps its content inside the device
 * safe area.
 */
using Ralvitra.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Ralvitra.Pages.Session
{
    public partial class EditSessionPage : ContentPage
    {
        public EditSessionPage()
        {
            InitializeComponent();
            // This iOS-specific setting only affects iOS; other platforms ignore it.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<iOS>(), true);
        }
    }
}

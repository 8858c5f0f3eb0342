/*
 * Builds a Xamarin.Forms page from its compiled XAML layout and, on iOS, keeps its content inside
 * the screen's safe area.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Project
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateProjectPage : ContentPage
    {
        public CreateProjectPage()
        {
            InitializeComponent();
            // The safe area keeps content clear of the iOS notch and home indicator; this
            // platform-specific setting has no effect elsewhere.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}

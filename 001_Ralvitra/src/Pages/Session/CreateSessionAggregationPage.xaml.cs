/*
 * Code-behind for a XAML page whose constructor loads the compiled layout, then keeps the content
 * clear of iOS notches and system bars.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Session
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateSessionAggregationPage : ContentPage
    {
        public CreateSessionAggregationPage()
        {
            InitializeComponent();

            // This iOS platform-specific setting is ignored on other platforms.
            On<iOS>().SetUseSafeArea(true);
        }
    }
}

/*
 * Code-behind for a Xamarin.Forms page that loads its compiled XAML layout and keeps content
 * within the iOS safe area.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;



namespace Ralvitra.Pages.Project
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditProjectAggregationPage : ContentPage
    {
        public EditProjectAggregationPage()
        {
            InitializeComponent();
            // This platform-specific setting only takes effect on iOS.
            On<iOS>().SetUseSafeArea(true);
        }
    }
}

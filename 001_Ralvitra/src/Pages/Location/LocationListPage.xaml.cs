/*
 * Code-behind for a XAML page that builds its compiled layout, keeps content inside the iOS safe
 * area, and clears the list's selection after each tap.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Location
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationListPage : ContentPage
    {
        public LocationListPage()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
        }


        /// <summary>
        /// Setting the selection to null re-raises this event with a null item, which does no harm
        /// here, so rows never stay highlighted.
        /// </summary>
        void ListViewLocations_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((Xamarin.Forms.ListView)sender).SelectedItem = null;
        }

    }
}

/*
 * Code-behind for a page that loads its XAML layout, keeps content inside the iOS safe area, and
 * clears list selections at once so tapped rows do not stay selected.
 */
using FFImageLoading.Transformations;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Hardware
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PairedDeviceListPage : ContentPage
    {

        public PairedDeviceListPage()
        {
            InitializeComponent();
            // Applies only on iOS, padding the page away from notches and status bars.
            On<iOS>().SetUseSafeArea(true);
        }

        /// <summary>
        /// Clearing the selection raises this event again with a null item; setting null once more
        /// changes nothing, so it does not loop.
        /// </summary>
        private void ListViewLicenses_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((Xamarin.Forms.ListView)sender).SelectedItem = null;
        }


    }

}

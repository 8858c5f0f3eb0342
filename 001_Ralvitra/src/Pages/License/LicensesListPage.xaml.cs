/*
 * A Xamarin.Forms page that keeps its content inside the iOS safe area and clears every list
 * selection as soon as it is made.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.License
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicensesListPage : ContentPage
    {
        public LicensesListPage()
        {
            InitializeComponent();

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        /// <summary>
        /// Resetting SelectedItem to null fires ItemSelected again with a null item, which is
        /// harmless here, so tapped rows never stay highlighted.
        /// </summary>
        void ListViewLicenses_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((Xamarin.Forms.ListView)sender).SelectedItem = null;
        }
    }
}

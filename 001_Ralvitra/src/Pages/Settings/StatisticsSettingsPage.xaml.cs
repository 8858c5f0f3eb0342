/*
 * Code-behind for a compiled-XAML settings page that enables the iOS safe area after loading its
 * layout and clears each list selection as soon as it happens.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticsSettingsPage : ContentPage
    {
        public StatisticsSettingsPage()
        {
            InitializeComponent();
            // Keeps the page content out from under iOS system bars; other platforms ignore this
            // setting.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
        /// <summary>
        /// Resetting SelectedItem to null removes the row highlight and lets the same row be
        /// selected again.
        /// </summary>
        void ListViewProjects_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((Xamarin.Forms.ListView)sender).SelectedItem = null;
        }
    }
}

/*
 * Builds a Xamarin.Forms page from its compiled XAML, keeps it inside the iOS safe area, and
 * clears each list selection right away.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Project
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectsListPage : ContentPage
    {
        public ProjectsListPage()
        {
            InitializeComponent();
            
            On<iOS>().SetUseSafeArea(true);
        }

        /// <summary>
        /// Nulling SelectedItem lets the same row be selected again; the reset re-raises this event
        /// with a null item.
        /// </summary>
        private void ListViewProjects_ItemSelected(object sender, SelectedItemChangedEventArgs e)
            => ((Xamarin.Forms.ListView) sender).SelectedItem = null;
    }
}

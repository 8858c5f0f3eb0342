using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Session
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionsListPage : ContentPage { public SessionsListPage() { InitializeComponent(); On<iOS>().SetUseSafeArea(true); } private void ListViewSessions_ItemSelected(object sender, SelectedItemChangedEventArgs e) { var listView = (Xamarin.Forms.ListView)sender; listView.SelectedItem = null; } }
}

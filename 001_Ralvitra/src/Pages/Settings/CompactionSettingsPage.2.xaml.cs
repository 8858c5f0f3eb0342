using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompactionSettingsPage : ContentPage
    {
        
    }
}

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralvitra.DI;
using Ralvitra.ViewModels.Settings;

namespace Ralvitra.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserSettingsPage : ContentPage
    {
    }
}

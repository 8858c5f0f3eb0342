using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Hardware
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PairDevicePage : ContentPage, INavigationAware, INavigatedAware, INavigatingAware
    {

    }
}

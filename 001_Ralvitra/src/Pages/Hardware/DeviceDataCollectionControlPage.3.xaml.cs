using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Hardware
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceDataCollectionControlPage : ContentPage
    {
    }
}

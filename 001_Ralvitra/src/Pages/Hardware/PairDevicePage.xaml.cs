/*
 * Page that, on each Prism navigation to it, hands its own picker control to its view model.
 */
using Ralvitra.ViewModels.Hardware;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Hardware
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PairDevicePage : ContentPage, INavigationAware
    {
        public PairDevicePage()
        {
            InitializeComponent();
            // Keeps the page's content inside the iOS safe area, clear of areas the system uses.
            On<iOS>().SetUseSafeArea(true);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // If the binding context is null or another type, the picker is not handed over.
            if (BindingContext is PairDevicePageViewModel viewModel)
            {
                viewModel.DevicePicker = DeviceListPicker;
            }
        }

        public void OnNavigatingTo(INavigationParameters parameters)
        {
        }
    }
}

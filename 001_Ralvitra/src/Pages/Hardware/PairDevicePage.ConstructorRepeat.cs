/*
 * Constructs a XAML-compiled content page that Prism can notify on navigation.
 */
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Hardware
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PairDevicePage : ContentPage, INavigationAware
    {
        public PairDevicePage()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}

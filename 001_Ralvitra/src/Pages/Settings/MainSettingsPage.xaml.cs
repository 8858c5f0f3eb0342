/*
 * Xamarin.Forms content page whose layout comes entirely from its XAML, compiled at build time.
 */
namespace Ralvitra.Pages.Settings
{
    using Prism.Navigation;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainSettingsPage : ContentPage
    {
        public MainSettingsPage()
        {
            // Builds the controls declared in the paired XAML; named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}

/*
 * Navigation page that takes its bar, background and bar-text colours from the app's hex colour
 * strings and asks Prism to clear its stack on navigation.
 */
using Ralvitra.AppResources;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Base
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RalvitraNavigationPage : NavigationPage, INavigationPageOptions
    {
        public RalvitraNavigationPage()
        {
            InitializeComponent();

            BarBackgroundColor = Color.FromHex(AppColors.BarBackgroundColor);
            BackgroundColor = Color.FromHex(AppColors.BackgroundColor);
            BarTextColor = Color.FromHex(AppColors.BarTextColor);
        }

        /// <summary>
        /// Always true, so Prism resets this page's stack when navigating into it instead of
        /// pushing onto the existing one.
        /// </summary>
        public bool ClearNavigationStackOnNavigation { get { return true; } }
    }
}

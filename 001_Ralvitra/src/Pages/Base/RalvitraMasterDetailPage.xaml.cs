/*
 * Shell page that hides the master pane's navigation bar and uses iOS safe areas, padding each
 * content page whose appearing event it handles by the safe-area insets minus the bottom one.
 */
using System;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Base
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RalvitraMasterDetailPage:Xamarin.Forms.MasterDetailPage, IMasterDetailPageOptions
    {
        public RalvitraMasterDetailPage()
        {
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(Master,false);
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        } 

        /// <summary>
        /// Prism reads this after navigation, so the master pane stays open on tablets and desktops
        /// but closes on phones.
        /// </summary>
        public bool IsPresentedAfterNavigation => Device.Idiom != TargetIdiom.Phone;

        private void Page_OnAppearing(object sender, EventArgs e)
        {
            var oldInsets = On<Xamarin.Forms.PlatformConfiguration.iOS>()
                .SafeAreaInsets();
            // Thickness is a struct, so only this copy loses its bottom inset, letting the page
            // content reach the bottom edge.
            oldInsets.Bottom = 0;
            if (sender is ContentPage contentPage)
                contentPage.Padding = oldInsets;
        }
    }
}

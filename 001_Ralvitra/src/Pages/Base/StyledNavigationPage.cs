using Ralvitra.AppResources;
using Xamarin.Forms;

namespace Ralvitra.Pages.Base
{
    public class StyledNavigationPage : NavigationPage
    {
        /// <summary>
        /// The given page becomes the root of the navigation stack.
        /// </summary>
        public StyledNavigationPage(Page p) : base(p)
        {
            // Uses the same colours as RalvitraNavigationPage, for pages built in code.
            BarBackgroundColor = Color.FromHex(AppColors.BarBackgroundColor);
            BackgroundColor = Color.FromHex(AppColors.BackgroundColor);
            BarTextColor = Color.FromHex(AppColors.BarTextColor);
        }
    }
}

/*
 * Declares a page view model that adds nothing to BasePageViewModel.
 */
namespace Ralvitra.ViewModels.Base
{
    public class RalvitraNavigationPageViewModel : BasePageViewModel
    {
        public RalvitraNavigationPageViewModel()
        {
        }
    }
}

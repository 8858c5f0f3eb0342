// Stand-in for Prism.Plugin.Popups: RegisterPopupNavigationService() makes navigation put pages that are
// Rg.Plugins.Popup PopupPages on the Rg popup stack (PopupNavigation.Instance) instead of a NavigationPage,
// and GoBackAsync from such a page pop it from there.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Logging;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Plugin.Popups
{
    public static class PopupNavigationServiceExtensions
    {
        public static void RegisterPopupNavigationService(this IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance(typeof(IPopupNavigation), PopupNavigation.Instance);
            containerRegistry.Register(typeof(INavigationService), typeof(PopupPageNavigationService));
        }
    }

    public class PopupPageNavigationService : PageNavigationService
    {
        readonly IPopupNavigation popups;

        public PopupPageNavigationService(IPopupNavigation popups, IContainerProvider container, Application application, ILoggerFacade logger)
            : base(container, application, logger)
        {
            this.popups = popups;
        }

        protected override IReadOnlyList<Page> PopupStack() => popups.PopupStack.Cast<Page>().ToList();

        protected override bool IsPopup(Page page) => page is PopupPage;

        protected override async Task<bool> TryPushPopupAsync(Page page)
        {
            if (!(page is PopupPage popup)) return false;
            await popups.PushAsync(popup, false);
            return true;
        }

        protected override async Task<bool> TryPopPopupAsync(Page page)
        {
            if (!(page is PopupPage popup) || !popups.PopupStack.Contains(popup)) return false;
            await popups.RemovePageAsync(popup, false);
            return true;
        }
    }
}

// Stand-in for Prism.Forms (Prism.Common): PageUtilities, which calls the navigation callbacks on a page and
// on its BindingContext and destroys pages; and the IActiveAware upkeep of the tabs of a TabbedPage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Common
{
    public static class PageUtilities
    {
        public static void OnNavigatedTo(object page, INavigationParameters parameters)
            => InvokeOnPageAndViewModel<INavigatedAware>(page, a => a.OnNavigatedTo(parameters));

        public static void OnNavigatedFrom(object page, INavigationParameters parameters)
            => InvokeOnPageAndViewModel<INavigatedAware>(page, a => a.OnNavigatedFrom(parameters));

        public static void OnNavigatingTo(object page, INavigationParameters parameters)
            => InvokeOnPageAndViewModel<INavigatingAware>(page, a => a.OnNavigatingTo(parameters));

        /// <summary>IDestructible.Destroy on the page's inner pages (stack, tabs, master and detail), then on the page and its view model.</summary>
        public static void DestroyPage(Page page)
        {
            if (page == null) return;
            IEnumerable<Page> inner =
                page is NavigationPage nav ? nav.Navigation.NavigationStack.Reverse().ToList() :
                page is TabbedPage tabbed ? tabbed.Children.ToList() :
                page is MasterDetailPage md ? new[] { md.Detail, md.Master } :
                Enumerable.Empty<Page>();
            foreach (var child in inner) DestroyPage(child);
            if (page is TabbedPage t) TabActivation.Detach(t);
            InvokeOnPageAndViewModel<IDestructible>(page, d => d.Destroy());
        }

        internal static void InvokeOnPageAndViewModel<T>(object page, Action<T> action) where T : class
        {
            if (page is T onPage) action(onPage);
            // A BindingContext inherited from the parent page is the parent's view model, not this page's.
            if (page is Element element && element.BindingContext is T onViewModel && !ReferenceEquals(onViewModel, page)
                && !(element.Parent != null && ReferenceEquals(element.Parent.BindingContext, onViewModel)))
                action(onViewModel);
        }

        /// <summary>MainPage (or the top modal page) and each page shown inside it, down to the selected tabs; then the popups.</summary>
        internal static IEnumerable<Page> PagesOnScreen(Application application)
        {
            var page = application.MainPage?.Navigation.ModalStack.LastOrDefault() ?? application.MainPage;
            while (page != null)
            {
                yield return page;
                page = page is NavigationPage nav ? nav.CurrentPage
                    : page is MasterDetailPage md ? md.Detail
                    : page is TabbedPage tabbed ? tabbed.CurrentPage
                    : null;
            }
            foreach (var popup in PopupNavigation.Instance.PopupStack) yield return popup;
        }
    }

    /// <summary>Keeps IActiveAware.IsActive (page and view model) true on the selected tab and false on the others.</summary>
    internal static class TabActivation
    {
        static readonly ConditionalWeakTable<TabbedPage, EventHandler> handlers = new ConditionalWeakTable<TabbedPage, EventHandler>();

        internal static void Attach(TabbedPage page)
        {
            if (handlers.TryGetValue(page, out _)) return;
            EventHandler handler = (s, e) => Update(page);
            handlers.Add(page, handler);
            page.CurrentPageChanged += handler;
            Update(page);
        }

        internal static void Detach(TabbedPage page)
        {
            if (!handlers.TryGetValue(page, out var handler)) return;
            page.CurrentPageChanged -= handler;
            handlers.Remove(page);
        }

        static void Update(TabbedPage page)
        {
            var current = page.CurrentPage;
            foreach (var tab in page.Children.Where(t => t != current).ToList())
                PageUtilities.InvokeOnPageAndViewModel<IActiveAware>(tab, a => a.IsActive = false);
            if (current != null) PageUtilities.InvokeOnPageAndViewModel<IActiveAware>(current, a => a.IsActive = true);
        }
    }
}

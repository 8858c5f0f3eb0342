// Stand-in for Prism.Forms (Prism.Navigation): navigation parameters, the navigation-aware interfaces and
// PageNavigationService, which navigates Xamarin.Forms pages by URI as Prism does: "A/B" (pushes into the
// current NavigationPage, or builds pages inside container pages), "../X", absolute "/A/B" (new MainPage),
// NavigationPage / MasterDetailPage / TabbedPage (?createTab=&selectedTab=) segments, GoBackAsync, and pops by the Back key.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Ioc;
using Prism.Logging;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);
        bool ContainsKey(string key);
        int Count { get; }
        IEnumerable<string> Keys { get; }
        /// <summary>The first value under key, or null.</summary>
        object this[string key] { get; }
        T GetValue<T>(string key);
        bool TryGetValue<T>(string key, out T value);
    }

    public class NavigationParameters : INavigationParameters
    {
        readonly List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();

        public NavigationParameters() { }

        /// <summary>Parses "a=1&amp;b=2" (an optional leading '?' is skipped); values stay strings.</summary>
        public NavigationParameters(string query)
        {
            foreach (var pair in (query ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                var key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                Add(key, eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1)));
            }
        }

        public void Add(string key, object value) => entries.Add(new KeyValuePair<string, object>(key, value));
        public bool ContainsKey(string key) => entries.Any(e => e.Key == key);
        public int Count => entries.Count;
        public IEnumerable<string> Keys => entries.Select(e => e.Key);
        public object this[string key] => entries.FirstOrDefault(e => e.Key == key).Value;

        public T GetValue<T>(string key) => TryGetValue(key, out T value) ? value : default;

        /// <summary>True when key is present and its value is a T or converts to one (e.g. "5" from a query string to int).</summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            value = default;
            if (!ContainsKey(key)) return false;
            var raw = this[key];
            if (raw is T t) { value = t; return true; }
            if (raw == null) return !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null;
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                value = (T)(target.IsEnum ? Enum.Parse(target, raw.ToString(), true) : Convert.ChangeType(raw, target, CultureInfo.InvariantCulture));
                return true;
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException || e is ArgumentException)
            {
                return false;
            }
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    public class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
    }

    public interface INavigationService
    {
        Task<INavigationResult> GoBackAsync();
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);
        Task<INavigationResult> NavigateAsync(string name);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigatingAware
    {
        /// <summary>Called before the page is shown.</summary>
        void OnNavigatingTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware, INavigatingAware
    {
    }

    /// <summary>Called when the page leaves navigation for good (popped, replaced, or its root replaced).</summary>
    public interface IDestructible
    {
        void Destroy();
    }

    public interface INavigationPageOptions
    {
        /// <summary>True: a page pushed into this NavigationPage becomes its only page.</summary>
        bool ClearNavigationStackOnNavigation { get; }
    }

    public interface IMasterDetailPageOptions
    {
        /// <summary>The MasterDetailPage's IsPresented after its Detail is set by navigation.</summary>
        bool IsPresentedAfterNavigation { get; }
    }

    /// <summary>Navigation names → page type and (optional) view model type, filled by RegisterForNavigation.</summary>
    internal static class NavigationRegistry
    {
        internal sealed class Entry { public Type PageType; public Type ViewModelType; }

        static readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

        internal static void Clear() { lock (entries) entries.Clear(); }

        internal static void Register(string name, Type pageType, Type viewModelType)
        {
            lock (entries) entries[name] = new Entry { PageType = pageType, ViewModelType = viewModelType };
            if (viewModelType != null) ViewModelLocationProvider.Register(pageType, viewModelType);
        }

        internal static Entry Get(string name)
        {
            lock (entries)
                return entries.TryGetValue(name, out var e) ? e : throw new KeyNotFoundException($"No page is registered for navigation under the name '{name}'.");
        }

        internal static Type FindPageType(string name)
        {
            lock (entries) return entries.TryGetValue(name, out var e) ? e.PageType : null;
        }
    }

    /// <summary>
    /// The navigation service of one page (Page), or of the application when Page is null. Navigation runs on
    /// the calling thread. Callbacks: OnNavigatingTo on each new page before it is shown; then OnNavigatedFrom
    /// on the page that was on screen, OnNavigatedTo on each new page (or, for GoBack, on the page returned to),
    /// and Destroy on the pages that left. A TabbedPage that is itself INavigatedAware / INavigatingAware passes
    /// those calls to its tabs itself; for any other TabbedPage they also go to its selected tab.
    /// </summary>
    public class PageNavigationService : INavigationService
    {
        sealed class Segment
        {
            public string Name;
            public List<string> CreateTabs = new List<string>();
            public string SelectedTab;
            public INavigationParameters Parameters;
        }

        sealed class Work
        {
            public List<Segment> Segments;
            public int Index;
            public bool More => Index < Segments.Count;
            public readonly List<(Page Page, INavigationParameters Parameters)> Created = new List<(Page, INavigationParameters)>();
            public readonly List<Page> Removed = new List<Page>();
        }

        readonly IContainerProvider container;
        readonly Application application;
        readonly ILoggerFacade logger;

        public PageNavigationService(IContainerProvider container, Application application, ILoggerFacade logger)
        {
            this.container = container;
            this.application = application;
            this.logger = logger;
        }

        /// <summary>The page this service navigates from; null for the application's own service.</summary>
        public Page Page { get; set; }

        protected Application Application => application;

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null);

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters)
        {
            serviceNavigations++;
            try
            {
                await NavigateCoreAsync(name, parameters ?? new NavigationParameters());
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                logger.Log($"NavigateAsync(\"{name}\") from {Page?.GetType().Name ?? "the application"} failed: {e}", Category.Exception, Priority.High);
                return new NavigationResult { Success = false, Exception = e };
            }
            finally
            {
                serviceNavigations--;
            }
        }

        public Task<INavigationResult> GoBackAsync() => GoBackAsync(null);

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters)
        {
            parameters = parameters ?? new NavigationParameters();
            serviceNavigations++;
            try
            {
                var current = Page ?? VisibleEntry(true) ?? throw new InvalidOperationException("There is no page to go back from.");
                Page left, returnedTo;
                var nav = ContainingNavigationPage(current, out _);
                if (IsPopup(current) && await TryPopPopupAsync(current))
                {
                    left = current;
                    returnedTo = VisibleEntry(true);
                }
                else if (nav != null && nav.Navigation.NavigationStack.Count > 1)
                {
                    left = nav.CurrentPage;
                    await nav.PopAsync(false);
                    returnedTo = nav.CurrentPage;
                }
                else if (ModalTop() != null)
                {
                    left = await application.MainPage.Navigation.PopModalAsync(false);
                    returnedTo = VisibleEntry(false);
                }
                else
                    throw new InvalidOperationException("GoBackAsync: the page is the first page; there is nothing to go back to.");

                NavigatedFrom(left, parameters);
                if (returnedTo != null) NavigatedTo(returnedTo, parameters);
                PageUtilities.DestroyPage(left);
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                logger.Log($"GoBackAsync from {Page?.GetType().Name ?? "the application"} failed: {e}", Category.Exception, Priority.High);
                return new NavigationResult { Success = false, Exception = e };
            }
            finally
            {
                serviceNavigations--;
            }
        }

        /// <summary>Navigations and GoBacks of the services under way (they run on the main thread).</summary>
        static int serviceNavigations;

        /// <summary>
        /// A page popped by the system (the Back key) rather than by a navigation service: as Prism's
        /// system go-back behaviour does, the popped page is navigated from and destroyed and the page
        /// now shown is navigated to.
        /// </summary>
        static void OnSystemGoBack(object sender, NavigationEventArgs e)
        {
            if (serviceNavigations > 0) return;
            var parameters = new NavigationParameters();
            NavigatedFrom(e.Page, parameters);
            if (((NavigationPage)sender).CurrentPage is Page current) NavigatedTo(current, parameters);
            PageUtilities.DestroyPage(e.Page);
        }

        async Task NavigateCoreAsync(string uri, INavigationParameters parameters)
        {
            if (string.IsNullOrWhiteSpace(uri)) throw new ArgumentException("The navigation path is empty.", nameof(uri));
            var absolute = uri.StartsWith("/");
            var parts = uri.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var pops = parts.TakeWhile(p => p == "..").Count();
            var work = new Work { Segments = parts.Skip(pops).Select(p => ParseSegment(p, parameters)).ToList() };
            if (work.Segments.Any(s => s.Name == "..")) throw new NotSupportedException("'..' is only allowed at the start of a path.");

            var before = VisibleEntry(true);
            var current = absolute ? null : Page ?? ModalTop() ?? application.MainPage;
            if (current != null && IsPopup(current)) current = VisibleEntry(false);

            if (current == null)
            {
                if (pops > 0 || !work.More) throw new InvalidOperationException($"'{uri}' cannot start the application: it names no page.");
                var root = await BuildAsync(work);
                if (work.More) throw new NotSupportedException($"'{uri}': pages after '{root.GetType().Name}' need a NavigationPage or MasterDetailPage to go into.");
                foreach (var popup in PopupStack().Reverse().ToList())
                {
                    await TryPopPopupAsync(popup);
                    work.Removed.Add(popup);
                }
                var old = application.MainPage;
                application.MainPage = root;
                if (old != null) work.Removed.Add(old);
            }
            else if (pops > 0)
            {
                var nav = ContainingNavigationPage(current, out var entry) ?? throw new InvalidOperationException("'..' needs a page inside a NavigationPage.");
                var stack = nav.Navigation.NavigationStack.ToList();
                var first = stack.IndexOf(entry) - pops + 1;
                if (first < 0 || (!work.More && first == 0)) throw new InvalidOperationException($"'{uri}' goes back past the first page of the NavigationPage.");
                var leaving = stack.Skip(first).ToList();   // the entry, the pages under it that '..' removes, and any above it
                if (work.More)
                    await PushIntoAsync(nav, work);
                // The pages that leave are taken out from under the top page; then, with nothing pushed, the top is popped.
                foreach (var page in leaving.Where(p => p != nav.CurrentPage && nav.Navigation.NavigationStack.Contains(p)))
                    nav.Navigation.RemovePage(page);
                if (!work.More && leaving.Contains(nav.CurrentPage))
                    await nav.PopAsync(false);
                work.Removed.AddRange(leaving.Where(p => !work.Removed.Contains(p)));
                if (!work.More && work.Created.Count == 0)
                    work.Created.Add((nav.CurrentPage, parameters));
            }
            else if (current is MasterDetailPage masterDetail)
            {
                var detail = await BuildAsync(work);
                if (work.More) throw new NotSupportedException($"'{uri}': pages after the detail '{detail.GetType().Name}' need a NavigationPage.");
                var old = masterDetail.Detail;
                masterDetail.Detail = detail;
                SetPresented(masterDetail);
                if (old != null) work.Removed.Add(old);
            }
            else if (current is NavigationPage navigationPage)
                await PushIntoAsync(navigationPage, work);
            else
            {
                var nav = ContainingNavigationPage(current, out _);
                if (nav != null)
                    await PushIntoAsync(nav, work, clear: false);
                else if (IsShown(current))
                    while (work.More)
                    {
                        var page = await BuildAsync(work);
                        if (!await TryPushPopupAsync(page)) await application.MainPage.Navigation.PushModalAsync(page, false);
                    }
                else
                    throw new InvalidOperationException($"{current.GetType().Name} is no longer shown, so it cannot navigate.");
            }

            if (before != null && !work.Created.Any(c => c.Page == before)) NavigatedFrom(before, parameters);
            foreach (var (page, pageParameters) in work.Created) NavigatedTo(page, pageParameters);
            foreach (var tabbed in work.Created.Select(c => c.Page).OfType<TabbedPage>()) TabActivation.Attach(tabbed);
            foreach (var page in work.Removed) PageUtilities.DestroyPage(page);
        }

        /// <summary>Pushes the remaining segments, one page each, into nav. When clear, the first page pushed
        /// replaces nav's stack if nav asks for that (navigating through the NavigationPage itself); a page
        /// pushed from a page inside nav, or after another page of the same path, goes on top.</summary>
        async Task PushIntoAsync(NavigationPage nav, Work work, bool clear = true)
        {
            for (var first = clear; work.More; first = false)
            {
                var page = await BuildAsync(work);
                if (await TryPushPopupAsync(page)) continue;
                if (page is NavigationPage)
                {
                    await application.MainPage.Navigation.PushModalAsync(page, false);
                    continue;
                }
                await nav.PushAsync(page, false);
                if (first && (nav as INavigationPageOptions ?? nav.BindingContext as INavigationPageOptions)?.ClearNavigationStackOnNavigation == true)
                    foreach (var old in nav.Navigation.NavigationStack.Where(p => p != page).ToList())
                    {
                        nav.Navigation.RemovePage(old);
                        work.Removed.Add(old);
                    }
            }
        }

        /// <summary>Makes the page of the next segment (with its tabs, or the pages that go inside it).</summary>
        async Task<Page> BuildAsync(Work work)
        {
            var segment = work.Segments[work.Index++];
            var page = CreatePage(segment.Name);
            if (page is TabbedPage tabbed)
            {
                foreach (var tab in segment.CreateTabs) tabbed.Children.Add(CreatePage(tab));
                if (segment.SelectedTab != null)
                {
                    var type = NavigationRegistry.FindPageType(segment.SelectedTab);
                    tabbed.CurrentPage = tabbed.Children.FirstOrDefault(c => c.GetType() == type || c.GetType().Name == segment.SelectedTab)
                        ?? throw new KeyNotFoundException($"selectedTab={segment.SelectedTab}: {segment.Name} has no such tab.");
                }
            }
            NavigatingTo(page, segment.Parameters);
            work.Created.Add((page, segment.Parameters));
            if (page is NavigationPage nav)
            {
                nav.Popped += OnSystemGoBack;
                await PushIntoAsync(nav, work);
            }
            else if (page is MasterDetailPage masterDetail && work.More)
            {
                masterDetail.Detail = await BuildAsync(work);
                SetPresented(masterDetail);
            }
            return page;
        }

        /// <summary>A new page of the registered type; it gets its view model unless AutowireViewModel is false.</summary>
        Page CreatePage(string name)
        {
            var entry = NavigationRegistry.Get(name);
            // A page with a parameterless constructor is made with it (the container would pick the longest one,
            // e.g. NavigationPage(Page root)); others get their constructor arguments from the container.
            Page page;
            try
            {
                page = (Page)(entry.PageType.GetConstructor(Type.EmptyTypes) != null
                    ? Activator.CreateInstance(entry.PageType)
                    : container.Resolve(entry.PageType));
            }
            catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            if (entry.ViewModelType != null && ViewModelLocator.GetAutowireViewModel(page) == null)
                ViewModelLocator.SetAutowireViewModel(page, true);
            return page;
        }

        static Segment ParseSegment(string part, INavigationParameters parameters)
        {
            var q = part.IndexOf('?');
            var segment = new Segment { Name = Uri.UnescapeDataString(q < 0 ? part : part.Substring(0, q)), Parameters = new NavigationParameters() };
            foreach (var p in parameters) segment.Parameters.Add(p.Key, p.Value);
            foreach (var p in new NavigationParameters(q < 0 ? "" : part.Substring(q + 1)))
            {
                if (p.Key == "createTab") segment.CreateTabs.Add((string)p.Value);
                else if (p.Key == "selectedTab") segment.SelectedTab = (string)p.Value;
                else segment.Parameters.Add(p.Key, p.Value);
            }
            return segment;
        }

        static void SetPresented(MasterDetailPage page)
        {
            var options = page as IMasterDetailPageOptions ?? page.BindingContext as IMasterDetailPageOptions;
            try { page.IsPresented = options?.IsPresentedAfterNavigation ?? false; }
            catch (InvalidOperationException) { }   // a split layout has no IsPresented to change
        }

        /// <summary>The NavigationPage whose stack holds page (or nav itself, when page is one), and the stack entry.</summary>
        static NavigationPage ContainingNavigationPage(Page page, out Page entry)
        {
            if (page is NavigationPage own) { entry = own.CurrentPage; return own; }
            for (Element child = page, parent = page?.Parent; parent != null; child = parent, parent = parent.Parent)
                if (parent is NavigationPage nav) { entry = (Page)child; return nav; }
            entry = null;
            return null;
        }

        /// <summary>True when page is MainPage or a modal page, or is shown inside one.</summary>
        bool IsShown(Page page)
        {
            while (page.Parent is Page parent) page = parent;
            return page == application.MainPage || (application.MainPage?.Navigation.ModalStack.Contains(page) ?? false);
        }

        Page ModalTop() => application.MainPage?.Navigation.ModalStack.LastOrDefault();

        /// <summary>The page on screen: the top popup, else (inside the top modal page or MainPage) the
        /// current page of each NavigationPage and the Detail of each MasterDetailPage, down to the last.</summary>
        protected Page VisibleEntry(bool includePopups)
        {
            var page = (includePopups ? PopupStack().LastOrDefault() : null) ?? ModalTop() ?? application.MainPage;
            while (true)
            {
                if (page is NavigationPage nav && nav.CurrentPage != null) page = nav.CurrentPage;
                else if (page is MasterDetailPage md && md.Detail != null) page = md.Detail;
                else return page;
            }
        }

        // Popup hooks, used by Prism.Plugin.Popups.PopupPageNavigationService; without it a popup page is a page.
        protected virtual IReadOnlyList<Page> PopupStack() => Array.Empty<Page>();
        protected virtual bool IsPopup(Page page) => false;
        protected virtual Task<bool> TryPushPopupAsync(Page page) => Task.FromResult(false);
        protected virtual Task<bool> TryPopPopupAsync(Page page) => Task.FromResult(false);

        static void NavigatingTo(Page page, INavigationParameters parameters)
        {
            PageUtilities.OnNavigatingTo(page, parameters);
            if (page is TabbedPage tabbed && !(page is INavigatingAware) && tabbed.CurrentPage != null) NavigatingTo(tabbed.CurrentPage, parameters);
        }

        static void NavigatedTo(Page page, INavigationParameters parameters)
        {
            PageUtilities.OnNavigatedTo(page, parameters);
            if (page is TabbedPage tabbed && !(page is INavigatedAware) && tabbed.CurrentPage != null) NavigatedTo(tabbed.CurrentPage, parameters);
        }

        static void NavigatedFrom(Page page, INavigationParameters parameters)
        {
            PageUtilities.OnNavigatedFrom(page, parameters);
            if (page is TabbedPage tabbed && !(page is INavigatedAware) && tabbed.CurrentPage != null) NavigatedFrom(tabbed.CurrentPage, parameters);
        }
    }
}

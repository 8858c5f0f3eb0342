// Stand-in for Rg.Plugins.Popup (Rg.Plugins.Popup.Pages, .Services, .Contracts, .Events, .Extensions):
// a PopupPage is a ContentPage that is not pushed on a NavigationPage but kept on one app-wide popup
// stack (PopupNavigation.Instance), which the host shows above the current page. As with other pages, the host
// (the platform) sends Appearing/Disappearing; the Pushed/Popped events tell it when the stack changes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>A page shown above the current page. Its Parent is the Application while it is shown.</summary>
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated) { Page = page; IsAnimated = isAnimated; }
        public PopupPage Page { get; }
        public bool IsAnimated { get; }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        event EventHandler<PopupNavigationEventArgs> Pushed;
        event EventHandler<PopupNavigationEventArgs> Popped;
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    /// <summary>The app-wide popup stack; the last entry is shown on top.</summary>
    public class PopupNavigation : IPopupNavigation
    {
        static IPopupNavigation instance;
        public static IPopupNavigation Instance => instance ?? (instance = new PopupNavigation());

        readonly List<PopupPage> stack = new List<PopupPage>();
        readonly object gate = new object();

        public event EventHandler<PopupNavigationEventArgs> Pushed;
        public event EventHandler<PopupNavigationEventArgs> Popped;

        public IReadOnlyList<PopupPage> PopupStack { get { lock (gate) return stack.ToList(); } }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            lock (gate)
            {
                if (stack.Contains(page)) throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                stack.Add(page);
            }
            if (page.Parent == null && Application.Current != null) page.Parent = Application.Current;
            Pushed?.Invoke(this, new PopupNavigationEventArgs(page, animate));
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage top;
            lock (gate) top = stack.LastOrDefault();
            if (top == null) throw new IndexOutOfRangeException("No Page in PopupStack");
            return RemovePageAsync(top, animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            foreach (var page in PopupStack.Reverse())
                await RemovePageAsync(page, animate);
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            lock (gate)
            {
                if (!stack.Remove(page)) throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            }
            if (page.Parent is Application) page.Parent = null;
            Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>Popup calls on a page's INavigation, as the package offers them.</summary>
    public static class NavigationExtensions
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true)
            => PopupNavigation.Instance.PushAsync(page, animate);

        public static Task PopPopupAsync(this INavigation sender, bool animate = true)
            => PopupNavigation.Instance.PopAsync(animate);
    }
}

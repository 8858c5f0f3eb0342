// Stand-in for Xamarin.Forms.Platform.Android: FormsAppCompatActivity and, in place of the
// renderers, HeadlessPlatform. What the renderers do for the Forms lifecycle is done here:
// - LoadApplication makes the app the running one; the activity's OnStart/OnPause/OnResume send
//   the app's Start/Sleep/Resume; Back goes to the pages (modal, navigation, master-detail).
// - Whenever the main loop runs empty, the pages on screen are "rendered": IsPlatformEnabled is
//   set on every page of the app, and Appearing/Disappearing are sent as the visible chain changes.
// - DisplayAlert / DisplayActionSheet requests are kept in Dialogs until a host answers them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.OS;
using Xamarin.Forms.Internals;
using FormsApplication = Xamarin.Forms.Application;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        FormsApplication application;
        bool startSent, sleeping;

        protected void LoadApplication(FormsApplication application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            FormsApplication.Current = application;
            HeadlessPlatform.Load(application);
            if (Started && !startSent) { startSent = true; application.SendStart(); }
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (application != null && !startSent) { startSent = true; application.SendStart(); }
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (application != null && startSent) { sleeping = true; application.SendSleep(); }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (application != null && sleeping) { sleeping = false; application.SendResume(); }
        }

        public override void OnBackPressed()
        {
            if (!HeadlessPlatform.SendBackPressed()) base.OnBackPressed();
        }
    }

    /// <summary>An alert or action sheet waiting for the user.</summary>
    public sealed class PageDialog
    {
        readonly Action<string> answer;

        internal PageDialog(Page page, string kind, string title, string message, IEnumerable<string> buttons, Action<string> answer)
        {
            Page = page; Kind = kind; Title = title; Message = message;
            Buttons = buttons.Where(b => !string.IsNullOrEmpty(b)).ToList();
            this.answer = answer;
        }

        public Page Page { get; }
        /// <summary>"alert" or "action sheet".</summary>
        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>Presses a button (matched ignoring case); call on the main thread.</summary>
        public void Answer(string button)
        {
            var match = Buttons.FirstOrDefault(b => string.Equals(b.Trim(), button?.Trim(), StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException($"the {Kind} has no button \"{button}\" (buttons: {string.Join(", ", Buttons)})");
            HeadlessPlatform.Remove(this);
            answer(match);
        }

        internal void Cancel() { HeadlessPlatform.Remove(this); answer(null); }

        public override string ToString() =>
            $"{Kind} \"{Title}\"" + (string.IsNullOrEmpty(Message) ? "" : ": " + Message) + "  " +
            string.Join(" ", Buttons.Select(b => "[" + b + "]"));
    }

    public static class HeadlessPlatform
    {
        static readonly List<PageDialog> dialogs = new List<PageDialog>();
        static readonly object subscriber = new object();
        static List<Page> shown = new List<Page>();
        static bool hooked;
        static PropertyInfo popupInstance;

        /// <summary>The app loaded by the last LoadApplication.</summary>
        public static FormsApplication Application { get; private set; }

        /// <summary>Pending dialogs, oldest first; the last one is on top.</summary>
        public static IReadOnlyList<PageDialog> Dialogs { get { lock (dialogs) return dialogs.ToArray(); } }

        internal static void Load(FormsApplication app)
        {
            Application = app;
            shown = new List<Page>();
            if (hooked) return;
            hooked = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, a) =>
                Add(new PageDialog(page, "alert", a.Title, a.Message, new[] { a.Cancel, a.Accept },
                    b => a.SetResult(b != null && b == a.Accept))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, a) =>
                Add(new PageDialog(page, "action sheet", a.Title, null,
                    new[] { a.Destruction }.Concat(a.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { a.Cancel }),
                    b => a.SetResult(b ?? a.Cancel))));
            MainLooper.Idle += Sync;
        }

        /// <summary>Between runs in one process: forgets the app, its dialogs and stops its timers.</summary>
        public static void Reset()
        {
            lock (dialogs) dialogs.Clear();
            shown = new List<Page>();
            Application = null;
            HeadlessPlatformServices.Generation++;
        }

        static void Add(PageDialog d) { lock (dialogs) dialogs.Add(d); }
        internal static void Remove(PageDialog d) { lock (dialogs) dialogs.Remove(d); }

        /// <summary>The pages on screen, bottom to top: the chain from MainPage (or the top modal)
        /// through NavigationPage/TabbedPage current pages and master-detail's Detail (then Master
        /// when presented), followed by the open Rg popups. Call on the main thread.</summary>
        public static IReadOnlyList<Page> VisiblePages()
        {
            var list = new List<Page>();
            var app = Application;
            if (app?.MainPage == null) return list;
            var modal = app.MainPage.Navigation.ModalStack;
            AddChain(modal.Count > 0 ? modal[modal.Count - 1] : app.MainPage, list);
            list.AddRange(PopupStack());
            return list;
        }

        static void AddChain(Page page, List<Page> list)
        {
            if (page == null || list.Contains(page)) return;
            list.Add(page);
            switch (page)
            {
                case NavigationPage n: AddChain(n.CurrentPage, list); break;
#pragma warning disable CS0618
                case MasterDetailPage m: AddChain(m.Detail, list); if (m.IsPresented) AddChain(m.Master, list); break;
#pragma warning restore CS0618
                case FlyoutPage f: AddChain(f.Detail, list); if (f.IsPresented) AddChain(f.Flyout, list); break;
                case MultiPage<Page> t: AddChain(t.CurrentPage, list); break;
            }
        }

        /// <summary>Rg.Plugins.Popup's PopupNavigation.Instance.PopupStack, when that assembly is loaded.</summary>
        public static IReadOnlyList<Page> PopupStack()
        {
            if (popupInstance == null)
            {
                var asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Rg.Plugins.Popup");
                popupInstance = asm?.GetType("Rg.Plugins.Popup.Services.PopupNavigation")?.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);
            }
            var instanceProperty = popupInstance;
            var instance = instanceProperty?.GetValue(null);
            if (instance == null) return new Page[0];
            var stackProperty = instanceProperty.PropertyType.GetProperty("PopupStack") ?? instance.GetType().GetProperty("PopupStack");
            return (stackProperty?.GetValue(instance) as IEnumerable)?.OfType<Page>().ToList() ?? new List<Page>();
        }

        /// <summary>The hardware Back key as Forms handles it: an open dialog is cancelled, else the
        /// top modal page or MainPage gets SendBackButtonPressed (a modal page that does not handle it
        /// is popped). False when nothing handled it (the activity then closes).</summary>
        public static bool SendBackPressed()
        {
            var open = Dialogs.LastOrDefault();
            if (open != null) { open.Cancel(); return true; }
            var app = Application;
            if (app?.MainPage == null) return false;
            var modal = app.MainPage.Navigation.ModalStack;
            if (modal.Count > 0)
            {
                var top = modal[modal.Count - 1];
                if (!top.SendBackButtonPressed()) _ = app.MainPage.Navigation.PopModalAsync();
                return true;
            }
            return app.MainPage.SendBackButtonPressed();
        }

        static void Sync()
        {
            var app = Application;
            if (app == null) return;
            for (int round = 0; round < 5; round++)
            {
                foreach (var page in AllPages(app)) if (!page.IsPlatformEnabled) page.IsPlatformEnabled = true;
                var now = VisiblePages().ToList();
                if (now.SequenceEqual(shown)) return;
                var before = shown;
                shown = now;
                foreach (var page in Enumerable.Reverse(before)) if (!now.Contains(page)) page.SendDisappearing();
                foreach (var page in now) if (!before.Contains(page)) page.SendAppearing();
            }
        }

        static IEnumerable<Page> AllPages(FormsApplication app)
        {
            var all = new List<Page>();
            void add(Page p)
            {
                if (p == null || all.Contains(p)) return;
                all.Add(p);
                switch (p)
                {
                    case NavigationPage n: foreach (var c in n.Pages) add(c); break;
#pragma warning disable CS0618
                    case MasterDetailPage m: add(m.Master); add(m.Detail); break;
#pragma warning restore CS0618
                    case FlyoutPage f: add(f.Flyout); add(f.Detail); break;
                    case MultiPage<Page> t: foreach (var c in t.Children) add(c); break;
                }
            }
            add(app.MainPage);
            if (app.MainPage != null) foreach (var m in app.MainPage.Navigation.ModalStack) add(m);
            foreach (var p in PopupStack()) add(p);
            return all;
        }
    }
}

// Stand-in for the phone's user and screen (the host's part): Host starts the launcher activity of
// an app assembly on the headless Android stand-in, shows the page on screen as text, and acts
// on it as a finger would. Program drives it from stdin; tests use it directly.
//
// Threading: the app runs on MainLooper's main thread; every Host method may be called from any
// other thread (it hands its work to the main thread and waits). After an action, Host waits until
// the main loop has been idle for SettleTime (at most SettleTimeout) before returning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using Android.App;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using FormsApplication = Xamarin.Forms.Application;

namespace Launcher
{
    public class HostException : Exception
    {
        public HostException(string message) : base(message) { }
    }

    public class Host : IDisposable
    {
        public const string DefaultApp = "RalvitraDroid";
        bool started;

        /// <param name="app">An assembly name (loaded from the Launcher's folder) or a path to a .dll.</param>
        public Host(string app = DefaultApp) : this(LoadApp(app)) { }

        public Host(Assembly appAssembly) { AppAssembly = appAssembly; }

        public Assembly AppAssembly { get; }
        public TimeSpan SettleTime { get; set; } = TimeSpan.FromMilliseconds(100);
        public TimeSpan SettleTimeout { get; set; } = TimeSpan.FromSeconds(5);

        public FormsApplication App => HeadlessPlatform.Application;

        /// <summary>True once every activity of the started app has finished (the app closed).</summary>
        public bool IsClosed => started && ActivityThread.Activities.Count == 0;

        static Assembly LoadApp(string app)
        {
            if (!app.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)) return Assembly.Load(new AssemblyName(app));
            var path = Path.GetFullPath(app);
            var dir = Path.GetDirectoryName(path);
            // Dependencies the Launcher does not carry are found beside the app assembly.
            AssemblyLoadContext.Default.Resolving += (context, name) =>
            {
                var candidate = Path.Combine(dir, name.Name + ".dll");
                return File.Exists(candidate) ? context.LoadFromAssemblyPath(candidate) : null;
            };
            return AssemblyLoadContext.Default.LoadFromAssemblyPath(path);
        }

        /// <summary>Launches the [Activity(MainLauncher = true)] activity and waits until the app shows a page.</summary>
        public void Start(TimeSpan? timeout = null)
        {
            var type = ActivityThread.FindMainLauncher(AppAssembly);
            var errors = MainLooper.Errors.Count;
            started = true;
            ActivityThread.Launch(type);
            MainLooper.RunUntil(() => HeadlessPlatform.Application?.MainPage != null || IsClosed || MainLooper.Errors.Count > errors,
                timeout ?? TimeSpan.FromSeconds(30));
            Settle();
            if (Invoke(() => HeadlessPlatform.Application?.MainPage == null) && MainLooper.Errors.Count > errors)
                throw new HostException("the app failed to start: " + MainLooper.Errors[errors]);
        }

        public void Dispose()
        {
            if (!started) return;
            MainLooper.Invoke(() => ActivityThread.FinishAll());
            MainLooper.WaitIdle(SettleTime, SettleTimeout);
            MainLooper.Invoke(() => HeadlessPlatform.Reset());
            started = false;
        }

        public void Invoke(Action action) => MainLooper.Invoke(action);
        public T Invoke<T>(Func<T> func) => MainLooper.Invoke(func);

        /// <summary>Waits until the main loop has stayed idle for SettleTime.</summary>
        public void Settle() => MainLooper.WaitIdle(SettleTime, SettleTimeout);

        /// <summary>The page on top (a popup, the open menu, or the current page of the chain).</summary>
        public Page CurrentPage => Invoke(() => Snapshot.Take().Top);

        /// <summary>The screen as text.</summary>
        public string Screen() => Invoke(() => IsClosed ? "(app closed)\n" : Snapshot.Take().Text);

        public IReadOnlyList<PageDialog> Dialogs => HeadlessPlatform.Dialogs;

        /// <summary>Names the `type` command can target on the current screen (placeholders, labels).</summary>
        public IReadOnlyList<string> FieldNames() => Invoke(() => Snapshot.Take().Active.Where(i => i.Kind == Kind.Input).SelectMany(i => i.Names).ToList());
        public IReadOnlyList<string> PickerNames() => Invoke(() => Snapshot.Take().Active.Where(i => i.Kind == Kind.Picker).SelectMany(i => i.Names).ToList());

        public void Tap(string text) => Act(s =>
        {
            var item = s.Find(text, i => i.Tap != null, "tappable");
            if (!item.Enabled) throw new HostException($"\"{text}\" is disabled");
            item.Tap();
        });

        public void Type(string field, string text) => Act(s =>
        {
            var item = s.Find(field, i => i.Kind == Kind.Input, "text field");
            if (!item.Enabled) throw new HostException($"\"{field}\" is disabled");
            item.Set(text);
        });

        public void Pick(string picker, string value) => Act(s =>
        {
            var item = s.Find(picker, i => i.Kind == Kind.Picker, "picker");
            if (!item.Enabled) throw new HostException($"\"{picker}\" is disabled");
            item.Set(value);
        });

        public void Toggle(string label) => Act(s =>
        {
            var item = s.Find(label, i => i.Kind == Kind.Toggle, "switch");
            if (!item.Enabled) throw new HostException($"\"{label}\" is disabled");
            item.Tap();
        });

        /// <summary>Presses a button of the dialog on top.</summary>
        public void Answer(string button)
        {
            Invoke(() =>
            {
                var dialog = HeadlessPlatform.Dialogs.LastOrDefault() ?? throw new HostException("no alert is open");
                try { dialog.Answer(button); }
                catch (ArgumentException e) { throw new HostException(e.Message); }
            });
            Settle();
        }

        /// <summary>The hardware Back key, sent to the activity in front.</summary>
        public void Back()
        {
            Invoke(() => (ActivityThread.Current ?? throw new HostException("the app is closed")).OnBackPressed());
            Settle();
        }

        /// <summary>Releases the weight of the simulated deflectometer (Plugin.BluetoothLE stand-in).</summary>
        public void Drop(double peakForce)
        {
            const string typeName = "Plugin.BluetoothLE.SimulatedDeflectometer";
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
            if (type == null)
            {
                try { type = Assembly.Load(new AssemblyName("Plugin.BluetoothLE")).GetType(typeName); } catch { }
            }
            if (type == null) throw new HostException("no simulated deflectometer (" + typeName + ") is loaded");
            object device;
            try
            {
                device = type.GetProperty("Current", BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
                    ?? type.GetField("Current", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
            }
            catch (TargetInvocationException e) { throw new HostException("the simulated deflectometer failed: " + (e.InnerException ?? e)); }
            var drop = (device == null ? type.GetMethod("Drop", BindingFlags.Public | BindingFlags.Static) : type.GetMethod("Drop"))
                ?? throw new HostException(typeName + " has no Drop method");
            var p = drop.GetParameters();
            var args = p.Select((x, i) => i == 0 ? Convert.ChangeType(peakForce, x.ParameterType, CultureInfo.InvariantCulture)
                : x.HasDefaultValue ? x.DefaultValue : null).ToArray();
            object result;
            try { result = drop.Invoke(device, args); }
            catch (TargetInvocationException e) { throw new HostException(e.InnerException?.Message ?? e.Message); }
            if (result is bool dropped && !dropped) throw new HostException("the device is not armed: nothing was dropped");
            Settle();
        }

        /// <summary>Lets the app run for a while.</summary>
        public void Wait(double seconds) => MainLooper.Pause(TimeSpan.FromSeconds(seconds));

        /// <summary>True as soon as the screen contains the text (ignoring case); false after the timeout.</summary>
        public bool WaitFor(string text, TimeSpan timeout) =>
            MainLooper.RunUntil(() => (IsClosed ? "(app closed)" : Snapshot.Take().Text).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0, timeout);

        public bool WaitFor(string text, double seconds = 10) => WaitFor(text, TimeSpan.FromSeconds(seconds));

        void Act(Action<Snapshot> action)
        {
            Invoke(() =>
            {
                if (IsClosed) throw new HostException("the app is closed");
                var s = Snapshot.Take();
                var dialog = HeadlessPlatform.Dialogs.LastOrDefault();
                if (dialog != null) throw new HostException("an alert is open (" + dialog + "): answer it first");
                action(s);
            });
            Settle();
        }

        enum Kind { Text, Tappable, Input, Picker, Toggle, Row }

        /// <summary>One thing on screen: its line of text, the names it is found by, and what acting on it does.</summary>
        sealed class Item
        {
            public Kind Kind;
            public string Line;
            public List<string> Names = new List<string>();
            public bool Enabled = true;
            public bool Active = true;
            /// <summary>A card that holds controls: found by its texts only when no control has the text as its own.</summary>
            public bool Holds;
            public Action Tap;
            public Action<string> Set;
        }

        /// <summary>The screen read on the main thread.</summary>
        sealed class Snapshot
        {
            readonly List<Item> items = new List<Item>();
            readonly StringBuilder text = new StringBuilder();
            string lastLabel;
            string heading;
            bool active = true;
            public Page Top;

            public string Text => text.ToString();
            public IEnumerable<Item> Active => items.Where(i => i.Active);

            public static Snapshot Take()
            {
                var s = new Snapshot();
                s.Read();
                return s;
            }

            void Read()
            {
                var pages = HeadlessPlatform.VisiblePages();
                if (pages.Count == 0) { Line("(no page)"); return; }
                var popups = HeadlessPlatform.PopupStack().Where(pages.Contains).ToList();
                var chain = pages.Where(p => !popups.Contains(p)).ToList();
                bool menuOpen = chain.Any(p => IsPresented(p));
                Top = chain[chain.Count - 1];
                var title = Enumerable.Reverse(chain).Select(p => p.Title).FirstOrDefault(t => !string.IsNullOrWhiteSpace(t));
                Line("=== " + (title ?? Top.GetType().Name) + " ===");
                active = popups.Count == 0;

                foreach (var page in chain)
                {
                    if (page is MasterDetailPage || page is FlyoutPage)
                    {
                        var container = page;
                        bool open = IsPresented(page);
                        Add(new Item
                        {
                            Kind = Kind.Tappable, Line = open ? "[☰ menu: open]" : "[☰ menu]", Names = { "☰", "menu" },
                            Tap = () => SetPresented(container, !IsPresented(container)),
                        });
                    }
                    if (page is MultiPage<Page> tabs && (page is TabbedPage))
                    {
                        var parts = new List<string>();
                        foreach (var child in tabs.Children)
                        {
                            var tab = child;
                            var name = tab.Title ?? tab.GetType().Name;
                            parts.Add(tab == tabs.CurrentPage ? "[" + name + "]" : name);
                            Add(new Item { Kind = Kind.Tappable, Names = { name }, Tap = () => tabs.CurrentPage = tab });
                        }
                        Line("tabs: " + string.Join(" | ", parts));
                    }
                }

                var toolbar = new List<string>();
                foreach (var ti in chain.SelectMany(p => p.ToolbarItems).Distinct())
                {
                    var item = ti;
                    var name = ti.Text ?? (ti.IconImageSource as FileImageSource)?.File ?? "?";
                    toolbar.Add("[" + name + "]" + (ti.IsEnabled ? "" : " (disabled)"));
                    // Toolbar items whose Order is Secondary are listed and tapped here just like
                    // primary ones, with no overflow menu to open first. On Android, such items
                    // sit in that overflow menu.
                    Add(new Item { Kind = Kind.Tappable, Names = { name }, Enabled = ti.IsEnabled, Tap = () => ((IMenuItemController)item).Activate() });
                }
                if (toolbar.Count > 0) Line("toolbar: " + string.Join(" ", toolbar));

                if (menuOpen)
                {
                    // The drawer covers the detail: only the menu's page is read.
                    var menu = chain.Last();
                    Line("--- menu" + (string.IsNullOrEmpty(menu.Title) ? "" : ": " + menu.Title) + " ---");
                    Walk(Content(menu));
                }
                else Walk(Content(Top));

                for (int i = 0; i < popups.Count; i++)
                {
                    active = i == popups.Count - 1;
                    Top = popups[i];
                    Line("--- popup" + (string.IsNullOrEmpty(popups[i].Title) ? ": " + popups[i].GetType().Name : ": " + popups[i].Title) + " ---");
                    Walk(Content(popups[i]));
                }

                foreach (var d in HeadlessPlatform.Dialogs) Line("*** " + d);
            }

            static Element Content(Page page) => page is ContentPage cp ? (Element)cp.Content : page;

#pragma warning disable CS0618
            static bool IsPresented(Page p) => p is MasterDetailPage m ? m.IsPresented : p is FlyoutPage f && f.IsPresented;
            static void SetPresented(Page p, bool value)
            {
                if (p is MasterDetailPage m) m.IsPresented = value;
                else if (p is FlyoutPage f) f.IsPresented = value;
            }
#pragma warning restore CS0618

            void Line(string line) => text.Append(line).Append('\n');

            void Add(Item item)
            {
                item.Active = active;
                item.Names = item.Names.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()).ToList();
                items.Add(item);
                if (item.Line != null) Line(item.Line);
            }

            public Item Find(string name, Func<Item, bool> filter, string what)
            {
                name = (name ?? "").Trim();
                var candidates = Active.Where(filter).ToList();
                var exact = candidates.Where(i => i.Names.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase))).ToList();
                var found = exact.FirstOrDefault(i => !i.Holds) ?? exact.FirstOrDefault();
                if (found != null) return found;
                var partial = candidates.Where(i => i.Names.Any(n => n.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
                if (partial.Count == 1) return partial[0];
                if (partial.Count > 1)
                    throw new HostException($"\"{name}\" matches {partial.Count} {what} items: " + string.Join(", ", partial.Select(i => "\"" + i.Names[0] + "\"")));
                throw new HostException($"no {what} \"{name}\" on screen");
            }

            static string Clean(string s) => s == null ? null : string.Join(" ", s.Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries));

            static string LabelText(Label l) =>
                Clean(l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text);

            static IEnumerable<TapGestureRecognizer> Taps(Element e) =>
                e is View v ? v.GestureRecognizers.OfType<TapGestureRecognizer>() : Enumerable.Empty<TapGestureRecognizer>();

            static Action TapAction(View v)
            {
                var taps = Taps(v).ToList();
                if (taps.Count == 0) return null;
                // Each TapGestureRecognizer on the view fires for a single tap here, whatever its
                // NumberOfTapsRequired. On a device, a recognizer that needs two taps fires only
                // on a double tap.
                return () => { foreach (var t in taps) t.SendTapped(v); };
            }

            static bool Visible(Element e) => !(e is VisualElement v) || v.IsVisible;

            static IEnumerable<Element> Children(Element e)
            {
                var children = ((IElementController)e).LogicalChildren.ToList();
                if (e is Grid)
                    children = children.OrderBy(c => Grid.GetRow(c)).ThenBy(c => Grid.GetColumn(c)).ToList();
                return children;
            }

            static bool Interactive(Element e) =>
                e is Button || e is ImageButton || e is InputView || e is Picker || e is DatePicker || e is TimePicker ||
                e is Switch || e is CheckBox || e is ListView || e is Slider || e is Stepper ||
                (e is View v && Taps(v).Any()) || Children(e).Any(Interactive);

            /// <summary>The texts shown inside an element, in order.</summary>
            static IEnumerable<string> Texts(Element e)
            {
                if (e == null || !Visible(e)) yield break;
                string own = e is Label l ? LabelText(l) : e is Button b ? Clean(b.Text) : e is InputView iv ? Clean(iv is Entry en ? en.Text : iv is Editor ed ? ed.Text : null)
                    : e is Image img && Taps(img).Any() ? ImageName(img.Source) : null;
                if (!string.IsNullOrEmpty(own)) yield return own;
                foreach (var c in Children(e)) foreach (var t in Texts(c)) yield return t;
            }

            static string ImageName(ImageSource source) =>
                source is FileImageSource f ? f.File : source is UriImageSource u ? u.Uri?.ToString() : source != null ? "image" : null;

            void Walk(Element e, string indent = "")
            {
                if (e == null || !Visible(e)) return;
                var view = e as View;
                switch (e)
                {
                    case Label l:
                    {
                        var t = LabelText(l);
                        if (string.IsNullOrEmpty(t)) return;
                        var tap = TapAction(l);
                        Add(new Item { Kind = tap != null ? Kind.Tappable : Kind.Text, Line = indent + (tap != null ? "[tap: " + t + "]" : t), Names = { t }, Tap = tap, Enabled = l.IsEnabled });
                        lastLabel = t;
                        return;
                    }
                    case Button b:
                        Add(new Item { Kind = Kind.Tappable, Line = indent + "[Button: " + Clean(b.Text) + "]" + (b.IsEnabled ? "" : " (disabled)"), Names = { Clean(b.Text) }, Enabled = b.IsEnabled, Tap = () => b.SendClicked() });
                        return;
                    case ImageButton ib:
                    {
                        var name = ImageName(ib.Source) ?? "image";
                        Add(new Item { Kind = Kind.Tappable, Line = indent + "[ImageButton: " + name + "]", Names = { name, Path.GetFileNameWithoutExtension(name) }, Enabled = ib.IsEnabled, Tap = () => ib.SendClicked() });
                        return;
                    }
                    case Entry _:
                    case Editor _:
                    case SearchBar _:
                    {
                        var input = (InputView)e;
                        string placeholder = input is Entry en ? en.Placeholder : input is Editor ed ? ed.Placeholder : ((SearchBar)input).Placeholder;
                        string value = input is Entry en2 ? en2.Text : input is Editor ed2 ? ed2.Text : ((SearchBar)input).Text;
                        if (input is Entry pw && pw.IsPassword && !string.IsNullOrEmpty(value)) value = new string('•', value.Length);
                        var name = !string.IsNullOrEmpty(placeholder) ? placeholder : lastLabel;
                        Add(new Item
                        {
                            Kind = Kind.Input, Line = indent + "[" + input.GetType().Name + " " + (name ?? "") + ": " + (value ?? "") + "]" + (input.IsEnabled && !input.IsReadOnly ? "" : " (read-only)"),
                            Names = { placeholder, lastLabel, Under(placeholder), Under(lastLabel) }, Enabled = input.IsEnabled && !input.IsReadOnly,
                            Set = v => TypeInto(input, v),
                        });
                        return;
                    }
                    case Picker p:
                    {
                        var name = !string.IsNullOrEmpty(p.Title) ? p.Title : lastLabel;
                        var selected = p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "";
                        Add(new Item
                        {
                            Kind = Kind.Picker, Line = indent + "[Picker " + (name ?? "") + ": " + selected + "]  (" + string.Join(" | ", p.Items) + ")",
                            Names = { p.Title, lastLabel }, Enabled = p.IsEnabled,
                            Set = v => p.SelectedIndex = Choose(p.Items, v),
                        });
                        return;
                    }
                    case DatePicker dp:
                        Add(new Item
                        {
                            Kind = Kind.Picker, Line = indent + "[Date " + (lastLabel ?? "") + ": " + dp.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "]",
                            Names = { lastLabel, "date" }, Enabled = dp.IsEnabled,
                            Set = v => dp.Date = DateTime.Parse(v, CultureInfo.InvariantCulture).Date,
                        });
                        return;
                    case TimePicker tp:
                        Add(new Item
                        {
                            Kind = Kind.Picker, Line = indent + "[Time " + (lastLabel ?? "") + ": " + tp.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture) + "]",
                            Names = { lastLabel, "time" }, Enabled = tp.IsEnabled,
                            Set = v => tp.Time = TimeSpan.Parse(v, CultureInfo.InvariantCulture),
                        });
                        return;
                    case Switch sw:
                        Add(new Item { Kind = Kind.Toggle, Line = indent + "[Switch " + (lastLabel ?? "") + ": " + (sw.IsToggled ? "on" : "off") + "]", Names = { lastLabel }, Enabled = sw.IsEnabled, Tap = () => sw.IsToggled = !sw.IsToggled });
                        return;
                    case CheckBox cb:
                        Add(new Item { Kind = Kind.Toggle, Line = indent + "[CheckBox " + (lastLabel ?? "") + ": " + (cb.IsChecked ? "x" : " ") + "]", Names = { lastLabel }, Enabled = cb.IsEnabled, Tap = () => cb.IsChecked = !cb.IsChecked });
                        return;
                    case Slider sl:
                        Add(new Item { Kind = Kind.Picker, Line = indent + "[Slider " + (lastLabel ?? "") + ": " + sl.Value.ToString(CultureInfo.InvariantCulture) + "]", Names = { lastLabel }, Enabled = sl.IsEnabled, Set = v => sl.Value = double.Parse(v, CultureInfo.InvariantCulture) });
                        return;
                    case Stepper st:
                        Add(new Item { Kind = Kind.Picker, Line = indent + "[Stepper " + (lastLabel ?? "") + ": " + st.Value.ToString(CultureInfo.InvariantCulture) + "]", Names = { lastLabel }, Enabled = st.IsEnabled, Set = v => st.Value = double.Parse(v, CultureInfo.InvariantCulture) });
                        return;
                    case ProgressBar pb:
                        Line(indent + "[Progress: " + Math.Round(pb.Progress * 100) + "%]");
                        return;
                    case ActivityIndicator ai:
                        if (ai.IsRunning) Line(indent + "(busy…)");
                        return;
                    case ListView lv:
                        WalkList(lv, indent);
                        return;
                    case Image img:
                    {
                        var tap = TapAction(img);
                        if (tap == null) return;
                        var name = ImageName(img.Source) ?? "image";
                        Add(new Item { Kind = Kind.Tappable, Line = indent + "[tap: " + name + "]", Names = { name, Path.GetFileNameWithoutExtension(name) }, Tap = tap, Enabled = img.IsEnabled });
                        return;
                    }
                }

                if (view != null && Taps(view).Any() && !Children(e).Any(Interactive))
                {
                    // A tappable card of labels/images: one line, found by any of its texts.
                    var texts = Texts(e).ToList();
                    // With no text it is found by its type or its picture's file (an image view of a library, or
                    // one inside it), also after the heading above it: "<heading> > <picture>".
                    var picture = texts.Count > 0 ? null : Picture(e);
                    var item = new Item { Kind = Kind.Tappable, Line = indent + "[tap: " + (texts.Count > 0 ? string.Join(" · ", texts) : picture ?? e.GetType().Name) + "]", Tap = TapAction(view), Enabled = view.IsEnabled };
                    item.Names.AddRange(texts);
                    item.Names.Add(string.Join(" ", texts));
                    if (texts.Count == 0) item.Names.AddRange(new[] { e.GetType().Name, picture, picture == null ? null : Path.GetFileNameWithoutExtension(picture) });
                    if (picture != null && lastLabel != null) item.Names.Add(lastLabel + " > " + Path.GetFileNameWithoutExtension(picture));
                    Add(item);
                    return;
                }

                var children = Children(e).ToList();
                if (children.Count == 0 && view != null && e.GetType().Name == "Map") { Line(indent + MapLine(e)); return; }
                var outer = heading;
                if (view != null && Taps(view).Any())
                {
                    // A tappable card that holds controls is found by its type, its first label (its heading)
                    // or any of its texts; its fields also by "<heading> > <field>".
                    heading = FirstLabel(e);
                    var card = new Item { Kind = Kind.Tappable, Line = indent + "[tap: " + e.GetType().Name + (heading != null ? ": " + heading : "") + "]", Names = { e.GetType().Name, heading }, Tap = TapAction(view), Enabled = view.IsEnabled, Holds = true };
                    card.Names.AddRange(Texts(e));
                    Add(card);
                }
                foreach (var c in children) Walk(c, indent);
                heading = outer;
            }

            string Under(string name) => heading == null || string.IsNullOrEmpty(name) ? null : heading + " > " + name;

            static string Picture(Element e) =>
                ImageName(e.GetType().GetProperty("Source")?.GetValue(e) as ImageSource) ?? Children(e).Where(Visible).Select(Picture).FirstOrDefault(p => p != null);

            static string FirstLabel(Element e) =>
                e is Label l ? LabelText(l) : Children(e).Where(Visible).Select(FirstLabel).FirstOrDefault(t => !string.IsNullOrEmpty(t));

            static string MapLine(Element map)
            {
                var pins = (map.GetType().GetProperty("Pins")?.GetValue(map) as IEnumerable)?.Cast<object>()
                    .Select(p => p.GetType().GetProperty("Label")?.GetValue(p) as string).Where(s => !string.IsNullOrEmpty(s)).ToList();
                return "[Map" + (pins == null || pins.Count == 0 ? "" : ": " + string.Join(", ", pins)) + "]";
            }

            void WalkList(ListView lv, string indent)
            {
                if (lv.Header is View header) Walk(header, indent);
                else if (lv.Header != null) Line(indent + lv.Header);
                var flowItems = lv.GetType().GetProperty("FlowItemsSource")?.GetValue(lv) as IEnumerable;
                var templated = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
                if (flowItems != null) WalkFlow(lv, flowItems, indent);
                else if (lv.IsGroupingEnabled)
                {
                    for (int g = 0; g < ((IReadOnlyList<Cell>)templated).Count; g++)
                    {
                        var group = templated.GetGroup(g);
                        var head = group.HeaderContent;
                        if (head != null) Line(indent + "# " + string.Join(" · ", CellTexts(head)));
                        var rows = (IReadOnlyList<Cell>)group;
                        for (int r = 0; r < rows.Count; r++) Row(lv, g, r, rows[r], indent);
                    }
                }
                else
                {
                    var rows = (IReadOnlyList<Cell>)templated;
                    for (int r = 0; r < rows.Count; r++) Row(lv, -1, r, rows[r], indent);
                }
                if (lv.Footer is View footer) Walk(footer, indent);
                else if (lv.Footer != null) Line(indent + lv.Footer);
            }

            /// <summary>DLToolkit's FlowListView: each flow item through its column template; a tap goes to TapFlowItem.</summary>
            void WalkFlow(ListView lv, IEnumerable flowItems, string indent)
            {
                var template = lv.GetType().GetProperty("FlowColumnTemplate")?.GetValue(lv) as DataTemplate;
                var tap = lv.GetType().GetMethod("TapFlowItem", new[] { typeof(object) });
                int n = 0;
                foreach (var flowItem in flowItems.Cast<object>().ToList())
                {
                    var data = flowItem;
                    n++;
                    var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(data, lv) : template;
                    var texts = new List<string>();
                    if (chosen?.CreateContent() is View view)
                    {
                        view.Parent = lv;
                        view.BindingContext = data;
                        texts.AddRange(Texts(view));
                    }
                    var rowName = texts.Count > 0 ? string.Join(" · ", texts) : data?.ToString() ?? "(item)";
                    var item = new Item { Kind = Kind.Row, Line = indent + "  • " + rowName, Enabled = lv.IsEnabled, Tap = tap == null ? (Action)null : () => tap.Invoke(lv, new[] { data }) };
                    item.Names.AddRange(texts);
                    item.Names.Add(rowName);
                    item.Names.Add("#" + n);
                    Add(item);
                }
            }

            static IEnumerable<string> CellTexts(Cell cell)
            {
                switch (cell)
                {
                    case TextCell tc: return new[] { Clean(tc.Text), Clean(tc.Detail) }.Where(t => !string.IsNullOrEmpty(t));
                    case SwitchCell sc: return new[] { Clean(sc.Text) + ": " + (sc.On ? "on" : "off") };
                    case EntryCell ec: return new[] { Clean(ec.Label) + ": " + ec.Text };
                    case ViewCell vc: return Texts(vc.View).ToList();
                    default: return new[] { cell.BindingContext?.ToString() };
                }
            }

            void Row(ListView lv, int group, int index, Cell cell, string indent)
            {
                var texts = CellTexts(cell).Where(t => !string.IsNullOrEmpty(t)).ToList();
                if (cell is ViewCell vc && vc.View != null && !Visible(vc.View)) return;
                var rowName = texts.Count > 0 ? string.Join(" · ", texts) : cell.BindingContext?.ToString() ?? "(item)";
                var actions = cell.ContextActions.ToList();
                var item = new Item
                {
                    Kind = Kind.Row, Enabled = lv.IsEnabled && cell.IsEnabled,
                    Line = indent + "  • " + rowName + (actions.Count > 0 ? "  {" + string.Join(" | ", actions.Select(a => a.Text)) + "}" : ""),
                    Tap = () => { if (group < 0) lv.NotifyRowTapped(index, cell); else lv.NotifyRowTapped(group, index, cell); },
                };
                item.Names.AddRange(texts);
                item.Names.Add(rowName);
                item.Names.Add(string.Join(" ", texts));
                item.Names.Add("#" + (index + 1));
                Add(item);
                foreach (var a in actions)
                {
                    var action = a;
                    var qualified = new Item { Kind = Kind.Tappable, Enabled = action.IsEnabled, Tap = () => ((IMenuItemController)action).Activate() };
                    qualified.Names.AddRange(texts.Select(t => t + " > " + action.Text));
                    qualified.Names.Add(rowName + " > " + action.Text);
                    qualified.Names.Add(action.Text);
                    Add(qualified);
                }
                if (cell is ViewCell v && v.View != null && Interactive(v.View))
                {
                    // Controls inside the row (buttons, switches, tappable parts) are listed under it.
                    var before = items.Count;
                    var saved = text.Length;
                    Walk(v.View, indent + "      ");
                    // Keep only the interactive lines: the row line already shows the texts.
                    var added = items.Skip(before).ToList();
                    text.Length = saved;
                    items.RemoveRange(before, added.Count);
                    foreach (var x in added.Where(x => x.Kind != Kind.Text)) Add(x);
                }
                else if (cell is SwitchCell sc)
                    Add(new Item { Kind = Kind.Toggle, Names = { sc.Text }, Enabled = sc.IsEnabled, Tap = () => sc.On = !sc.On });
                else if (cell is EntryCell ec)
                    Add(new Item { Kind = Kind.Input, Names = { ec.Label, ec.Placeholder }, Enabled = ec.IsEnabled, Set = t => ec.Text = t });
            }

            static int Choose(IList<string> options, string value)
            {
                value = (value ?? "").Trim();
                for (int i = 0; i < options.Count; i++)
                    if (string.Equals(options[i]?.Trim(), value, StringComparison.OrdinalIgnoreCase)) return i;
                var partial = Enumerable.Range(0, options.Count).Where(i => options[i] != null && options[i].IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                if (partial.Count == 1) return partial[0];
                throw new HostException($"no item \"{value}\" (items: {string.Join(" | ", options)})");
            }

            /// <summary>Focus, text, unfocus: what typing into a field does.</summary>
            static void TypeInto(InputView input, string value)
            {
                SetFocused(input, true);
                switch (input)
                {
                    case Entry en: en.Text = value; break;
                    case Editor ed: ed.Text = value; break;
                    case SearchBar sb: sb.Text = value; break;
                }
                SetFocused(input, false);
                // After every typed value, the Entry raises Completed here, as if the return key
                // had ended the typing. On a device, Entry raises Completed only when the user
                // presses the return key.
                if (input is Entry done) done.SendCompleted();
                else if (input is Editor ed2) ed2.SendCompleted();
            }

            static readonly BindablePropertyKey focusedKey =
                typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) as BindablePropertyKey;

            static void SetFocused(VisualElement v, bool focused)
            {
                if (focusedKey != null) ((IVisualElementController)v).SetValueFromRenderer(focusedKey, focused);
            }
        }
    }
}

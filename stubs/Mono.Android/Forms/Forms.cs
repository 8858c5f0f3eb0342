// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init: instead of Android renderers it
// installs headless platform services. Device.BeginInvokeOnMainThread, timers and the animation
// ticker run on MainLooper; named sizes, native sizes and the device are those of a 411x731,
// density-1 phone; Application.Properties live in $HOME/.isolated-storage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }
        /// <summary>
        /// The activity and bundle are ignored here, while Forms on Android keeps the activity as
        /// its Context.
        /// </summary>
        public static void Init(Android.Content.Context activity, Bundle bundle)
        {
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            // A phone always has its documents folder ($HOME/Documents here); the app keeps its
            // databases there.
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments, System.Environment.SpecialFolderOption.Create);
            if (!IsInitialized) DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
            IsInitialized = true;
        }
    }

    sealed class HeadlessPlatformServices : IPlatformServices
    {
        static readonly HashSet<Timer> timers = new HashSet<Timer>();
        /// <summary>Raised by HeadlessPlatform.Reset: timers of an earlier app stop firing.</summary>
        internal static int Generation;

        public bool IsInvokeRequired => !MainLooper.IsMainThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// This is always Light, where Forms on Android follows the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainLooper.Post(action);
        public Ticker CreateTicker() => new HeadlessTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Only a file URI of an existing file gives a stream here; any other URI, http included,
        /// gives null, where Forms on Android downloads it over HTTP.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            Task.FromResult<Stream>(uri.IsFile && File.Exists(uri.LocalPath) ? File.OpenRead(uri.LocalPath) : null);

        public IIsolatedStorageFile GetUserStoreForApplication() => new HeadlessIsolatedStorage();

        /// <summary>
        /// This prints the URI instead of starting a view intent as Forms on Android does.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[open] " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            int generation = Generation;
            Timer timer = null;
            timer = new Timer(_ => MainLooper.Post(() =>
            {
                bool again = false;
                // Once HeadlessPlatform.Reset raises Generation, the callback is skipped and the
                // timer disposed, unlike Device.StartTimer on Android, which keeps firing while
                // the callback returns true.
                try { again = generation == Generation && callback(); }
                finally
                {
                    if (again) timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else { lock (timers) timers.Remove(timer); timer.Dispose(); }
                }
            }));
            lock (timers) timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Android.App.ActivityThread.FinishAll();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Sizes are estimated here, not measured by a native view: 8 per character plus 16
            // wide, so "Save" gives 48, and text wider than the constraint wraps, multiplying the
            // height.
            string text = view is Label l ? (l.Text ?? l.FormattedText?.ToString())
                : view is Button b ? b.Text : view is Entry e ? (e.Text ?? e.Placeholder) : null;
            double width = text == null ? 40 : 8 * text.Length + 16, height = view is Label ? 20 : 40;
            if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && width > widthConstraint)
            {
                height *= Math.Ceiling(width / widthConstraint);
                width = widthConstraint;
            }
            return new SizeRequest(new Size(width, height), new Size(Math.Min(width, 40), height));
        }
    }

    /// <summary>Animation frames every 16 ms, delivered on the main thread.</summary>
    sealed class HeadlessTicker : Ticker
    {
        Timer timer;
        int pending;

        protected override void EnableTimer()
        {
            if (timer != null) return;
            timer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref pending, 1) == 0)
                    MainLooper.Post(() => { pending = 0; if (timer != null) SendSignals(-1); });
            }, null, 0, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    sealed class HeadlessDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(411, 731);
        public override Size ScaledScreenSize => new Size(411, 731);
        public override double ScalingFactor => 1;
    }

    /// <summary>The platform's text styles (Device.Styles.*).</summary>
    sealed class HeadlessSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            Style style(double size) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
            return new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = style(24),
                [Device.Styles.SubtitleStyleKey] = style(16),
                [Device.Styles.BodyStyleKey] = style(14),
                [Device.Styles.CaptionStyleKey] = style(12),
                [Device.Styles.ListItemTextStyleKey] = style(16),
                [Device.Styles.ListItemDetailTextStyleKey] = style(14),
            };
        }
    }

    /// <summary>The app's isolated storage: a folder under $HOME.</summary>
    sealed class HeadlessIsolatedStorage : IIsolatedStorageFile
    {
        static string Root
        {
            get
            {
                var root = Path.Combine(Android.OS.Environment.Home, ".isolated-storage");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        static string Full(string path) => Path.Combine(Root, path.TrimStart('/'));

        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult((DateTimeOffset)File.GetLastWriteTime(Full(path)));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}

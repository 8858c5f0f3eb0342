// Stand-in for Android.Content (Context, Intent), Android.Content.PM (PackageManager) and
// Android.Content.Res (Resources).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content
{
    public abstract class Context
    {
        /// <summary>The app's package is the assembly that holds its activities.</summary>
        internal Assembly AppAssembly => Android.App.ActivityThread.AppAssembly ?? GetType().Assembly;
        public virtual PM.PackageManager PackageManager => new PM.PackageManager(AppAssembly);
        public virtual string PackageName => AppAssembly.GetName().Name;
        public virtual Res.Resources Resources { get; } = new Res.Resources();
        public virtual void StartActivity(Intent intent) => Android.App.ActivityThread.Start(intent);
    }

    public class Intent
    {
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        /// <summary>
        /// The context is ignored in this stub, so the intent keeps only the activity type; Android
        /// builds the intent's component from the context's package and the class.
        /// </summary>
        public Intent(Context packageContext, Type type) { ActivityType = type; }
        public Intent(string action) { Action = action; }

        public string Action { get; }
        /// <summary>The activity class an explicit intent names; null for an action intent.</summary>
        public Type ActivityType { get; }
        public string Type { get; private set; }
        public IDictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent PutParcelableArrayListExtra(string name, IList<Android.OS.IParcelable> value)
        {
            Extras[name] = value.ToList();
            return this;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras[ExtraIntent] = target;
            chooser.Extras[ExtraTitle] = title;
            return chooser;
        }

        public override string ToString() =>
            (Action ?? ActivityType?.FullName) + (Type != null ? " type=" + Type : "") +
            string.Concat(Extras.Select(e => " " + e.Key.Replace("android.intent.extra.", "").ToLowerInvariant() + "=" +
                (e.Value is System.Collections.IEnumerable list && !(e.Value is string)
                    ? "[" + string.Join(", ", list.Cast<object>()) + "]"
                    : e.Value is Intent inner ? "{" + inner + "}" : e.Value)));
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags { Activities = 1, MetaData = 128 }

    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges
    {
        Locale = 0x4, Keyboard = 0x10, KeyboardHidden = 0x20, Navigation = 0x40, Orientation = 0x80,
        ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000
    }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, Sensor = 4 }

    public class PackageManager
    {
        readonly Assembly app;
        internal PackageManager(Assembly app) { this.app = app; }

        /// <summary>
        /// VersionName: android:versionName of the AndroidManifest.xml that the app assembly
        /// embeds, as a phone reads it from the APK's manifest; null without one.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // In this stub, packageName is only copied into the result and flags are ignored, so
            // any name, even one that is not installed, returns this app's version. Android throws
            // PackageManager.NameNotFoundException for a package that is not installed.
            using (var manifest = app.GetManifestResourceStream("AndroidManifest.xml"))
            {
                var version = manifest == null ? null : (string)XDocument.Load(manifest).Root.Attribute(XName.Get("versionName", "http://schemas.android.com/apk/res/android"));
                return new PackageInfo { PackageName = packageName, VersionName = version };
            }
        }
    }

    public class PackageInfo
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

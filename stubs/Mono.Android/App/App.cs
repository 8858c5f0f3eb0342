// Stand-in for Android.App: Activity (with its lifecycle), ActivityAttribute, Application.Context,
// and ActivityThread, the part of Android that creates activities and drives their lifecycle on
// the main thread (MainLooper). Hosts use ActivityThread.Launch to start the launcher activity.
// Also Plugin.CurrentActivity (CrossCurrentActivity), at the end of this file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Activity : Context
    {
        readonly Android.Views.View content;
        public Activity() { content = new Android.Widget.FrameLayout(this); }

        public Intent Intent { get; internal set; }
        public Android.Views.Window Window { get; } = new Android.Views.Window();
        public bool IsFinishing { get; internal set; }
        internal bool Resumed, Started;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }

        /// <summary>The hardware Back key; by default it closes the activity.</summary>
        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [GeneratedEnum] Android.Content.PM.Permission[] grantResults) { }

        public Android.Views.View FindViewById(int id) => id == Android.Resource.Id.Content ? content : null;

        public virtual void Finish() => ActivityThread.Finish(this);

        internal void Create(Bundle b) => OnCreate(b);
        internal void Start() { Started = true; OnStart(); }
        internal void Resume() { Resumed = true; OnResume(); }
        internal void Pause() { Resumed = false; OnPause(); }
        internal void Stop() { Started = false; OnStop(); }
        internal void Destroy() => OnDestroy();
    }

    public class Application : Context
    {
        static Application app;
        /// <summary>The application context.</summary>
        public static Context Context => app ?? (app = new Application());
    }

    public static class ActivityThread
    {
        static readonly List<Activity> stack = new List<Activity>();
        static readonly List<Intent> sent = new List<Intent>();

        /// <summary>The assembly of the first activity launched: the app's package.</summary>
        public static Assembly AppAssembly { get; private set; }

        /// <summary>Live (not finished) activities, bottom to top.</summary>
        public static IReadOnlyList<Activity> Activities { get { lock (stack) return stack.ToArray(); } }

        /// <summary>The activity on top, or null once all are finished.</summary>
        public static Activity Current { get { lock (stack) return stack.LastOrDefault(); } }

        /// <summary>Intents that no activity of the app handles (share/chooser): the system's share sheet.</summary>
        public static IReadOnlyList<Intent> SentIntents { get { lock (sent) return sent.ToArray(); } }

        public static event Action<Intent> IntentSent;

        /// <summary>Finds the [Activity(MainLauncher = true)] class of an assembly.</summary>
        public static Type FindMainLauncher(Assembly assembly) =>
            assembly.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) &&
                t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
            ?? throw new InvalidOperationException("no [Activity(MainLauncher = true)] in " + assembly.GetName().Name);

        /// <summary>Creates the activity on the main thread and runs OnCreate, OnStart, OnResume.</summary>
        public static Activity Launch(Type activityType, Intent intent = null) => MainLooper.Invoke(() =>
        {
            if (AppAssembly == null) AppAssembly = activityType.Assembly;
            var activity = (Activity)Activator.CreateInstance(activityType);
            activity.Intent = intent ?? new Intent(Application.Context, activityType);
            var previous = Current;
            lock (stack) stack.Add(activity);
            if (previous != null && previous.Resumed) previous.Pause();
            activity.Create(null);
            if (activity.IsFinishing) return activity;
            activity.Start();
            activity.Resume();
            Plugin.CurrentActivity.CrossCurrentActivity.Resumed(activity);
            if (previous != null && previous.Started && !previous.IsFinishing) previous.Stop();
            return activity;
        });

        /// <summary>Context.StartActivity: an explicit intent starts its activity once the caller
        /// returns to the loop; any other intent goes to the stand-in share sheet, which prints it.</summary>
        public static void Start(Intent intent)
        {
            if (intent.ActivityType != null) { MainLooper.Post(() => Launch(intent.ActivityType, intent)); return; }
            lock (sent) sent.Add(intent);
            Console.WriteLine("[share] " + intent);
            IntentSent?.Invoke(intent);
        }

        /// <summary>Activity.Finish: the activity leaves the stack; its teardown runs from the loop.</summary>
        public static void Finish(Activity activity)
        {
            if (activity.IsFinishing) return;
            activity.IsFinishing = true;
            MainLooper.Post(() =>
            {
                bool wasTop = Current == activity;
                lock (stack) stack.Remove(activity);
                if (activity.Resumed) activity.Pause();
                if (activity.Started) activity.Stop();
                activity.Destroy();
                var top = Current;
                if (wasTop && top != null && !top.Resumed)
                {
                    if (!top.Started) top.Start();
                    top.Resume();
                    Plugin.CurrentActivity.CrossCurrentActivity.Resumed(top);
                }
            });
        }

        /// <summary>Finishes every activity (the app closes); hosts also use it between runs.</summary>
        public static void FinishAll()
        {
            foreach (var a in Activities.Reverse()) Finish(a);
        }
    }
}

namespace Plugin.CurrentActivity
{
    // Stand-in for Plugin.CurrentActivity: the activity that is in front.
    public interface ICurrentActivity
    {
        Android.App.Activity Activity { get; set; }
        void Init(Android.App.Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new Implementation();
        static bool tracking;

        internal static void Resumed(Android.App.Activity activity) { if (tracking) Current.Activity = activity; }

        sealed class Implementation : ICurrentActivity
        {
            public Android.App.Activity Activity { get; set; }
            /// <summary>Sets the activity and, from now on, follows whichever activity resumes.</summary>
            public void Init(Android.App.Activity activity, Bundle bundle) { Activity = activity; tracking = true; }
        }
    }
}

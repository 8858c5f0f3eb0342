// Stands in for Microsoft.AppCenter, Microsoft.AppCenter.Crashes and Microsoft.AppCenter.Analytics:
// nothing is sent anywhere; starting and each tracked error are written to stderr.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        internal static readonly HashSet<Type> Started = new HashSet<Type>();

        /// <summary>Starts the listed services (App Center keys are ignored: there is no service here).</summary>
        public static void Start(string appSecret, params Type[] services)
        {
            lock (Started) foreach (var s in services ?? Array.Empty<Type>()) Started.Add(s);
            Console.Error.WriteLine($"[AppCenter] started: {string.Join(", ", (services ?? Array.Empty<Type>()).Select(s => s.Name))}");
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>The analytics service; only named in AppCenter.Start.</summary>
    public static class Analytics { }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>Reports a handled exception (with its properties) on stderr.</summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            bool started;
            lock (AppCenter.Started) started = AppCenter.Started.Contains(typeof(Crashes));
            var props = properties == null || properties.Count == 0 ? "" :
                " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
            Console.Error.WriteLine($"[Crashes]{(started ? "" : " (Crashes not started)")} {exception}{props}");
        }
    }
}

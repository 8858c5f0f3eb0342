using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ralvitra.Tests
{
    /// <summary>
    /// Points HOME, and so the app's documents folder ($HOME/Documents, which exists on a
    /// phone), at a fresh folder for one test.
    /// </summary>
    public sealed class TempHome : IDisposable
    {
        private readonly string previous = Environment.GetEnvironmentVariable("HOME");

        public string Path { get; } = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ralvitra-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Until then a stopped app's device service loop (it wakes every 6 s) may still run its
        /// last tick, which opens the databases under whatever HOME is set then.
        /// </summary>
        public static DateTime QuietAfter { get; set; }

        public TempHome()
        {
            var wait = QuietAfter - DateTime.UtcNow;
            if (wait > TimeSpan.Zero)
            {
                System.Threading.Thread.Sleep(wait);
            }
            Environment.SetEnvironmentVariable("HOME", Path);
            Directory.CreateDirectory(System.IO.Path.Combine(Path, "Documents"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", previous);
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}

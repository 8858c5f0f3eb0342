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

        public TempHome()
        {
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

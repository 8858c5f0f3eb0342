// Stand-in for Android.OS: Bundle, IParcelable, ParcelUuid and Environment (external storage).
using System;
using System.IO;

namespace Android.OS
{
    /// <summary>Saved instance state; a headless start never restores any, so it only keeps values.</summary>
    public class Bundle { }

    public interface IParcelable { }

    public class ParcelUuid : IParcelable
    {
        public ParcelUuid(Java.Util.UUID uuid) { Uuid = uuid; }
        public Java.Util.UUID Uuid { get; }
    }

    public static class Environment
    {
        public static string DirectoryDownloads => "Download";

        /// <summary>$HOME/storage, with its Download folder, as on a phone's shared storage.</summary>
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var root = Path.Combine(Home, "storage");
                Directory.CreateDirectory(Path.Combine(root, DirectoryDownloads));
                return new Java.IO.File(root);
            }
        }

        internal static string Home =>
            System.Environment.GetEnvironmentVariable("HOME") is string h && h.Length > 0
                ? h : System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
    }
}

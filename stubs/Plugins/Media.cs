// Stands in for Plugin.Media (+ .Abstractions): the camera "takes" a photo by writing a small blank
// JPEG to $HOME/Pictures/<options.Directory>/<options.Name or IMG_<time>.jpg>.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using SkiaSharp;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        /// <summary>Sub-folder of the pictures folder that the photo is stored in.</summary>
        public string Directory { get; set; }
        /// <summary>File name of the photo; a time-stamped name when empty.</summary>
        public string Name { get; set; }
    }

    public sealed class MediaFile : IDisposable
    {
        private bool disposed;
        public MediaFile(string path) { Path = path; }
        public string Path { get; }

        public Stream GetStream()
        {
            if (disposed) throw new ObjectDisposedException(nameof(MediaFile));
            return File.OpenRead(Path);
        }

        /// <summary>Releases the media file; the photo itself stays on disk.</summary>
        public void Dispose() => disposed = true;
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public sealed class MediaImplementation
    {
        public Task<bool> Initialize() => Task.FromResult(true);
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            options ??= new StoreCameraMediaOptions();
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var folder = Path.Combine(string.IsNullOrEmpty(home) ? Path.GetTempPath() : home, "Pictures",
                (options.Directory ?? "").Trim('/', '\\'));
            Directory.CreateDirectory(folder);

            var name = Path.GetFileName(options.Name ?? "");
            if (string.IsNullOrWhiteSpace(name)) name = $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}.jpg";
            if (!name.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)) name += ".jpg";
            var path = Path.Combine(folder, name);
            for (var n = 1; File.Exists(path); n++)
                path = Path.Combine(folder, $"{Path.GetFileNameWithoutExtension(name)}_{n}.jpg");

            using (var bitmap = new SKBitmap(640, 480))
            {
                bitmap.Erase(new SKColor(0xE0, 0xE0, 0xE0));
                using var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 80);
                using var file = File.Create(path);
                data.SaveTo(file);
            }
            return Task.FromResult(new MediaFile(path));
        }
    }
}

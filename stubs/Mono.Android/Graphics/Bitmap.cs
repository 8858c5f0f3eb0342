// Stand-in for Android.Graphics.Bitmap / BitmapFactory: decoding, scaling and JPEG/PNG/WebP
// encoding are done for real by SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap : IDisposable
    {
        internal readonly SKBitmap Sk;
        internal Bitmap(SKBitmap sk) { Sk = sk; }

        public enum CompressFormat { Jpeg, Png, Webp }

        public int Width => Sk.Width;
        public int Height => Sk.Height;

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            // Non-positive sizes throw System.ArgumentException here, while on Android the call
            // fails with Java's IllegalArgumentException.
            if (dstWidth <= 0 || dstHeight <= 0) throw new ArgumentException("width and height must be > 0");
            var sampling = new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest);
            return new Bitmap(src.Sk.Resize(new SKImageInfo(dstWidth, dstHeight, src.Sk.ColorType, src.Sk.AlphaType), sampling));
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var f = format == CompressFormat.Png ? SKEncodedImageFormat.Png
                : format == CompressFormat.Webp ? SKEncodedImageFormat.Webp : SKEncodedImageFormat.Jpeg;
            return Sk.Encode(stream, f, quality);
        }

        public void Dispose() => Sk.Dispose();
    }

    public static class BitmapFactory
    {
        /// <summary>Null when the bytes are no image, as on Android.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            using (var skData = SKData.CreateCopy(new ReadOnlySpan<byte>(data, offset, length)))
            using (var codec = SKCodec.Create(skData))
            {
                var sk = codec == null ? null : SKBitmap.Decode(codec);
                return sk == null ? null : new Bitmap(sk);
            }
        }
    }
}

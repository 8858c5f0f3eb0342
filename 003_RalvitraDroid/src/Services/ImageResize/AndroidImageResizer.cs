/*
 * Resizes encoded image bytes on Android by decoding them into a Bitmap, scaling it, and encoding
 * the result as JPEG at quality 100. The four methods differ only in how they pick the target
 * size: an explicit width and height, a scale factor, or a target height or width that keeps the
 * aspect ratio. Each result is wrapped in Task.FromResult, so decoding, scaling and encoding all
 * run synchronously on the calling thread.
 */
using System;
using System.Threading.Tasks;
using Android.Graphics;
using Ralvitra.Services.ImageResize;

namespace Ralvitra.Droid.Services.ImageResize
{
    public class AndroidImageResizer : IImageResizer
    {
        public async Task<byte[]> ResizeImage(byte[] imageData, float width, float height)
        {
            // Both sizes are truncated to int and used as given, so the aspect ratio is not kept.
            // Passing false turns off filtering when scaling.
            Bitmap bmp = Bitmap.CreateScaledBitmap(BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length), (int)width, (int)height, false);
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                // JPEG has no alpha channel, so any transparency in the source is lost.
                bmp.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                return await Task.FromResult(ms.ToArray());
            }
        }

        public async Task<byte[]> ResizeImage(byte[] imageData, double percentage)
        {
            //Load the bitmap
            Bitmap bitmap = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

            //Calculate the new size based on the percentage
            int width = (int)(bitmap.Width * percentage);
            // The percentage is used as a multiplier, so 0.5 turns an 800x600 image into 400x300.
            int height = (int)(bitmap.Height * percentage);

            Bitmap bmp = Bitmap.CreateScaledBitmap(bitmap, width, height, false);
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                bmp.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                return await Task.FromResult(ms.ToArray());
            }
        }

        public async Task<byte[]> ResizeImageMaxHeight(byte[] imageData, float h)
        {
            //Load the bitmap
            Bitmap bitmap = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

            float oldHeigth = bitmap.Height;
            // oldHeigth is a float, so this divides as a float. For example, h = 300 on an
            // 800x1200 image gives a factor of 0.25 and an output of 200x300.
            float factor = h / oldHeigth;
            int width = (int)(bitmap.Width * factor);
            int height = (int)(bitmap.Height * factor);

            Bitmap bmp = Bitmap.CreateScaledBitmap(bitmap, width, height, false);
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                bmp.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                return await Task.FromResult(ms.ToArray());
            }
        }

        public async Task<byte[]> ResizeImageMaxWidth(byte[] imageData, float w)
        {
            //Load the bitmap
            Bitmap bitmap = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

            float oldWidth = bitmap.Width;
            // With w = 400 on a 1600x900 image, the factor is 0.25 and the output is 400x225,
            // truncated toward zero.
            float factor = w / oldWidth;
            int width = (int)(bitmap.Width * factor);
            int height = (int)(bitmap.Height * factor);

            Bitmap bmp = Bitmap.CreateScaledBitmap(bitmap, width, height, false);
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                bmp.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                return await Task.FromResult(ms.ToArray());
            }
        }
    }
}

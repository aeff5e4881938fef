/*
 * Decodes the image bytes, shrinks both sides by one factor so they fit the box, and re-encodes
 * the result as JPEG at quality 90. Images already small enough keep their size but are still
 * re-encoded. The work runs synchronously, and the result is handed back as an already completed
 * Task.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using peltanix.Droid.Services;
using peltanix.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(ResizeImageDroid))]

namespace peltanix.Droid.Services
{
    /// <summary>
    /// Scales an image down to fit width x height, keeping its proportions, as JPEG.
    /// </summary>
    public class ResizeImageDroid : IResizeImage
    {
        public Task<byte[]> ResizeImageAsync(byte[] imageData, int width, int height)
        {
            using (var original = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length))
            {
                // Example: 4000 x 3000 into 200 x 200 gives min(0.05, 0.0667) = 0.05, so the
                // result is 200 x 150. The outer Math.Min with 1 prevents enlarging.
                float scale = Math.Min(1f, Math.Min((float)width / original.Width, (float)height / original.Height));
                // Math.Max(1, …) keeps a very thin image from getting a zero side after
                // truncation.
                using (var resized = Bitmap.CreateScaledBitmap(original, Math.Max(1, (int)(original.Width * scale)), Math.Max(1, (int)(original.Height * scale)), true))
                using (var jpeg = new MemoryStream())
                {
                    resized.Compress(Bitmap.CompressFormat.Jpeg, 90, jpeg);
                    return Task.FromResult(jpeg.ToArray());
                }
            }
        }
    }
}

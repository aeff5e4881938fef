// Stand-in for Android.Graphics.Bitmap: the pixels are a SkiaSharp SKBitmap; Compress encodes with SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>
    /// Width and Height throw once the bitmap is recycled, unlike Android, which logs a warning and
    /// still returns the stored size; and disposing this wrapper recycles the pixels, whereas
    /// disposing a Xamarin.Android Java object only releases its handle.
    /// </summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        private SKBitmap _pixels;

        internal Bitmap(SKBitmap pixels)
        {
            _pixels = pixels;
        }

        internal SKBitmap Pixels => _pixels ?? throw new InvalidOperationException("Can't use a recycled bitmap");

        public int Width => Pixels.Width;

        public int Height => Pixels.Height;

        public bool IsRecycled => _pixels == null;

        /// <summary>A new bitmap, all pixels transparent.</summary>
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            var pixels = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
            pixels.Erase(SKColors.Transparent);
            return new Bitmap(pixels);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
            return new Bitmap(src.Pixels.Resize(src.Pixels.Info.WithSize(dstWidth, dstHeight), sampling));
        }

        /// <summary>Writes the bitmap to the stream as JPEG or PNG; quality 0-100 applies to JPEG.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var image = SKImage.FromBitmap(Pixels))
            using (var data = image.Encode(format.Format, quality))
            {
                if (data == null)
                    return false;
                data.SaveTo(stream);
                return true;
            }
        }

        public void Recycle()
        {
            _pixels?.Dispose();
            _pixels = null;
        }

        protected override void Dispose(bool disposing)
        {
            Recycle();
        }

        public sealed class Config
        {
            private Config()
            {
            }

            public static Config Argb8888 { get; } = new Config();
        }

        public sealed class CompressFormat
        {
            private CompressFormat(SKEncodedImageFormat format)
            {
                Format = format;
            }

            internal SKEncodedImageFormat Format { get; }

            public static CompressFormat Jpeg { get; } = new CompressFormat(SKEncodedImageFormat.Jpeg);
            public static CompressFormat Png { get; } = new CompressFormat(SKEncodedImageFormat.Png);
        }
    }
}

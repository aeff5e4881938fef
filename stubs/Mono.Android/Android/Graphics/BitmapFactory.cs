// Stand-in for Android.Graphics.BitmapFactory: decodes image bytes with SkiaSharp.
using System;
using SkiaSharp;

namespace Android.Graphics
{
    public static class BitmapFactory
    {
        /// <summary>The decoded bitmap, or null when the bytes are no image.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            using (var bytes = SKData.CreateCopy(new ReadOnlySpan<byte>(data, offset, length)))
            using (var codec = SKCodec.Create(bytes))
            {
                if (codec == null)
                    return null;
                var pixels = SKBitmap.Decode(codec);
                return pixels == null ? null : new Bitmap(pixels);
            }
        }
    }
}

// Stand-in for Android.Graphics.Canvas: draws into a Bitmap through a SkiaSharp SKCanvas.
using SkiaSharp;

namespace Android.Graphics
{
    public class Canvas : Java.Lang.Object
    {
        private readonly SKCanvas _canvas;

        public Canvas(Bitmap bitmap)
        {
            _canvas = new SKCanvas(bitmap.Pixels);
        }

        public void DrawColor(Color color)
        {
            _canvas.DrawColor(color.ToSK(), SKBlendMode.SrcOver);
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
            _canvas.DrawLine(startX, startY, stopX, stopY, paint.Native);
        }

        public void DrawPath(Path path, Paint paint)
        {
            using (var skPath = path.Snapshot())
                _canvas.DrawPath(skPath, paint.Native);
        }

        protected override void Dispose(bool disposing)
        {
            _canvas.Dispose();
        }
    }
}

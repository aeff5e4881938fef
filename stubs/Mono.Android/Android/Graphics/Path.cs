// Stand-in for Android.Graphics.Path: lines and curves built with a SkiaSharp SKPathBuilder.
using SkiaSharp;

namespace Android.Graphics
{
    public class Path : Java.Lang.Object
    {
        private readonly SKPathBuilder _builder = new SKPathBuilder();
        private bool _empty = true;

        /// <summary>True while the path has no line or curve (a MoveTo alone leaves it empty, as on Android).</summary>
        public bool IsEmpty => _empty;

        public void MoveTo(float x, float y)
        {
            _builder.MoveTo(x, y);
        }

        public void LineTo(float x, float y)
        {
            _builder.LineTo(x, y);
            _empty = false;
        }

        public void QuadTo(float x1, float y1, float x2, float y2)
        {
            _builder.QuadTo(x1, y1, x2, y2);
            _empty = false;
        }

        public void Reset()
        {
            _builder.Reset();
            _empty = true;
        }

        /// <summary>The path as built so far, for drawing.</summary>
        internal SKPath Snapshot() => _builder.Snapshot();

        protected override void Dispose(bool disposing)
        {
            _builder.Dispose();
        }
    }
}

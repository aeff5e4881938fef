// Stand-in for Android.Graphics.Paint: colour, stroke and style, kept in a SkiaSharp SKPaint.
// Android's defaults: black, fill, hairline, no anti-aliasing.
using SkiaSharp;

namespace Android.Graphics
{
    public class Paint : Java.Lang.Object
    {
        internal SKPaint Native { get; } = new SKPaint { Color = SKColors.Black, Style = SKPaintStyle.Fill, IsAntialias = false };

        public Color Color
        {
            get => Color.FromSK(Native.Color);
            set => Native.Color = value.ToSK();
        }

        public float StrokeWidth
        {
            get => Native.StrokeWidth;
            set => Native.StrokeWidth = value;
        }

        public bool AntiAlias
        {
            get => Native.IsAntialias;
            set => Native.IsAntialias = value;
        }

        private Cap _strokeCap = Cap.Butt;
        private Join _strokeJoin = Join.Miter;

        public Cap StrokeCap
        {
            get => _strokeCap;
            set
            {
                _strokeCap = value;
                Native.StrokeCap = value.Native;
            }
        }

        public Join StrokeJoin
        {
            get => _strokeJoin;
            set
            {
                _strokeJoin = value;
                Native.StrokeJoin = value.Native;
            }
        }

        public void SetStyle(Style style)
        {
            Native.Style = style.Native;
        }

        protected override void Dispose(bool disposing)
        {
            Native.Dispose();
        }

        public sealed class Style
        {
            private Style(SKPaintStyle native) { Native = native; }
            internal SKPaintStyle Native { get; }
            public static Style Fill { get; } = new Style(SKPaintStyle.Fill);
            public static Style Stroke { get; } = new Style(SKPaintStyle.Stroke);
            public static Style FillAndStroke { get; } = new Style(SKPaintStyle.StrokeAndFill);
        }

        public sealed class Cap
        {
            private Cap(SKStrokeCap native) { Native = native; }
            internal SKStrokeCap Native { get; }
            public static Cap Butt { get; } = new Cap(SKStrokeCap.Butt);
            public static Cap Round { get; } = new Cap(SKStrokeCap.Round);
            public static Cap Square { get; } = new Cap(SKStrokeCap.Square);
        }

        public sealed class Join
        {
            private Join(SKStrokeJoin native) { Native = native; }
            internal SKStrokeJoin Native { get; }
            public static Join Miter { get; } = new Join(SKStrokeJoin.Miter);
            public static Join Round { get; } = new Join(SKStrokeJoin.Round);
            public static Join Bevel { get; } = new Join(SKStrokeJoin.Bevel);
        }
    }
}

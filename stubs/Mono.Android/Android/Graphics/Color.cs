// Stand-in for Android.Graphics.Color: an ARGB colour value.
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Transparent => new Color(0, 0, 0, 0);

        internal SKColor ToSK() => new SKColor(R, G, B, A);

        internal static Color FromSK(SKColor c) => new Color(c.Red, c.Green, c.Blue, c.Alpha);
    }
}

/*
 * A finger-drawn signature canvas. Each touch-down starts a new Path in a list, each move extends
 * that path, and lifting the finger ends it. GetIsBlank reports whether any stroke exists.
 * GetImage replays every stroke onto a fresh white bitmap of the view's size and returns it as a
 * PNG stream positioned at its start.
 */
using System.Collections.Generic;
using Stream = System.IO.Stream;
using MemoryStream = System.IO.MemoryStream;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace peltanix.Droid.Controls
{
    /// <summary>
    /// The native signature pad: records the strokes drawn with the finger and hands them out as a
    /// PNG on a white background (none while nothing was drawn).
    /// </summary>
    public class SignaturePadView : View
    {
        // Size of the image while the view has not been laid out yet.
        private const int DefaultWidth = 800;
        private const int DefaultHeight = 300;

        private readonly List<Path> _strokes = new List<Path>();
        private readonly Paint _paint = new Paint { Color = Color.Black, StrokeWidth = 4, AntiAlias = true };
        private Path _currentStroke;

        public SignaturePadView(Context context) : base(context)
        {
            _paint.SetStyle(Paint.Style.Stroke);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    _currentStroke = new Path();
                    _currentStroke.MoveTo(e.GetX(), e.GetY());
                    // Added at once, so a tap without movement already counts as a stroke and
                    // makes the pad non-blank.
                    _strokes.Add(_currentStroke);
                    break;
                case MotionEventActions.Move:
                    // A move that arrives without a preceding touch-down finds no current stroke
                    // and is ignored.
                    _currentStroke?.LineTo(e.GetX(), e.GetY());
                    break;
                case MotionEventActions.Up:
                    _currentStroke = null;
                    break;
            }
            Invalidate();
            return true;
        }

        public bool GetIsBlank()
        {
            return _strokes.Count == 0;
        }

        public Stream GetImage()
        {
            if (GetIsBlank())
                return null;
            // Falls back to 800 x 300 when the view has no size yet, for example before layout.
            using (var bitmap = Bitmap.CreateBitmap(Width > 0 ? Width : DefaultWidth, Height > 0 ? Height : DefaultHeight, Bitmap.Config.Argb8888))
            {
                var canvas = new Canvas(bitmap);
                canvas.DrawColor(Color.White);
                foreach (var stroke in _strokes)
                {
                    canvas.DrawPath(stroke, _paint);
                }
                var png = new MemoryStream();
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, png);
                // Rewound so the caller reads the PNG from its first byte; the caller owns the
                // stream and disposes it.
                png.Position = 0;
                return png;
            }
        }
    }
}

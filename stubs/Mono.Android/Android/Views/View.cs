// Stand-in for Android.Views.View: a view with a context, a size set by Layout, and touch input.
// Nothing is on screen, so Invalidate has nothing to redraw.
using Android.Content;
using Android.Util;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        public Context Context { get; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>Places the view (in pixels); calls OnSizeChanged when its size changes.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            int oldWidth = Width, oldHeight = Height;
            Width = r - l;
            Height = b - t;
            if (Width != oldWidth || Height != oldHeight)
                OnSizeChanged(Width, Height, oldWidth, oldHeight);
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        public void Invalidate()
        {
        }
    }
}

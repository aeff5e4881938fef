// Stand-in for Android.Views.MotionEvent: one touch point with its action (values as in Android).
namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }

    public enum MetaKeyStates
    {
        None = 0
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        private float _x;
        private float _y;

        private MotionEvent()
        {
        }

        public MotionEventActions Action { get; private set; }

        public long DownTime { get; private set; }

        public long EventTime { get; private set; }

        public float GetX() => _x;

        public float GetY() => _y;

        /// <summary>Creates a touch event, as the OS (or a test in its place) does.</summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState)
        {
            return new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, _x = x, _y = y };
        }
    }
}

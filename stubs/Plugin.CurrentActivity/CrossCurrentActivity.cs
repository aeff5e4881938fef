// Stand-in for the Plugin.CurrentActivity package: CrossCurrentActivity.Current.Activity is the activity
// given to Init (there is one activity and no activity lifecycle to follow here).
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public Activity Activity { get; private set; }

        public void Init(Activity activity, Bundle bundle)
        {
            Activity = activity;
        }
    }
}

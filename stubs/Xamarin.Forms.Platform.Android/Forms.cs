// Stand-in for Xamarin.Forms.Forms of the Android platform: Init sets up the headless platform.
using Android.Content;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            HeadlessPlatform.Init(activity);
            IsInitialized = true;
        }
    }
}

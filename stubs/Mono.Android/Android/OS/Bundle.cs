// Stand-in for Android.OS.Bundle: the saved instance state, always empty here.
namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }
}

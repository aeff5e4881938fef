// Stand-in for Android.Runtime.ResourceIdManager, called by the generated Resource designers; there are no
// library resources here whose ids would need updating.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

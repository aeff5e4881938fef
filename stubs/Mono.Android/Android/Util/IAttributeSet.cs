// Stand-in for Android.Util.IAttributeSet: the XML attributes of an inflated view (views are never inflated here).
namespace Android.Util
{
    public interface IAttributeSet
    {
    }
}

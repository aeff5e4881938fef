using Xamarin.Forms;

namespace peltanix
{
    /// <summary>
    /// List cell of the allowance lists; a plain ViewCell holding one view.
    /// </summary>
    public class CustomViewCell : ViewCell
    {
    }
}

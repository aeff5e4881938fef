using Xamarin.Forms;

namespace peltanix.Controls
{
    /// <summary>
    /// Entry for quantities and prices; the platform renderer gives it a decimal number keyboard.
    /// </summary>
    public class NumericEntry : Entry
    {
    }
}

/*
 * Page code-behind that only builds its XAML-declared layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views
{
    public partial class ZeiteintragZulagenPage : BasePage
    {
        public ZeiteintragZulagenPage()
        {
            // Creates the XAML-defined controls for this page.
            InitializeComponent();
        }
    }
}

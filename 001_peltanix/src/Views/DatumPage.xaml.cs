/*
 * Code-behind for a Xamarin.Forms page whose layout comes from XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views
{
    public partial class DatumPage : BasePage
    {
        public DatumPage()
        {
            // Builds the XAML-declared elements; named fields stay null until this runs.
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a Xamarin.Forms page whose constructor loads its XAML-defined layout.
 */
using Xamarin.Forms;

namespace peltanix.Views
{
    public partial class EditCreateBeleg : BasePage
    {
        public EditCreateBeleg()
        {
            InitializeComponent();
        }
    }
}

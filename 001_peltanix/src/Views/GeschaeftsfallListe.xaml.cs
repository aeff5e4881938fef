/*
 * Code-behind for a XAML page whose constructor only builds the declared layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views
{
    public partial class GeschaeftsfallListe : BasePage
    {
        public GeschaeftsfallListe()
        {
            InitializeComponent();
        }
    }
}

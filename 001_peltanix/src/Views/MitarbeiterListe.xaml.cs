/*
 * Code-behind for a XAML page derived from BasePage; it only loads its markup.
 */
using peltanix.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MitarbeiterListe : BasePage
    {
        public MitarbeiterListe()
        {
            // Named XAML elements stay null until this generated call runs.
            InitializeComponent();
        }
    }
}

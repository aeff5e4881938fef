/*
 * Code-behind for a Xamarin.Forms page; it only loads its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace peltanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZeiterfassungMitarbeiterPage : BasePage
    {
        public ZeiterfassungMitarbeiterPage ()
        {
            // Builds the XAML-defined controls; named elements stay null until this runs.
            InitializeComponent ();
        }
    }
}

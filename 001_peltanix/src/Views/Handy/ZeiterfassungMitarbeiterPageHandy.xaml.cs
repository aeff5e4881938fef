using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views.Handy
{
    ///<summary>
    ///Seite für das erfassen und anzeigen der Zeiteinträge
    ///</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZeiterfassungMitarbeiterPageHandy : BasePage
    {
        public ZeiterfassungMitarbeiterPageHandy()
        {
            // Builds the XAML toolbar and grouped list, whose bindings all read the
            // BindingContext.
            InitializeComponent();
        }
    }
}

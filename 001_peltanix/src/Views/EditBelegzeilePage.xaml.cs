/*
 * Code-behind for a Xamarin.Forms page derived from BasePage, with its XAML compiled at build
 * time.
 */
using peltanix.Controls;
using peltanix.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditBelegzeilePage : BasePage
    {
        public EditBelegzeilePage()
        {
            // Builds the XAML-defined layout; named elements exist only after this call.
            InitializeComponent();
        }
    }
}

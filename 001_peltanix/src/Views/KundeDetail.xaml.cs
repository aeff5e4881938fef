/*
 * Xamarin.Forms page whose XAML bindings all read from the passed KundeViewModel.
 */
using Xamarin.Forms;

namespace peltanix.Views
{
    public partial class KundeDetail : ContentPage
    {
        public KundeDetail(KundeViewModel kunde)
        {
            InitializeComponent();
            BindingContext = kunde;
        }
    }
}

/*
 * A Xamarin.Forms page that triggers SaveBelegExecute on its BelegViewModel binding context each
 * time the page disappears.
 */
using peltanix.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BelegFotos : ContentPage
    {
        public BelegFotos()
        {
            InitializeComponent();
        }

        protected async override void OnDisappearing()
        {
            base.OnDisappearing();

            // The save runs after base.OnDisappearing, and the page may already be gone before it
            // finishes.
            await (BindingContext as BelegViewModel).SaveBelegExecute();
        }
    }
}

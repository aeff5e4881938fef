/*
 * Page that saves through its bound BelegViewModel whenever it disappears from view.
 */
using System;
using Xamarin.Forms;

namespace peltanix.Views
{
    public partial class BelegMaterial : ContentPage
    {
        public BelegMaterial()
        {
            InitializeComponent();
        }

		protected async override void OnDisappearing()
		{
			base.OnDisappearing();
			// BindingContext must already be a BelegViewModel when the page disappears.
			await (BindingContext as BelegViewModel).SaveBelegExecute();
		}
    }
}

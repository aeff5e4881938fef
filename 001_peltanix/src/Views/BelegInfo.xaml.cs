/*
 * Page whose only logic saves its bound BelegViewModel through SaveBelegExecute each time the page
 * disappears.
 */
using System;
using Xamarin.Forms;

namespace peltanix.Views
{
    public partial class BelegInfo : ContentPage
    {
        public BelegInfo()
        {
            InitializeComponent();
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // The save starts only after the base disappearing handling has run.
            await (BindingContext as BelegViewModel).SaveBelegExecute();
        }


    }
}

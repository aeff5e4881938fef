/*
 * Page whose disappearance triggers saving the document through the view model bound to it.
 */
using peltanix.Helpers;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views.Handy
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BelegInfoHandy : ContentPage
    {
        public BelegInfoHandy()
        {
            InitializeComponent();
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            // Requires the binding context to be a BelegViewModel; the save is awaited after base
            // cleanup.
            await (this.BindingContext as BelegViewModel).SaveBelegExecute();
        }
    }
}

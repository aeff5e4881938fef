/*
 * Shows a bound BelegViewModel as HTML in a web view. The Beleg is saved each time the page
 * appears and again when it disappears, unless it is marked Abgeschlossen.
 */
namespace peltanix.Views
{
    using System;
    using System.Threading.Tasks;

    using Plugin.Media;
    using Plugin.Media.Abstractions;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class BelegZusammenfassung : ContentPage
    {
        public BelegZusammenfassung()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The binding context must already be a BelegViewModel. The save is awaited so that
            // the HTML is read only after it finishes.
            var beleg = BindingContext as BelegViewModel;
            if (!beleg.Abgeschlossen)
            {
                await beleg.SaveBelegExecute();
            }
            var html = beleg.HtmlString;
            // A stored HTML string is used as is; only a missing or whitespace-only one is rebuilt
            // from the view model.
            if (string.IsNullOrWhiteSpace(html))
            {
                html = HtmlHelper.GetHtmlFromBeleg(beleg);
            }

            if (Device.RuntimePlatform == "UWP")
            {
                await Task.Delay(50);
            }
            webview.Source = new HtmlWebViewSource
                                 {
                                     Html = html
                                 };
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // On leaving the page, an open Beleg is saved once more; a closed one is not saved
            // again.
            var beleg = BindingContext as BelegViewModel;
            if (!beleg.Abgeschlossen)
            {
                await beleg.SaveBelegExecute();
            }
        }
    }
}

/*
 * Page that shows a BelegViewModel taken from its BindingContext. On appearing, it saves the model
 * if it is not Abgeschlossen and then loads HTML into the web view; on disappearing, it saves
 * again under the same condition. On resize, it sets the layout orientation from the aspect ratio.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views.Handy
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BelegZusammenfassungHandy : ContentPage
    {
        /// <summary>
        /// Last allocated size, kept so the orientation is reset only when the size really changes.
        /// </summary>
        double width;
        double height;

        public BelegZusammenfassungHandy()
        {
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            var beleg = this.BindingContext as BelegViewModel;
            if (beleg.Abgeschlossen == false)
            {
                // Awaited, so HtmlString is read only after saving finishes.
                await beleg.SaveBelegExecute();
            }

            var html = beleg.HtmlString;

            // HtmlHelper builds the HTML when HtmlString is null, empty or whitespace.
            if (string.IsNullOrWhiteSpace(html))
            {
                html = HtmlHelper.GetHtmlFromBeleg(beleg);
            }

            if (Device.RuntimePlatform == "UWP")
            {
                await System.Threading.Tasks.Task.Delay(50); //beim ersten Anzeigen fehlt sonst das Bild
            }
            webview.Source = new HtmlWebViewSource
            {
                Html = html
            };
        }
        protected async override void OnDisappearing()
        {
            base.OnDisappearing();

            var beleg = this.BindingContext as BelegViewModel;
            if (beleg.Abgeschlossen == false)
            {
                await beleg.SaveBelegExecute();
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                // For example, 800 by 400 on Android gives Horizontal, while iOS, 400 by 800 or
                // equal sides give Vertical.
                if (this.width > this.height && Device.RuntimePlatform != Device.iOS)
                {
                    MainStackLayout.Orientation = StackOrientation.Horizontal;
                }
                else
                {
                    MainStackLayout.Orientation = StackOrientation.Vertical;
                }
            }
        }
    }
}

/*
 * Page showing a single image whose source string is given at construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FotoPage : ContentPage
    {
        public FotoPage(string source)
        {
            InitializeComponent();
            // Runs after InitializeComponent, which creates img; the string converts implicitly to
            // ImageSource.
            img.Source = source;
        }
    }
}

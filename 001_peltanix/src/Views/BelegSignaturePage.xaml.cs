/*
 * Creates a signature pad in code and adds it to the page's XAML grid.
 */
using peltanix.Controls;
using Xamarin.Forms;

namespace peltanix.Views
{
    public partial class BelegSignaturePage : ContentPage
    {
        public JalvevikSignaturePad jalvevikSignaturePad;

        public BelegSignaturePage()
        {
            InitializeComponent();

            jalvevikSignaturePad = new JalvevikSignaturePad();
            // Column 0, row 3; needs mainGrid, which InitializeComponent sets.
            mainGrid.Children.Add(jalvevikSignaturePad, 0, 3);
        }
    }
}

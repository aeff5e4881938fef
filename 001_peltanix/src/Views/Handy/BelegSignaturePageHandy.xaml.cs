using peltanix.Controls;
using Xamarin.Forms;

namespace peltanix.Views.Handy
{
    /// <summary>
    /// Phone layout of the signature page: the fields stacked above the pad.
    /// </summary>
    public partial class BelegSignaturePageHandy : ContentPage
    {
        public JalvevikSignaturePad jalvevikSignaturePad;

        public BelegSignaturePageHandy()
        {
            InitializeComponent();

            jalvevikSignaturePad = new JalvevikSignaturePad();
            mainGrid.Children.Add(jalvevikSignaturePad, 0, 1);
        }
    }
}

/*
 * Code-behind for a Grid whose layout is defined in its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using peltanix.Converters;

namespace peltanix.Views.Handy
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZeiteintragViewCell : Grid
    {
        public ZeiteintragViewCell()
        {
            // Builds the child views from the XAML; named elements stay unset until this runs.
            InitializeComponent();
        }
    }
}

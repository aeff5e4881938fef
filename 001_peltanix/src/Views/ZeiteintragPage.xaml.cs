/*
 * Builds a page whose code adds a "Tätigkeit" picker, its selected index bound to
 * SelectedTaetigkeitIndex, into column 1, row 1 of the XAML grid.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views
{
	public partial class ZeiteintragPage : BasePage	
	{
        public Picker taetigkeitPicker;

		public ZeiteintragPage()
		{
			// Must run first, because it loads the XAML that provides mainGrid.
			InitializeComponent();

            taetigkeitPicker = new Picker
            {
                Title = "Tätigkeit",
                WidthRequest = 300
            };

            taetigkeitPicker.SetBinding(Picker.SelectedIndexProperty, new Binding("SelectedTaetigkeitIndex"));

            mainGrid.Children.Add(taetigkeitPicker, 1, 1);

        }
    }
}

using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace peltanix.Views.Handy
{
	public partial class EditCreateZeiteintragPageHandy : BasePage
	{
        public Picker taetigkeitPicker;

		public EditCreateZeiteintragPageHandy ()
		{
			InitializeComponent ();
            taetigkeitPicker = new Picker() { Title = "Tätigkeit", WidthRequest = 300 };
            // Two-way by default for SelectedIndex, so picks update SelectedTaetigkeitIndex on the
            // BindingContext.
            taetigkeitPicker.SetBinding(Picker.SelectedIndexProperty, new Binding("SelectedTaetigkeitIndex"));
            // Added in code after InitializeComponent, so mainGrid exists; placed at column 1, row
            // 1.
            mainGrid.Children.Add(taetigkeitPicker,1,1);
        }
	}
}

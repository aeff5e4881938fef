using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using peltanix.Models;
using peltanix.ViewModels;

namespace peltanix.Views
{
    public partial class EditCreateZeiteintragPage : BasePage
    {

      public Picker taetigkeitPicker;

      public EditCreateZeiteintragPage()
        {
            InitializeComponent();

                        taetigkeitPicker = new Picker
                        {
                          Title = "Tätigkeit", WidthRequest = 300
                        };
                        // The path is resolved against the page's BindingContext, so the selection
                        // only reaches SelectedTaetigkeitIndex once the page model is set as the
                        // context.
                        taetigkeitPicker.SetBinding(Picker.SelectedIndexProperty, new Binding("SelectedTaetigkeitIndex", BindingMode.Default));

            // Column 1, row 1 of mainGrid, added after InitializeComponent because mainGrid exists
            // only once the layout has been loaded.
            mainGrid.Children.Add(taetigkeitPicker,1,1);
        }
    }
}

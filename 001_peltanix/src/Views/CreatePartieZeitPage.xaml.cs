using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using peltanix.Classes;

namespace peltanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreatePartieZeitPage : BasePage
    {
        public Picker taetigkeitPicker;

        public CreatePartieZeitPage()
        {
            InitializeComponent();

            // Tätigkeit-Picker
            taetigkeitPicker = new Picker
            {
                Title = "Tätigkeit",
                WidthRequest = 300
            };
            // The binding path is resolved against the page's BindingContext. If
            // SelectedZeiteintrag is null, nothing gets selected.
            taetigkeitPicker.SetBinding(Picker.SelectedIndexProperty, "SelectedZeiteintrag.SelectedTaetigkeitIndex");

            // Column 1, row 1 of mainGrid; this must come after InitializeComponent, since
            // mainGrid is only assigned once the XAML has loaded.
            mainGrid.Children.Add(taetigkeitPicker, 1, 1);
        }
    }
}

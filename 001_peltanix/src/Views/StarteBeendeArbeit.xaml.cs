/*
 * Adds the page's input controls in code after the XAML loads: employee and activity pickers whose
 * selected indexes bind to the binding context, a hidden date picker and a 24-hour time picker,
 * stacked in column 1 of mainGrid. The back button is suppressed while the view model reports
 * IsAbschluss.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace peltanix.Views {
    public partial class StarteBeendeArbeit : BasePage {
        public StarteBeendeArbeit() {
            // Must run first so mainGrid exists before children are added.
            this.InitializeComponent();
            this.mitarbeiterPicker = new Picker {
                Title = "Mitarbeiter",
                WidthRequest = 250,
            };
            // The path resolves against whatever BindingContext the page later receives.
            this.mitarbeiterPicker.SetBinding(Picker.SelectedIndexProperty, new Binding("SelectedMitarbeiterIndex"));
            this.mainGrid.Children.Add(this.mitarbeiterPicker, 1, 0);
            this.taetigkeitPicker = new Picker {
                Title = "Tätigkeit",
                WidthRequest = 250,
            };
            this.taetigkeitPicker.SetBinding(Picker.SelectedIndexProperty, new Binding("SelectedTaetigkeitIndex"));
            this.mainGrid.Children.Add(this.taetigkeitPicker, 1, 1);
            this.datePicker = new DatePicker {
                Format = "D",
                IsVisible = false,
            };
            this.mainGrid.Children.Add(this.datePicker, 1, 2);
            this.timePicker = new TimePicker {
                Format = "HH:mm",
            };
            this.mainGrid.Children.Add(this.timePicker, 1, 3);
        }
        protected override bool OnBackButtonPressed() {
            StarteBeendeArbeitViewModel vm = this.BindingContext as StarteBeendeArbeitViewModel;
            if ((vm != null)) {
                // True cancels back navigation; false lets the page go back as usual.
                return vm.IsAbschluss;
            }
            return base.OnBackButtonPressed();
        }
    }
}

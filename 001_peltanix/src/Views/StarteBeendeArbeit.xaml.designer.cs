using Xamarin.Forms;
namespace peltanix.Views {
    public partial class StarteBeendeArbeit : BasePage {
        public global::Xamarin.Forms.DatePicker datePicker;
        
        public global::Xamarin.Forms.TimePicker timePicker;
        
        public global::Xamarin.Forms.Picker taetigkeitPicker;
        
        public global::Xamarin.Forms.Picker mitarbeiterPicker;
    }
}

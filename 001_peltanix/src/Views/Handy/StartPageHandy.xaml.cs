/*
 * Code-behind for a master-detail page whose layout is compiled from XAML at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views.Handy {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class StartPageHandy : global::Xamarin.Forms.MasterDetailPage {
        
        public StartPageHandy() {
            // Loads the XAML-declared content; without this call the page shows nothing.
            this.InitializeComponent();
        }
    }
}

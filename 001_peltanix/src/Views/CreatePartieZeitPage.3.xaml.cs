using peltanix.Controller;
using peltanix.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreatePartieZeitPage : BasePage
    {

    }
}

using Xamarin.Forms;

namespace peltanix.Views
{
    public partial class EditCreateZeiteintragPage : BasePage
    {
        public EditCreateZeiteintragPage()
        {
            InitializeComponent();
        }
    }
}

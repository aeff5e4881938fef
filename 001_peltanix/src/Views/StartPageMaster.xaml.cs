/*
 * Code-behind for a Grid view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartPageMaster : Grid
    {
        public StartPageMaster()
        {
            InitializeComponent();
        }
    }
}

/*
 * Xamarin.Forms page that blocks hardware back navigation while shown.
 */
namespace peltanix.Views
{
    using Xamarin.Forms;

    public partial class SyncPage : BasePage
    {
        public SyncPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press handled, so the page isn't popped.
            return true;
        }
    }
}

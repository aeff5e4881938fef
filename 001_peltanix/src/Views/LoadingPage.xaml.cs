/*
 * Builds a XAML page that ignores the back button.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoadingPage : BasePage
	{
		public LoadingPage ()
		{
            InitializeComponent();
        }


        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press handled, so the page stays.
            return true;
        }
    }
}

/*
 * Defines a start page, derived from BasePage, whose XAML is compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace peltanix.Views {
	/// <summary>
	/// StartPage.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StartPage : BasePage {
		public StartPage () {
			// Loads the page's XAML-declared controls; they are unavailable until this runs.
			InitializeComponent();
		}
	}
}

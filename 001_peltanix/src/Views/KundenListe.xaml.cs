/*
 * Code-behind for a XAML page built on BasePage.
 */
namespace peltanix.Views
{
    /// <summary>
    /// Kundenliste.
    /// </summary>
	public partial class KundenListe : BasePage
	{
		public KundenListe()
		{
            // Creates the controls declared in this page's XAML.
            InitializeComponent();
        }
    }
}

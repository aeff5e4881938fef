namespace peltanix.Views
{
    /// <summary>
    /// Kundenliste.
    /// </summary>
	[Xamarin.Forms.Xaml.XamlFilePath("Views\\KundenListe.xaml")]
	public partial class KundenListe : BasePage
	{
		public KundenListe()
		{
            // Loads the XAML layout; its bindings resolve against the page's BindingContext.
            InitializeComponent();
        }
    }
}

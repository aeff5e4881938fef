/*
 * Code-behind for a Grid whose layout comes from its paired XAML, compiled at build time.
 */
using peltanix.Converters;
using Plugin.ExternalMaps;
using Plugin.ExternalMaps.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace peltanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartPageDetail : Grid
    {
        public StartPageDetail()
        {
            // Must run first so the children declared in the markup exist.
            InitializeComponent();
        }
    }
}

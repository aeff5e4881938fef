using peltanix.Converters;
using peltanix.Data;
using peltanix.Models.TourRouting;
using peltanix.Utility;
using peltanix.ViewModels;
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
        /// <summary>
        /// Selection, delete and duplicate commands bind through Parent.BindingContext, so the
        /// parent must supply them.
        /// </summary>
        public StartPageDetail()
        {
            InitializeComponent();
        }
    }
}

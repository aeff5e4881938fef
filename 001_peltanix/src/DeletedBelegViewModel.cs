/*
 * Holds a deleted Beleg and renders it as HTML for display.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace peltanix
{
    public class DeletedBelegViewModel : ViewModelBase
    {
        private Beleg _beleg;

        public async Task SetupVm()
        {
            // Beleg must be set first. The document is wrapped in a BelegViewModel, its lines are
            // loaded, and the result becomes HtmlString, whose setter raises the change.
            BelegViewModel vm = new BelegViewModel(null, this.Beleg, null);
            await vm.LoadItems();
            HtmlString = HtmlHelper.GetHtmlFromBeleg(vm);
        }

        public Beleg Beleg
        {
            get
            {
                return _beleg;
            }
            set
            {
                _beleg = value;
                OnPropertyChanged("Beleg");
            }
        }

        private string _htmlString;

        public string HtmlString
        {
            get
            {
                return _htmlString;
            }
            set
            {
                _htmlString = value;
                OnPropertyChanged("HtmlString");
            }
        }
    }
}

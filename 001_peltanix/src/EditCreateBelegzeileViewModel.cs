/*
 * Opens a page that either adds a free-text or placeholder line to a Beleg or edits an existing
 * line in place. The constructor prepares the BelegzeileViewModel and pushes the page. Backing out
 * with changes restores five snapshot fields after confirmation. SaveExecute stores the line
 * either through the Beleg or directly through the cloud service.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;
using peltanix.Views;
using peltanix.Helpers;

namespace peltanix
{
    public class EditCreateBelegzeileViewModel : ViewModelBase
    {
        INavigation _navi;
        ICloudService _cloudService;

        EditBelegzeilePage _page;
        /// <summary>
        /// Always created. In edit mode it holds Menge, Einheit, Bezeichnung, VKN and LohnVKN for
        /// restoring on discard; in create mode it stays a blank Belegzeile.
        /// </summary>
        Belegzeile _undoBelegzeile;

        BelegViewModel _beleg;
        BelegzeileViewModel _belegzeile;



        public EditCreateBelegzeileViewModel(INavigation navi, BelegViewModel beleg, BelegzeileViewModel belegzeile = null, bool IsTextDL = false)
        {
            _cloudService = ServiceLocator.Instance.Resolve<ICloudService>();
            _navi = navi;
            _beleg = beleg;

            _undoBelegzeile = new Belegzeile();

            if (belegzeile == null)
            {
                _belegzeile = new BelegzeileViewModel(new Belegzeile(), _beleg);

                // IsTextDL selects a text line with Artikelnummer "#" and Typ "T". Otherwise an
                // article line of Typ "A" with a quantity of one piece is prepared.
                if (IsTextDL)
                {
                    _belegzeile.Artikelnummer = "#";
                    _belegzeile.Typ = "T";

                    Title = "Text Durchläufer erstellen";
                }
                else
                {
                    _belegzeile.Artikelnummer = "999999999999";
                    _belegzeile.Typ = "A";
                    _belegzeile.Menge = 1;
                    _belegzeile.Einheit = "Stk.";

                    Title = "Durchläufer erstellen";
                }
                
                // Clears the flag so that these defaults alone do not trigger the discard prompt.
                _belegzeile.SetChanged(false);
            }
            else
            {
                _belegzeile = belegzeile;
                Title = _belegzeile.Artikelnummer + " bearbeiten";

                _undoBelegzeile.Menge = _belegzeile.Menge;
                _undoBelegzeile.Einheit = _belegzeile.Einheit;
                _undoBelegzeile.Bezeichnung = _belegzeile.Bezeichnung;
                _undoBelegzeile.VKN = _belegzeile.VKN;
                _undoBelegzeile.LohnVKN = _belegzeile.LohnVKN;
            }

            _page = new EditBelegzeilePage();
            _page.BindingContext = this;
            _navi.PushAsync(_page);
        }

        public BelegzeileViewModel Belegzeile
        {
            get
            {
                return _belegzeile;
            }

            set
            {
                _belegzeile = value;
                OnPropertyChanged("Belegzeile");
            }
        }

        /// <summary>
        /// Returns true to keep the page open while the prompt is shown, and on accept writes the
        /// snapshot back and pops. In create mode the written values come from the blank snapshot,
        /// on a line that was never added to the Beleg.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            if (Belegzeile.HasChanged)
            {
                DisplayAlertMessage msg = new DisplayAlertMessage();
                msg.Title = "Änderungen verwerfen?";
                msg.Message = "Möchten Sie die Änderungen an der Belegzeile verwerfen?";
                msg.Accept = "Verwerfen";
                msg.Cancel = "Abbrechen";

                msg.OnCompleted += accept =>
                {
                    if (accept)
                    {
                        _belegzeile.Menge = _undoBelegzeile.Menge;
                        _belegzeile.Einheit = _undoBelegzeile.Einheit;
                        _belegzeile.Bezeichnung = _undoBelegzeile.Bezeichnung;
                        _belegzeile.VKN = _undoBelegzeile.VKN;
                        _belegzeile.LohnVKN = _undoBelegzeile.LohnVKN;

                        _navi.PopAsync();
                    }
                };

                MessagingCenter.Send(Xamarin.Forms.Application.Current, "ShowAlert", msg);

                return true;
            }
            else
            {
                return false;
            }
        }

        public ICommand Save => _save ?? (_save = new Xamarin.Forms.Command(async () => await SaveExecute()));
        ICommand _save;

        /// <summary>
        /// An empty Id means the line is new, so the Beleg adds it. An existing line is saved
        /// directly and its changed flag is cleared. IsBusy is reset before the pop, and the page
        /// pops in both cases.
        /// </summary>
        public async Task SaveExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            if (String.IsNullOrEmpty(_belegzeile.Id))
            {
                await _beleg.AddBelegzeileAsync(_belegzeile);
            }
            else
            {
                await _cloudService.SaveBelegzeileAsync(_belegzeile.Belegzeile);
                _belegzeile.SetChanged(false);
            }

            IsBusy = false;

            await _navi.PopAsync();
        }
    }
}

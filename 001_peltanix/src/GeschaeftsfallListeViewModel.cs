/*
 * Shows the Geschaeftsfall list for one caller and writes the chosen entry's ExternId back to it.
 * The list is loaded once, on first appearance. The Geschaeftsfaelle getter filters it by
 * SearchText on every read and, as a side effect, selects the entry when exactly one matches.
 * Every property change re-evaluates whether Save can run, and Save needs a selection.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using peltanix.Views;
using peltanix.Helpers;

namespace peltanix
{
    public class GeschaeftsfallListeViewModel : ViewModelBase
    {
        INavigation _navi;
        ICloudService _cloudService;

        GeschaeftsfallListe _page;

        EditCreateArbeitszeitViewModel _editcreateArbeitszeit;
        ZeiteintragViewModel _zeiteintrag;
        EditCreateBelegViewModel _editcreateBeleg;
        ObservableCollection<GeschaeftsfallModel> _geschaeftsfaelle;

        /// <summary>
        /// SaveExecute writes the selection to each target that is not null.
        /// EditCreateBelegViewModel passes only editcreateBeleg.
        /// </summary>
        public GeschaeftsfallListeViewModel(INavigation navi, EditCreateArbeitszeitViewModel editcreateArbeitszeit = null, ZeiteintragViewModel zeiteintrag = null, EditCreateBelegViewModel editcreateBeleg = null)
        {
            Title = "Geschäftsfälle";
            _cloudService = ServiceLocator.Instance.Resolve<ICloudService>();
            _navi = navi;
            _editcreateArbeitszeit = editcreateArbeitszeit;
            _zeiteintrag = zeiteintrag;
            _editcreateBeleg = editcreateBeleg;
            _geschaeftsfaelle = new ObservableCollection<GeschaeftsfallModel>();

            _page = new GeschaeftsfallListe();
            _page.BindingContext = this;
            _navi.PushAsync(_page);
        }

        /// <summary>
        /// HasAppeared makes the load run once per instance, so coming back to this page doesn't
        /// add the entries a second time.
        /// </summary>
        public override async void OnAppearing()
        {
            if (IsBusy || HasAppeared)
                return;
            HasAppeared = true;
            IsBusy = true;

            var geschaeftsfaelle = await _cloudService.GetGeschaeftsfaelleAsync();

            foreach (var geschaeftsfall in geschaeftsfaelle)
            {
                _geschaeftsfaelle.Add(new GeschaeftsfallModel(geschaeftsfall));
            }

            OnPropertyChanged("Geschaeftsfaelle");

            IsBusy = false;
        }

        public ObservableCollection<GeschaeftsfallModel> Geschaeftsfaelle
        {
            get
            {
                ObservableCollection<GeschaeftsfallModel> _geschaeftsfaelleSearch = new ObservableCollection<GeschaeftsfallModel>();

                if (_geschaeftsfaelle != null)
                {

                    // A case-insensitive substring match on Bezeichnung or ExternId. With an empty
                    // SearchText every entry matches, because every string contains the empty
                    // string.
                    var geschaeftsfaelle = _geschaeftsfaelle.Where(x => x.Bezeichnung.ToLower().Contains(_searchText.ToLower()) || x.ExternId.ToLower().Contains(_searchText.ToLower()));

                    if (geschaeftsfaelle != null && geschaeftsfaelle.Any())
                    {
                        _geschaeftsfaelleSearch = new ObservableCollection<GeschaeftsfallModel>(geschaeftsfaelle);
                    }
                }

                // Example: a search text that only one entry contains leaves a single match, which
                // becomes SelectedGeschaeftsfall and enables Save. Zero or two matches clear the
                // selection.
                if (_geschaeftsfaelleSearch.Count == 1)
                    SelectedGeschaeftsfall = _geschaeftsfaelleSearch.FirstOrDefault();
                else
                    SelectedGeschaeftsfall = null;

                return _geschaeftsfaelleSearch;
            }
        }


        GeschaeftsfallModel _selectedGeschaeftsfall;
        public GeschaeftsfallModel SelectedGeschaeftsfall
        {
            get
            {
                return _selectedGeschaeftsfall;
            }
            set
            {
                if (_selectedGeschaeftsfall != value)
                {
                    _selectedGeschaeftsfall = value;
                    OnPropertyChanged("SelectedGeschaeftsfall");
                }
            }
        }

        string _searchText = string.Empty;
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (_searchText != value)
                {
                    // A null value is stored as empty so the filter can call ToLower on it. The
                    // change then runs Search to refresh the list.
                    _searchText = value ?? string.Empty;
                    OnPropertyChanged("SearchText");
                    Search.Execute(null);
                }
            }
        }

        RelayCommand _search;
        public RelayCommand Search
        {
            get
            {
                return _search ?? (_search = new RelayCommand(SearchExecute));
            }
        }

        public void SearchExecute(object obj)
        {
            OnPropertyChanged("Geschaeftsfaelle");
        }

        RelayCommand _save;
        public RelayCommand Save
        {
            get
            {
                return _save ?? (_save = new RelayCommand(SaveExecute, CanSave));
            }
        }

        public async void SaveExecute(object obj)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            if (_editcreateArbeitszeit != null)
            {
                // The callers receive the ExternId, not the Id, as their GeschaeftsfallId.
                _editcreateArbeitszeit.GeschaeftsfallId = SelectedGeschaeftsfall.ExternId;
            }

            if (_zeiteintrag != null)
            {
                _zeiteintrag.GeschaeftsfallId = SelectedGeschaeftsfall.ExternId;
            }

            if (_editcreateBeleg != null)
            {
                _editcreateBeleg.Beleg.GeschaeftsfallId = SelectedGeschaeftsfall.ExternId;
            }

            IsBusy = false;

            await _navi.PopAsync();
        }

        public bool CanSave(object obj)
        {
            return SelectedGeschaeftsfall != null;
        }

        /// <summary>
        /// Every notification raises CanExecuteChanged on Save, so the button follows
        /// SelectedGeschaeftsfall without a separate hook.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);

            Save.RaiseCanExecuteChanged();
        }
    }
}

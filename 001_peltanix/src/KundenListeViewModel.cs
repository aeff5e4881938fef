/*
 * Shows a searchable customer list and, when opened from a Beleg, writes the chosen customer back
 * into it. The constructor builds the page, binds it to this instance and pushes it. OnAppearing
 * loads all customers once into AllKunden, and SearchExecute copies the matches into Kunden, which
 * the page shows. Changing SearchText re-filters, and filtering clears SelectedKunde; because
 * every property change re-evaluates the Save and ShowDetails commands, both are enabled only
 * while a customer is selected. Save either copies address fields into the Beleg's delivery
 * address or sets its Kunde, then pops the page.
 */
using peltanix.Views;
using MvvmHelpers;
using Plugin.Geolocator.Abstractions;
using System;
using System.Linq;
using Xamarin.Forms;

namespace peltanix
{
    public class KundenListeViewModel : ViewModelBase
    {
        private INavigation _navi;
        private ICloudService _cloudService;
        private BelegViewModel _beleg;
        private peltanix.Views.KundenListe _page;
        private bool _isLieferadresse;

        /// <summary>
        /// PushAsync is not awaited, so construction returns before navigation completes. The OK
        /// toolbar item is the one place here that binds Save, and it is added only when Beleg is
        /// given, because SaveExecute writes into _beleg.
        /// </summary>
        public KundenListeViewModel(INavigation Navi, BelegViewModel Beleg = null, bool isLieferadresse = false)
        {
            Title = "Kunden";
            _isLieferadresse = isLieferadresse;
            _cloudService = ServiceLocator.Instance.Resolve<ICloudService>();
            _navi = Navi;
            _beleg = Beleg;

            Kunden = new ObservableRangeCollection<KundeViewModel>();
            AllKunden = new ObservableRangeCollection<KundeViewModel>();
            _page = new peltanix.Views.KundenListe();
            _page.BindingContext = this;
            if (Beleg != null)
            {
                var TI = new ToolbarItem();
                TI.Text = "OK"; TI.Icon = "Save.png"; TI.Command = Save;
                _page.ToolbarItems.Add(TI);
            }
            _navi.PushAsync(_page);
        }

        public override async void OnAppearing()
        {
            // HasAppeared is set before the await, so a later OnAppearing call on this instance
            // returns without reloading while it stays set.
            if (IsBusy || HasAppeared) return; HasAppeared = true; IsBusy = true;
            var list = await _cloudService.GetKundenAsync();
            AllKunden.ReplaceRange(list.Select(x => {
                return new KundeViewModel(x);
            }));
            // Applies whatever search text is already set; with empty text Contains("") is true
            // for every entry, so the full list is shown.
            SearchExecute(this);
            IsBusy = false;
        }

        public ObservableRangeCollection<KundeViewModel> Kunden { get; set; }
        public ObservableRangeCollection<KundeViewModel> AllKunden { get; set; }

        private KundeViewModel _selectedKunde;
        public KundeViewModel SelectedKunde
        {
            get { return _selectedKunde; }
            set
            {
                if (_selectedKunde != value) { _selectedKunde = value; OnPropertyChanged(); }
            }
        }

        private string _searchText = string.Empty;
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // A null value is stored as an empty string so that ToLower in SearchExecute
                // cannot throw.
                if (_searchText != value) { _searchText = value ?? string.Empty; OnPropertyChanged(); SearchExecute(this); }
            }
        }

        private DateTime _lastSearchChange;
        private bool _hasSuggested;
        private RelayCommand _search;
        public RelayCommand Search
        {
            get { return _search ?? (_search = new RelayCommand((obj) => SearchExecute(obj))); }
        }
        /// <summary>
        /// Filters AllKunden against the lower-cased search text and keeps their original order.
        /// For example, "Graz" becomes "graz" and matches every customer whose SearchString
        /// contains it.
        /// </summary>
        public void SearchExecute(object obj)
        {
            var searchtext = _searchText.ToLower();
            // Clearing the selection raises a property change, which disables Save and ShowDetails
            // until the user picks a customer from the new result.
            SelectedKunde = null;
            Kunden.ReplaceRange(AllKunden.Where((x) => x.SearchString.Contains(searchtext)));
        }

        private RelayCommand _save;
        public RelayCommand Save
        {
            get { return _save ?? (_save = new RelayCommand((obj) => SaveExecute(obj), (obj) => CanSave(obj))); }
        }
        public async void SaveExecute(object obj)
        {
            // Delivery-address mode copies the fields one by one: Telefon1 becomes LiefTel,
            // Telefon2 becomes LiefHandy and Mail1 becomes LiefMail. Bundesland, Staat, Telefon3,
            // Fax and Mail2 are not copied.
            if (_isLieferadresse)
            {
                _beleg.LiefTitel = SelectedKunde.Titel;
                _beleg.LiefName1 = SelectedKunde.Name1;
                _beleg.LiefName2 = SelectedKunde.Name2;
                _beleg.LiefName3 = SelectedKunde.Name3;
                _beleg.LiefName4 = SelectedKunde.Name4;
                _beleg.LiefAdr1 = SelectedKunde.Adr1;
                _beleg.LiefAdr2 = SelectedKunde.Adr2;
                _beleg.LiefPLZ = SelectedKunde.PLZ;
                _beleg.LiefOrt = SelectedKunde.Ort;
                _beleg.LiefTel = SelectedKunde.Telefon1;
                _beleg.LiefHandy = SelectedKunde.Telefon2;
                _beleg.LiefMail = SelectedKunde.Mail1;
            }
            else
            {
                // The Beleg receives this same KundeViewModel instance, not a copy.
                _beleg.Kunde = SelectedKunde;
            }
            await _navi.PopAsync();
        }
        public bool CanSave(object obj)
        {
            return (SelectedKunde != null);
        }

        private RelayCommand _showDetails;
        public RelayCommand ShowDetails
        {
            get { return _showDetails ?? (_showDetails = new RelayCommand((obj) => ShowDetailsExecute(obj), (obj) => CanShowDetails(obj))); }
        }
        public async void ShowDetailsExecute(object obj)
        {
            await _navi.PushAsync(new KundeDetail(SelectedKunde));
        }
        private bool CanShowDetails(object obj)
        {
            return (SelectedKunde != null);
        }
        /// <summary>
        /// Each notification raised through this override also refreshes both commands' CanExecute
        /// state, which is how selection changes enable or disable the buttons. The first call also
        /// creates the commands through their lazy getters.
        /// </summary>
        public override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);
            ShowDetails.RaiseCanExecuteChanged();
            Save.RaiseCanExecuteChanged();
        }
    }
}

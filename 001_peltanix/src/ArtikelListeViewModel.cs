/*
 * Lets the user search Artikelstamm, pick articles and, when a BelegViewModel is given, add them
 * as lines to that document. The constructor builds a phone or tablet page bound to this instance.
 * Without a document the page is pushed at once; with one it is pushed on the first search or
 * chosen suggestion. Each edit of SearchText stamps the time and clears _hasSuggested, and a 200
 * ms timer rebuilds up to six suggestions once typing pauses. RefreshArtikel fills the list,
 * SaveExecute turns the selected entries into Belegzeilen and closes the page, and ScanExecute
 * searches for a scanned code's text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace peltanix
{
    public class ArtikelListeViewModel : ViewModelBase
    {
        INavigation _navi;
        ICloudService _cloudService;

        Page _page;
        BelegViewModel _beleg;

        /// <summary>
        /// True while the suggestions match the current text; it starts true, so the timer does
        /// nothing before the first edit.
        /// </summary>
        bool _hasSuggested = true;
        /// <summary>
        /// Time of the last edit; the timer waits until more than 200 ms have passed since then.
        /// </summary>
        DateTime _lastSearchChange;

        ObservableCollection<ArtikelViewModel> _artikel;
        ArtikelViewModel _selectedArtikel;

        string _searchText = string.Empty;
        string _suggestion1;
        string _suggestion2;
        string _suggestion3;
        string _suggestion4;
        string _suggestion5;
        string _suggestion6;

        bool _preiseAnzeigen;



        public ArtikelListeViewModel(INavigation Navi, BelegViewModel Beleg = null)
        {

            Title = "Artikel";

            _cloudService = ServiceLocator.Instance.Resolve<ICloudService>();

            _navi = Navi;
            _beleg = Beleg;
            _artikel = new ObservableCollection<ArtikelViewModel>();
            // The page type depends on the device idiom; either page binds to this view model.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                _page = new Views.Handy.ArtikelListeHandy();
            }
            else
            {
                _page = new Views.ArtikelListe();
            }
            _page.BindingContext = this;

            PreiseAnzeigen = Helpers.Settings.ArtikelPreiseAmTablet;


            // The OK button exists only with a document, because Save adds lines to it.
            if (Beleg != null)
            {
                var tbiOK = new ToolbarItem();
                tbiOK.Text = "OK";
                tbiOK.Icon = "Save.png";
                tbiOK.Command = Save;
                _page.ToolbarItems.Add(tbiOK);

            }

            if (_beleg == null)
            {
                // Not awaited, so the constructor returns while the push runs.
                _navi.PushAsync(_page);
            }

            // Debounce: suggestions are rebuilt only after the text has been still for over 200
            // ms; the timer checks every 200 ms for the page's lifetime. Without a document the
            // page is this view model's only user, so the timer ends once the page has been closed.
            bool gezeigt = false;
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () => {
                if (!_hasSuggested)
                {
                    var ms = (DateTime.Now - _lastSearchChange).TotalMilliseconds;

                    if (ms > 200)
                    {
                        RefreshSuggestions();
                        _hasSuggested = true;
                    }
                }
                // gezeigt latches once the page has a parent, so a page that has not been pushed
                // yet does not end the timer.
                gezeigt = gezeigt || _page.Parent != null;
                return _beleg != null || !gezeigt || _page.Parent != null;
            });


        }

        public ObservableCollection<ArtikelViewModel> Artikel
        {
            get { return _artikel; }
            set
            {
                if (_artikel != value)
                {
                    _artikel = value;
                    OnPropertyChanged();
                }
            }
        }

        public ArtikelViewModel SelectedArtikel
        {
            get { return _selectedArtikel; }
            set
            {
                if (_selectedArtikel != value)
                {
                    _selectedArtikel = value;
                    OnPropertyChanged();
                }
            }
        }


        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (_searchText != value)
                {
                    // Null is stored as empty, so later checks only test for empty.
                    _searchText = value ?? String.Empty;
                    OnPropertyChanged();
                    // Each edit restarts the debounce window and flags the suggestions as stale.
                    _lastSearchChange = DateTime.Now;
                    _hasSuggested = false;
                    // Empty text clears the list and all six suggestions at once, without waiting
                    // for the timer.
                    if (String.IsNullOrEmpty(_searchText))
                    {
                        RefreshArtikel();
                        Suggestion1 = String.Empty;
                        Suggestion2 = String.Empty;
                        Suggestion3 = String.Empty;
                        Suggestion4 = String.Empty;
                        Suggestion5 = String.Empty;
                        Suggestion6 = String.Empty;
                    }

                }
            }
        }

        public String Suggestion1
        {
            get { return _suggestion1; }
            set
            {
                if (_suggestion1 != value)
                {
                    _suggestion1 = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Suggestion2
        {
            get { return _suggestion2; }
            set
            {
                if (_suggestion2 != value)
                {
                    _suggestion2 = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Suggestion3
        {
            get { return _suggestion3; }
            set
            {
                if (_suggestion3 != value)
                {
                    _suggestion3 = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Suggestion4
        {
            get { return _suggestion4; }
            set
            {
                if (_suggestion4 != value)
                {
                    _suggestion4 = value;
                    OnPropertyChanged();
                }
            }
        }
        public string Suggestion5
        {
            get { return _suggestion5; }
            set
            {
                if (_suggestion5 != value)
                {
                    _suggestion5 = value;
                    OnPropertyChanged();
                }
            }
        }
        public string Suggestion6
        {
            get { return _suggestion6; }
            set
            {
                if (_suggestion6 != value)
                {
                    _suggestion6 = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool PreiseAnzeigen
        {
            get { return _preiseAnzeigen; }
            set
            {
                if (_preiseAnzeigen != value)
                {
                    _preiseAnzeigen = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Replaces the list with new ArtikelViewModel objects, so Selected flags and quantities
        /// from earlier results are lost. Every space-separated word must occur in an article's
        /// SearchString, in any order and case: "schraube m8" matches "Sechskantschraube M8
        /// verzinkt". Only the first 50 matches, in Artikelstamm order, are kept.
        /// </summary>
        public void RefreshArtikel()
        {
            Artikel = new ObservableCollection<ArtikelViewModel>();
            if (!String.IsNullOrEmpty(_searchText))
            {
                // Two spaces in a row give an empty word, which every SearchString contains, so
                // the extra word filters nothing.
                var searchstrings = _searchText.ToLower().Split(' ');
                searchstrings = searchstrings.Select(x => x.ToLower()).ToArray();

                List<Artikel> aL = _cloudService.Artikelstamm
                    .Where(x => (searchstrings.All(y => (x.SearchString.ToLower().Contains(y)))))
                    .Take(50)
                    .ToList();


                if ((aL != null) && (aL.Any()))
                {
                    Artikel = new ObservableCollection<ArtikelViewModel>(
                        aL
                        .Select(x => new ArtikelViewModel(x)));
                }
            }
            // A single hit is selected and flagged, so Save adds it without a tap; otherwise the
            // selection is cleared.
            if (Artikel.Count == 1)
            {
                SelectedArtikel = Artikel.FirstOrDefault();
                SelectedArtikel.Selected = true;
            }
            else
            {
                SelectedArtikel = null;
            }
        }

        /// <summary>
        /// Collects the words of SearchStrings that begin with the typed text, either at the start
        /// of the string or after a space, keeping the article's original casing.
        /// </summary>
        public void RefreshSuggestions()
        {
         
            if (String.IsNullOrEmpty(_searchText))
            {
                Suggestion1 = String.Empty;
                Suggestion2 = String.Empty;
                Suggestion3 = String.Empty;
                Suggestion4 = String.Empty;
                Suggestion5 = String.Empty;
                Suggestion6 = String.Empty;
                return;
            }

            var suggestions = new List<string>();
            var retval = new List<string>();


            // The field itself is lowercased here without a notification, so later reads of
            // SearchText return the lowercase text.
            _searchText = _searchText.ToLower();

            foreach (var a in _cloudService.Artikelstamm
                .Where(t => (t.SearchString.ToLower().Contains(" " + _searchText) || t.SearchString.ToLower().StartsWith(_searchText)))
                .Select(t => t.SearchString))
            {
                // start is where the matching word begins: 0 for a prefix match, otherwise one
                // past the found space.
                int start = a.ToLower().StartsWith(_searchText) ? 0 : a.ToLower().IndexOf(" " + _searchText) + 1;
                int end;

                // The next space is searched from one past the typed length, so a fully typed word
                // extends to the following word. In "Schraube M8 verzinkt", "schr" gives
                // "Schraube" while "schraube" gives "Schraube M8".
                if ((start + _searchText.Length + 1) > a.Length)
                {
                    end = a.Length;
                }
                else
                {
                    end = a.IndexOf(" ", start + _searchText.Length + 1);
                }
                // With no later space, the suggestion runs to the end of the string.
                if (end == -1)
                {
                    end = a.Length;
                }
                suggestions.Add(a.Substring(start, end - start));

                // The list is de-duplicated and sorted after every add, and the loop stops at six.
                // The six shown are therefore the first distinct ones found, in sorted order, not
                // the alphabetically first of all matches.
                retval = suggestions.Distinct().OrderBy(x => x).ToList();
                if (retval.Count >= 6)
                {
                    break;
                }
            }
            // A lone suggestion equal to the typed text, or a list already down to one article,
            // offers nothing new, so all slots are cleared.
            if (retval.Count == 1)
            { 
                if ((retval[0].ToLower().Trim() == _searchText.Trim()) || (Artikel.Count == 1))
                {
                    Suggestion1 = String.Empty;
                    Suggestion2 = String.Empty;
                    Suggestion3 = String.Empty;
                    Suggestion4 = String.Empty;
                    Suggestion5 = String.Empty;
                    Suggestion6 = String.Empty;
                    return;
                }
            }

            // Slots beyond the found count are blanked, so earlier suggestions do not stay
            // visible.
            if (retval.Count >= 1)
            {
                Suggestion1 = retval[0];
            }
            else
            {
                Suggestion1 = String.Empty;
            }

            if (retval.Count >= 2)
            {
                Suggestion2 = retval[1];
            }
            else
            {
                Suggestion2 = String.Empty;
            }

            if (retval.Count >= 3)
            {
                Suggestion3 = retval[2];
            }
            else
            {
                Suggestion3 = String.Empty;
            }

            if (retval.Count >= 4)
            {
                Suggestion4 = retval[3];
            }
            else
            {
                Suggestion4 = String.Empty;
            }

            if (retval.Count >= 5)
            {
                Suggestion5 = retval[4];
            }
            else
            {
                Suggestion5 = String.Empty;
            }

            if (retval.Count >= 6)
            {
                Suggestion6 = retval[5];
            }
            else
            {
                Suggestion6 = String.Empty;
            }
        }



        #region Commands
        RelayCommand _search;
        public RelayCommand Search
        {
            get
            {
                return _search ??
                    (_search = new RelayCommand(SearchExecute));
            }
        }

        public async void SearchExecute(object obj)
        {
            // IsBusy blocks overlapping runs; with a document, the page is pushed first while
            // HasAppeared is false.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            if ((_beleg != null) && (!HasAppeared))
            {
                await _navi.PushAsync(_page);
            }
      
            RefreshArtikel();

            IsBusy = false;

        }

        RelayCommand _useSuggestion;
        public RelayCommand UseSuggestion
        {
            get
            {
                return _useSuggestion ??
                    (_useSuggestion = new RelayCommand(UseSuggestionExecute));
            }
        }


        public async void UseSuggestionExecute(object obj)
        {
            // A null, non-string or empty parameter only toggles IsBusy.
            var s = obj as String;

            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            if (! String.IsNullOrEmpty(s))
            {
                // Going through SearchText also restarts the debounce, so suggestions are rebuilt
                // for the chosen text.
                SearchText = s;

                if ((_beleg != null) && (!HasAppeared))
                {
                    await _navi.PushAsync(_page);
                }
                // On UWP the refresh waits 200 ms after the push.
                if (Device.RuntimePlatform == Device.UWP)
                {
                    await Task.Delay(200);
                }

                RefreshArtikel();
            }
            IsBusy = false;


        }

        RelayCommand _toggleSelected;
        public RelayCommand ToggleSelected
        {
            get
            {
                return _toggleSelected ??
                    (_toggleSelected = new RelayCommand(ToggleSelectedExecute));
            }
        }

        public void ToggleSelectedExecute(object obj)
        {
            // Requires SelectedArtikel; with none selected, this throws NullReferenceException.
            SelectedArtikel.Selected = !SelectedArtikel.Selected;
        }


        Command _save;
        public Command Save
        {
            get
            {
                // Built lazily with CanSave, which always returns true; the OnPropertyChanged
                // override re-queries it on every property change.
                return _save ??
                    (_save = new Command(async () => await SaveExecute(), CanSave));
            }
        }


        /// <summary>
        /// Requires a document, which holds whenever the OK button exists. Selected entries are
        /// added one after another in list order, each as a line of Typ "A" carrying its Menge.
        /// </summary>
        public async Task SaveExecute()
        {
            // A second tap while the first save runs adds nothing.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            var selected = Artikel.Where(x => x.Selected);
            foreach (var a in selected)
            {
                var bz = new BelegzeileViewModel(new Belegzeile(), _beleg, a.Artikel);
                bz.Typ = "A";
                bz.Menge = a.Menge;
                await _beleg.AddBelegzeileAsync(bz);
            }

            // Clearing the text empties the list and suggestions before the page is popped, so the
            // page starts blank when it is shown again.
            SearchText = String.Empty;
            await _navi.PopAsync();
            IsBusy = false;
        }


        public bool CanSave()
        {
            return true;
        }

        RelayCommand _scan;
        public RelayCommand Scan
        {
            get
            {
                return _scan ??
                    (_scan = new RelayCommand(ScanExecute));
            }
        }

        /// <summary>
        /// Scans with ZXingScannerPage when a camera is available; the scanned text becomes the
        /// search, and a single hit is then preselected by RefreshArtikel.
        /// </summary>
        public async void ScanExecute(object obj)
        {
            await Plugin.Media.CrossMedia.Current.Initialize();
            if (Plugin.Media.CrossMedia.Current.IsCameraAvailable)
            {
                var scanPage = new ZXingScannerPage();
                scanPage.OnScanResult += (result) =>
                {
                    // Scanning stops first so that later frames do not report more results while
                    // the pop is queued.
                    scanPage.IsScanning = false;

                    // Navigation and property changes run on the main thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await _navi.PopAsync();
                        SearchText = result.Text;
                        SearchExecute(null);
                    });
                };
                // AutoFocus is called once, 3 s after the task starts, from a background task.
                new Task(async () =>
                {
                    await Task.Delay(3000);
                    scanPage.AutoFocus();
                }).Start();
                await _navi.PushAsync(scanPage);
            }
            else
            {
                // Without a camera, an alert is sent through MessagingCenter under "ShowAlert".
                var msg = new DisplayAlertMessage();
                msg.Title = "Keine Kamera verfügbar!";
                msg.Message = "Es ist keine Kamera verfügbar!";
                MessagingCenter.Send(Application.Current, "ShowAlert", msg);
            }

        }
        #endregion



        public override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);
            // Every property change re-evaluates Save's CanExecute.
            Save.ChangeCanExecute();
        }


    }
}

/*
 * Drives the start screen: it builds the root page for the device type, loads the user and the
 * Beleg lists through the cloud service after an optional sync, and exposes commands for
 * searching, deleting, duplicating, opening and creating Belege and for logging out. Most commands
 * share the IsBusy guard, and UserIsActive and IsRefreshed gate the navigation commands.
 * RefreshItems fills BelegListe and DeletedBelegListe and marks the model as refreshed. After
 * that, RefreshUI saves the open Beleg, recomputes counts and the filtered list, and then attaches
 * driving directions and weather data to the listed Belege.
 */
using System;
using System.Collections.Generic;
using Plugin.Connectivity;
using System.Threading.Tasks;
using System.Net.Http;
using Xamarin.Forms;
using System.Linq;
using System.Collections.ObjectModel;
using peltanix.Views;
using PCLStorage;
using System.Net;
using peltanix.Helpers;
using static peltanix.Helpers.ErrorCodes;
using peltanix.Views.Handy;
using peltanix.Model;
using Plugin.Geolocator.Abstractions;

namespace peltanix
{
    public class MainViewModel : ViewModelBase
    {
        private ICloudService _cloudService;
        private IWeatherService _weatherService;
        /// <summary>
        /// Navigation stack every page push goes through; it is chosen in the constructor depending
        /// on the device idiom.
        /// </summary>
        INavigation _navi;
        private Page _page;
        /// <summary>
        /// Guards SelectStartPageItemExecute separately from IsBusy, so a start-page selection can
        /// still be processed while another busy operation runs.
        /// </summary>
        private bool IsNavigating = false;
        /// <summary>
        /// Set while RefreshDrivingDirections runs, so overlapping calls from repeated RefreshUI
        /// runs return at once.
        /// </summary>
        private bool IsRefreshingDirections = false;
        private bool IsRefreshingWeather = false;
        /// <summary>
        /// Makes sure the location permission is requested from the user at most once per instance,
        /// even when the user declined.
        /// </summary>
        private bool AskedForNavigationPermission = false;

        #region RelayCommands
        private RelayCommand _selectStartPageItem;
        private RelayCommand _searchCommand;
        private RelayCommand _delete;
        private RelayCommand _duplicate;
        private RelayCommand _selectBeleg;
        private RelayCommand _sync;
        private RelayCommand _changeUser;
        private RelayCommand _newBeleg;
        private RelayCommand _showArtikelKatalog;
        private RelayCommand _showKundenstamm;
        private RelayCommand _showInfoPage;
        #endregion

        #region classattribs
        private bool _isRefreshing;
        private string _searchText;
        private bool _isConnected;
        private bool _isRefreshed;
        private string _status;
        private StartPageItem _selectedStartPageItem = null;
        private ObservableCollection<StartPageItem> _startPageItems;
        private ObservableCollection<BelegViewModel> _belegListe;
        private ObservableCollection<BelegViewModel> _deletedBelegListe;
        private ObservableCollection<BelegViewModel> _filteredBelegListe;
        private BelegViewModel _selectedBeleg = null;
        private string _currentUserName;
        private string _currentUserOid;
        private string _lastSync;
        private string _currentLatitude;
        private string _currentLongitude;
        private DateTimeOffset _currentLocationTimestamp;
        private bool _userIsActive = true;
        /// <summary>
        /// Weather cache keyed by PLZ, filled by RefreshWeatherData; entries older than two hours
        /// are fetched again.
        /// </summary>
        private List<WeatherData> _weatherStore = new List<WeatherData>(); 
        #endregion
        public MainViewModel()
        {
            // Resolves both services before anything else, because the later steps and commands
            // depend on them.
            Title = "peltanix";

            _cloudService = ServiceLocator.Instance.Resolve<ICloudService>();
            _weatherService = ServiceLocator.Instance.Resolve<IWeatherService>();

            StartPageItems = new ObservableCollection<StartPageItem>();
            BelegListe = new ObservableCollection<BelegViewModel>();
            DeletedBelegListe = new ObservableCollection<BelegViewModel>();
            FilteredBelegListe = new ObservableCollection<BelegViewModel>();

            // Replaces the empty collection created above with the items from NavigationHelper,
            // which receives this model.
            StartPageItems = NavigationHelper.GetStartPageItems(this);

            IsRefreshing = false;
            IsRefreshed = false;

            CurrentUserName = Helpers.Settings.UserFullName;
            // Formats as the weekday name, day.month.year and hour:minute, followed by a literal
            // "h" because the backslash escapes it in the format string.
            LastSync = Helpers.Settings.LastSync.ToString("dddd, dd.MM.yyyy  H:mm \\h");

            IsConnected = CrossConnectivity.Current.IsConnected;

            // Tablets and desktops get a NavigationPage around StartPage and navigate on it.
            // Phones get StartPageHandy as the main page, and pushes go to the navigation of its
            // Detail page.
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                _page = new StartPage
                {
                    BindingContext = this
                };
                Application.Current.MainPage = new NavigationPage(_page);
                _navi = Application.Current.MainPage.Navigation;
            }
            else
            {
                StartPageHandy startPage = new StartPageHandy
                {
                    BindingContext = this
                };
                _page = startPage;
                Application.Current.MainPage = _page;
                _navi = startPage.Detail.Navigation;
            }

            // After any ViewModelBase sends "SyncFinished", OnAppearing runs again on the main
            // thread, so lists and counts reload after a sync finished elsewhere.
            MessagingCenter.Subscribe<ViewModelBase>(this, "SyncFinished", new Action<ViewModelBase>((sender) =>
            {
                Device.BeginInvokeOnMainThread(() => OnAppearing());
            }));

        }

        /// <summary>
        /// Runs the first load and the later UI refreshes whenever the start page appears.
        /// Exceptions are shown as an unknown-error message and are not rethrown, because this is
        /// an async void handler.
        /// </summary>
        public override async void OnAppearing()
        {
            if (IsBusy)
            {
                return;
            }

            // The swipe gesture of the phone layout is only enabled while this page is visible;
            // OnDisappearing turns it off again.
            if (_page is StartPageHandy)
            {
                ((StartPageHandy)_page).IsGestureEnabled = true;
            }

            try
            {
                // The full load happens only the first time, before anything has been refreshed.
                // The sync is part of it only if the device has never synced; otherwise the stored
                // data is simply read.
                if (!IsRefreshed && !HasAppeared)
                {
                    await RefreshItems(syncItems: !Settings.HasSynced);
                }

                // Thumbnails are regenerated when the stored preview version differs from the
                // constant. The setting is updated only when generation reports success, so a
                // failed run is tried again on the next appearance.
                if (Settings.ImagePreviewVersion != Constants.ImagePreviewVersion)
                {
                    var newImagePreviewVersion = await ImageHelper.CreateAllThumbnailsPreviewsAsync();
                    if (newImagePreviewVersion)
                    {
                        Settings.ImagePreviewVersion = Constants.ImagePreviewVersion;
                    }
                }

                await RefreshUI();
            }
            catch (Exception e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "OnAppearing");
            }
            finally
            {
                IsBusy = false;
            }

            base.OnAppearing();
        }

        public override void OnDisappearing()
        {
            if (_page is StartPageHandy)
            {
                ((StartPageHandy)_page).IsGestureEnabled = false;
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// Order matters here. The selected Beleg is saved first so its edits reach the data before
        /// counts and filters are recomputed. Weather runs last because it iterates
        /// FilteredBelegListe, which the filter step has just set up.
        /// </summary>
        public async Task RefreshUI()
        {
            LastSync = Settings.LastSync.ToString("dddd, dd.MM.yyyy  H:mm \\h");

            await SaveSelectedBeleg();
            NavigationHelper.RefreshItemCounts(this);
            NavigationHelper.FilterBelegeByStartPageItem(SelectedStartPageItem, this);
            await RefreshDrivingDirections();
            await RefreshWeatherData();
        }

        #region properties

        public RelayCommand SelectStartPageItem
        {
            get
            {
                return _selectStartPageItem ?? (_selectStartPageItem = new RelayCommand(
                  SelectStartPageItemExecute,
                  CanSelectStartPageItem));
            }
        }
        /// <summary>
        /// Applies the selected start-page item to the Beleg list. The time-tracking entry is not a
        /// list category: it opens the time-tracking screen (only after a refresh) and the
        /// selection falls back to the first item.
        /// </summary>
        public async void SelectStartPageItemExecute(object obj)
        {
            if (!UserIsActive)
            {
                return;
            }

            if (IsNavigating)
            {
                return;
            }

            IsNavigating = true;

            if (SelectedStartPageItem != null && SelectedStartPageItem.Bezeichnung == NavigationHelper.zeiterfassung)
            {
                if (IsRefreshed)
                {
                    new ZeiterfassungViewModel(_navi);
                }

                // Without this reset, the time-tracking item would stay selected and choosing it
                // again would not register as a change.
                this.SelectedStartPageItem = StartPageItems.FirstOrDefault();
            }
            NavigationHelper.FilterBelegeByStartPageItem(SelectedStartPageItem, this);
            await RefreshWeatherData();
            IsNavigating = false;
        }
        private bool CanSelectStartPageItem(object obj)
        {
            return (SelectedStartPageItem != null);

        }

        public RelayCommand SearchCommand
        {
            get
            {
                return _searchCommand ?? (_searchCommand = new RelayCommand(
                  SearchCommandExecute));
            }
        }
        /// <summary>
        /// Splits the lower-cased search text on single spaces and keeps only Belege whose
        /// SearchString contains every part. For "Müller  Dach" the parts are "müller", "" and
        /// "dach"; the empty part matches everything, so double spaces do not shrink the result.
        /// </summary>
        public void SearchCommandExecute(object obj)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            var tags = (SearchText ?? string.Empty).ToLower().Split(' ');
            // The start-page filter is applied first, so each search narrows the current category
            // and not the result of an earlier search. An empty SearchText gives one empty part
            // and so just restores the category list.
            NavigationHelper.FilterBelegeByStartPageItem(this.SelectedStartPageItem, this);
            FilteredBelegListe = new ObservableCollection<BelegViewModel>(FilteredBelegListe.Where(x => tags.All(y => x.SearchString.ToLower().Contains(y))));

            IsBusy = false;
        }

        public RelayCommand Delete
        {
            get
            {
                return _delete ?? (_delete = new RelayCommand(
                  DeleteExecute, CanDeleteExecute));
            }
        }
        /// <summary>
        /// Asks for confirmation through the "ShowAlert" message. The actual deletion runs in the
        /// OnCompleted callback after the user answers, so IsBusy is released below before the
        /// answer arrives.
        /// </summary>
        public void DeleteExecute(object obj)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            var messageClass = new DisplayAlertMessage();
            messageClass.Title = "Beleg löschen";
            messageClass.Message = "Wollen sie den Beleg wirklich löschen?";
            messageClass.Accept = "Löschen";
            messageClass.Cancel = "Beibehalten";
            messageClass.OnCompleted += async delegate (bool accept) {
                if (accept)
                {
                    var belegvm = obj as BelegViewModel;
                    // The Beleg is deleted through the cloud service first, then removed from the
                    // local list, and RefreshUI then rebuilds counts and the filtered list.
                    await _cloudService.DeleteBelegAsync(belegvm.Beleg);
                    this.BelegListe.Remove(belegvm);
                    await RefreshUI();
                }
            };
            MessagingCenter.Send(Application.Current, "ShowAlert", messageClass);


            IsBusy = false;
        }
        /// <summary>
        /// Only open Belege without an ExternId may be deleted; anything that is not a
        /// BelegViewModel is refused.
        /// </summary>
        public bool CanDeleteExecute(object obj)
        {
            var beleg = obj as BelegViewModel;
            var result = beleg != null && !beleg.Abgeschlossen && string.IsNullOrEmpty(beleg.ExternId);
            return result;
        }

        public RelayCommand Duplicate
        {
            get
            {
                return _duplicate ?? (_duplicate = new RelayCommand(
                  DuplicateExecute, CanDuplicateExecute));
            }
        }

        /// <summary>
        /// After confirmation, opens the create/edit flow with the given Beleg as source and copy
        /// set to true, passing an empty type string.
        /// </summary>
        public void DuplicateExecute(object obj)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;


            var messageClass = new DisplayAlertMessage
            {
                Title = "Duplizieren",
                Message = "Wollen sie den Beleg Duplizieren?",
                Cancel = "Abbrechen",
                Accept = "Duplizieren"
            };
            messageClass.OnCompleted += delegate (bool accept) {
                if (accept)
                {
                    new EditCreateBelegViewModel(_navi, this, obj as BelegViewModel, "", copy: true);
                }
            };
            MessagingCenter.Send(Application.Current, "ShowAlert", messageClass);




            IsBusy = false;
        }
        public bool CanDuplicateExecute(object obj)
        {
            return true;
        }

        public RelayCommand SelectBeleg
        {
            get
            {
                return _selectBeleg ?? (_selectBeleg = new RelayCommand(
                  SelectBelegExecute, CanSelectBeleg));
            }
        }
        /// <summary>
        /// Reloads the items of the selected Beleg before it is shown. Open Belege go to the
        /// editable BelegPage and closed ones to the read-only summary page.
        /// </summary>
        public async void SelectBelegExecute(object obj)
        {
            if (!UserIsActive)
            {
                return;
            }

            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            // Items are unloaded before loading, so the page shows the current stored positions
            // rather than ones left over from an earlier opening.
            this.SelectedBeleg.UnloadItems();
            await SelectedBeleg.LoadItems();

            if (!SelectedBeleg.Abgeschlossen)
            {
                // Prices are shown only when the user has a MitarbeiterId and the Belegart is not
                // "AGBT".
                bool showPreise = !string.IsNullOrEmpty(this.Benutzer.MitarbeiterId) && SelectedBeleg.Belegart != "AGBT";
                await _navi.PushAsync(new BelegPage(SelectedBeleg, showPreise));
            }
            else
            {
                var page = new BelegZusammenfassung()
                {
                    BindingContext = SelectedBeleg
                };
                await _navi.PushAsync(page);
            }

            SelectedBeleg = null; //selection immer aufheben, damit selectedItem auch bei OnAppearing (von Zurueck) gesetzt wird

            IsBusy = false;
        }
        private bool CanSelectBeleg(object obj)
        {
            return (SelectedBeleg != null);
        }

        public RelayCommand Sync
        {
            get
            {
                return _sync ?? (_sync = new RelayCommand(
                  SyncExecute, CanSync));
            }
        }
        /// <summary>
        /// The connectivity state is read again before syncing so CanChangeUser and the sync both
        /// see the current network status.
        /// </summary>
        public async void SyncExecute(object obj)
        {
            IsConnected = CrossConnectivity.Current.IsConnected;
            await RefreshItems(syncItems: true);
        }
        /// <summary>
        /// A sync cannot start while a refresh or logout has the UI locked.
        /// </summary>
        private bool CanSync(object obj)
        {
            return !IsRefreshing;
        }

        public RelayCommand ChangeUser
        {
            get
            {
                return _changeUser ?? (_changeUser = new RelayCommand(
                  ChangeUserExecute, CanChangeUser));
            }
        }
        /// <summary>
        /// Logs out after confirmation and then starts a sync. Network failures are reported as
        /// no-network errors and everything else as unknown errors.
        /// </summary>
        public void ChangeUserExecute(object obj)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            var messageClass = new DisplayAlertMessage
            {
                Title = "Abmelden",
                Message = "Möchten Sie den aktuellen Benutzer " + CurrentUserName + " abmelden?",
                Accept = "Abmelden",
                Cancel = "Nicht abmelden"
            };
            messageClass.OnCompleted += async delegate (bool accept) {
                if (accept)
                {
                    try
                    {
                        await LogoutAsync();
                        SyncExecute(null); //Logout beim Server und starte Sync
                    }
                    catch (HttpRequestException e)
                    {
                        NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_NONETWORK, e, "ChangeUserExecute");
                    }
                    catch (WebException e)
                    {
                        NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_NONETWORK, e, "ChangeUserExecute");
                    }
                    catch (Exception e)
                    {
                        NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "ChangeUserExecute");
                    }
                }
            };
            MessagingCenter.Send(Application.Current, "ShowAlert", messageClass);

            IsBusy = false;
        }
        /// <summary>
        /// Logout needs the network, because LogoutAsync calls the cloud service; the IsConnected
        /// setter re-evaluates this command.
        /// </summary>
        private bool CanChangeUser(object obj)
        {
            return UIEnabled && IsConnected;
        }

        public RelayCommand NewBeleg
        {
            get
            {
                return _newBeleg ?? (_newBeleg = new RelayCommand(
                  NewBelegExecute, CanNewBeleg));
            }
        }
        /// <summary>
        /// Offers the Belegtyp names in an action sheet; the chosen name becomes the type of the
        /// new Beleg. Only refreshed data allows creating one.
        /// </summary>
        public void NewBelegExecute(object obj)
        {
            if (!UserIsActive)
            {
                return;
            }

            if (IsBusy || !IsRefreshed)
            {
                return;
            }

            IsBusy = true;

            var belegtypen = BelegtypHelper.GetBelegtypen()
                .Select(b => b.Bezeichnung)
                .ToList();

            var message = new DisplayAlertMessage
            {
                Title = "Neuen Beleg anlegen",
                Cancel = "Abbrechen",
                Choices = belegtypen
            };

            message.OnActionCompleted += (accept) => {
                // The action sheet returns the Cancel text or an empty string when nothing was
                // chosen; both are ignored.
                if (accept != message.Cancel && !string.IsNullOrEmpty(accept))
                {
                    new EditCreateBelegViewModel(_navi, this, null, accept);
                }
            };

            MessagingCenter.Send(Application.Current, "ShowActionSheet", message);

            IsBusy = false;
        }
        private bool CanNewBeleg(object obj)
        {
            return UIEnabled;
        }

        public RelayCommand ShowArtikelKatalog
        {
            get
            {
                return _showArtikelKatalog ?? (_showArtikelKatalog = new RelayCommand(
                  ShowArtikelKatalogExecute,
                  CanShowArtikelKatalog));
            }
        }
        public void ShowArtikelKatalogExecute(object obj)
        {
            if (!UserIsActive)
            {
                return;
            }

            if (IsBusy || !IsRefreshed)
            {
                return;
            }

            IsBusy = true;

            // The view model gets the navigation and a null argument; no reference to it is kept
            // here.
            new ArtikelListeViewModel(_navi, null);

            IsBusy = false;
        }

        private bool CanShowArtikelKatalog(object obj)
        {
            return UIEnabled;
        }

        public RelayCommand ShowKundenstamm
        {
            get
            {
                return _showKundenstamm ?? (_showKundenstamm = new RelayCommand(
                  ShowKundenstammExecute,
                  CanShowKundenstamm));
            }
        }
        public void ShowKundenstammExecute(object obj)
        {
            if (!UserIsActive)
            {
                return;
            }

            if (IsBusy || !IsRefreshed)
            {
                return;
            }

            IsBusy = true;

            // Opens the customer list with a null argument and false; no reference to the view
            // model is kept here.
            new KundenListeViewModel(_navi, null, false);

            IsBusy = false;
        }
        private bool CanShowKundenstamm(object obj)
        {
            return UIEnabled;
        }

        public RelayCommand ShowInfoPage
        {
            get
            {
                return _showInfoPage ?? (_showInfoPage = new RelayCommand(
                  ShowInfoPageExecute,
                  CanShowInfoPage));
            }
        }
        public async void ShowInfoPageExecute(object obj)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            await _navi.PushAsync(new InfoPage());

            IsBusy = false;
        }
        private bool CanShowInfoPage(object obj)
        {
            return UIEnabled;
        }

        public Benutzer Benutzer { get; set; }

        /// <summary>
        /// UIEnabled depends on this value, so its change notification is raised here too, along
        /// with notifications for IsRefreshed and UserIsActive, which the bindings re-read.
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                if (_isRefreshing != value)
                {
                    _isRefreshing = value;
                    OnPropertyChanged(nameof(IsRefreshing));
                    OnPropertyChanged(nameof(UIEnabled));
                    OnPropertyChanged(nameof(IsRefreshed));
                    OnPropertyChanged(nameof(UserIsActive));
                }
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            // Clearing the search text reruns the search at once, which restores the unfiltered
            // category list without a separate command.
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    OnPropertyChanged(nameof(SearchText));
                    if (String.IsNullOrEmpty(_searchText))
                    {
                        SearchCommandExecute(null);
                    }
                }
            }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            // Only ChangeUser depends on the connection, so only its CanExecute is re-evaluated.
            set
            {
                if (_isConnected != value)
                {
                    _isConnected = value;
                    OnPropertyChanged(nameof(IsConnected));
                    ChangeUser.RaiseCanExecuteChanged();
                }
            }
        }

        public bool IsRefreshed
        {
            get { return _isRefreshed; }
            set
            {
                if (_isRefreshed != value)
                {
                    _isRefreshed = value;
                    OnPropertyChanged(nameof(IsRefreshed));
                }
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    OnPropertyChanged(nameof(Status));
                }
            }
        }

        /// <summary>
        /// Derived from IsRefreshing, with no field of its own; it is false while a refresh or
        /// logout locks the UI.
        /// </summary>
        public bool UIEnabled
        {
            get { return !IsRefreshing; }
        }

        /// <summary>
        /// Set to false in RefreshItems for a deactivated user; the navigation commands then do
        /// nothing.
        /// </summary>
        public bool UserIsActive
        {
            get { return _userIsActive; }
            set
            {
                if (_userIsActive != value)
                {
                    _userIsActive = value;
                    OnPropertyChanged(nameof(UserIsActive));
                }
            }
        }

        public StartPageItem SelectedStartPageItem
        {
            get { return _selectedStartPageItem; }
            set
            {
                if (_selectedStartPageItem != value)
                {
                    _selectedStartPageItem = value;
                    OnPropertyChanged(nameof(SelectedStartPageItem));
                }
            }
        }

        public ObservableCollection<StartPageItem> StartPageItems
        {
            get { return _startPageItems; }
            set
            {
                if (_startPageItems != value)
                {
                    _startPageItems = value;
                    OnPropertyChanged(nameof(StartPageItems));
                }
            }
        }

        public ObservableCollection<BelegViewModel> BelegListe
        {
            get { return _belegListe; }
            set
            {
                if (_belegListe != value)
                {
                    _belegListe = value;
                    OnPropertyChanged(nameof(BelegListe));
                }
            }
        }

        public ObservableCollection<BelegViewModel> DeletedBelegListe
        {
            get { return _deletedBelegListe; }
            set
            {
                if (_deletedBelegListe != value)
                {
                    _deletedBelegListe = value;
                    OnPropertyChanged(nameof(DeletedBelegListe));
                }
            }
        }

        public ObservableCollection<BelegViewModel> FilteredBelegListe
        {
            get { return _filteredBelegListe; }
            // There is no equality check, so assigning even the same collection raises the change
            // notification and refreshes the bound list.
            set
            {
                _filteredBelegListe = value;
                OnPropertyChanged(nameof(FilteredBelegListe));
            }
        }

        public BelegViewModel SelectedBeleg
        {
            get { return _selectedBeleg; }
            set
            {
                if (_selectedBeleg != value)
                {
                    _selectedBeleg = value;
                    OnPropertyChanged(nameof(SelectedBeleg));
                }
            }
        }

        public string CurrentUserName
        {
            get { return _currentUserName; }
            set
            {
                if (_currentUserName != value)
                {
                    _currentUserName = value;
                    OnPropertyChanged(nameof(CurrentUserName));
                }
            }
        }

        public string CurrentUserOid
        {
            get { return _currentUserOid; }
            // Raises no change notification, so bindings do not see updates to this value.
            set
            {
                _currentUserOid = value;
            }
        }

        public string LastSync
        {
            get { return _lastSync; }
            set
            {
                if (_lastSync != value)
                {
                    _lastSync = value;
                    OnPropertyChanged(nameof(LastSync));
                }
            }
        }

        public string CurrentLatitude
        {
            get
            {
                return _currentLatitude;
            }
            // Commas are replaced by dots, so a position formatted with a decimal comma, such as
            // "48,1", is stored as "48.1". The comparison uses the converted value so that no
            // notification is raised for an unchanged position.
            set
            {
                if (_currentLatitude != value.Replace(',', '.'))
                {
                    _currentLatitude = value.Replace(',', '.');
                    OnPropertyChanged(nameof(CurrentLatitude));
                }
            }
        }

        public string CurrentLongitude
        {
            get
            {
                return _currentLongitude;
            }
            set
            {
                if (_currentLongitude != value.Replace(',', '.'))
                {
                    _currentLongitude = value.Replace(',', '.');
                    OnPropertyChanged(nameof(CurrentLongitude));
                }
            }
        }

        public DateTimeOffset CurrentLocationTimestamp
        {
            get
            {
                return _currentLocationTimestamp;
            }
            set
            {
                if (_currentLocationTimestamp != value)
                {
                    _currentLocationTimestamp = value;
                    OnPropertyChanged(nameof(CurrentLocationTimestamp));
                }
            }
        }

        #endregion

        #region methods
        /// <summary>
        /// Logs out on the server and resets the local user state and settings. The busy guard
        /// makes it return without doing anything when another operation runs, unless force is set.
        /// </summary>
        public async Task LogoutAsync(bool force = false)
        {

            if (IsBusy && !force)
            {
                return;
            }

            IsBusy = true;
            IsRefreshing = true;

            try
            {
                // Pending Beleg notifications are written to a file named after the current
                // UserOid, before UserOid is cleared further down, so they can be kept for that
                // user.
                if (Settings.HasBelegNotifications)
                {
                    IFile notificationsFile = await FileSystem.Current.LocalStorage.CreateFileAsync(Settings.UserOid + ".temp", CreationCollisionOption.OpenIfExists);
                    await notificationsFile.WriteAllTextAsync(Settings.BelegNotifications);
                }

                // Local state is cleared only after the server logout returned, so a failed logout
                // leaves the lists in place.
                await _cloudService.LogoutAsync();
                Clear();

                Settings.UserFullName = string.Empty;
                Settings.LastAuthentication = Constants.DefaultDate;
                Settings.LastSync = Constants.DefaultDate;
                Settings.LastStammSync = Constants.DefaultDate;
                Settings.UserOid = string.Empty;
                Settings.StoreGuid = string.Empty;
                Settings.LastTaetigkeit = String.Empty;
                Settings.BelegNotifications = String.Empty;
                Settings.DbVersion = String.Empty;
                Settings.KeineMailKunde = false;
                Settings.ArtikelPreiseAmTablet = false;
                Settings.HasDSGVOChecked = false;
            }
            catch (Exception)
            {
                // The caller shows the error; the settings stay as they were.
                throw;
            }
            finally
            {
                IsRefreshing = false;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Drops the lists, the selection and the user of the current session and rebuilds the
        /// start-page items. Items removed for the previous user in RefreshItems, such as the
        /// time-tracking entry, are therefore not carried over.
        /// </summary>
        public void Clear()
        {
            BelegListe = new ObservableCollection<BelegViewModel>();
            FilteredBelegListe = new ObservableCollection<BelegViewModel>();
            SelectedBeleg = null;
            Benutzer = null;
            CurrentUserName = string.Empty;
            CurrentUserOid = string.Empty;
            StartPageItems = new ObservableCollection<StartPageItem>();
            // The assignment of an empty collection above is immediately replaced by the items
            // built by NavigationHelper.
            StartPageItems = NavigationHelper.GetStartPageItems(this);
            IsRefreshed = false;
        }

        /// <summary>
        /// Optionally syncs, then loads the user, the Belege and the locally kept deleted Belege
        /// into the lists. It marks the model as refreshed and selects the first start-page item.
        /// The UI stays locked by IsRefreshing for the whole run; the outer finally always ends the
        /// sync and releases the flags, even after the early returns.
        /// </summary>
        public async Task RefreshItems(bool syncItems = false, bool syncStamm = false)
        {


            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            if (!IsRefreshing)
            {
                // Created even when no sync is requested; it is only used when syncItems is true.
                var sync = new SyncViewModel(_navi, this, syncStamm);

                try
                {
                    IsRefreshing = true; //UI sperren

                    try
                    {
                        if (syncItems)
                        {
                            await sync.SyncAsync();
                        }

                        #region Refresh Server sync

                        // Without both a completed Beleg sync and a completed master-data sync
                        // there is nothing to load yet. The outer finally still runs and releases
                        // the locks.
                        if (!Settings.HasSynced || !Settings.HasStammSynced)
                        {
                            IsRefreshing = false;
                            return;//bis sync erledigt ist
                        }

                        Benutzer = await _cloudService.GetBenutzerAsync();

                        if (Benutzer != null)
                        {
                            // A deactivated user keeps the session, but the name is marked and
                            // UserIsActive becomes false, so the navigation commands are disabled.
                            // The marked name is also stored in the settings.
                            if (Benutzer.IsActive)
                            {
                                CurrentUserName = Benutzer.Bezeichnung;
                                UserIsActive = true;
                            }
                            else
                            {
                                CurrentUserName = "BENUTZER DEAKTIVIERT (" + Benutzer.Bezeichnung + ")";
                                UserIsActive = false;
                            }
                            Settings.UserFullName = CurrentUserName;
                        }
                        else
                        {
                            var messageClass = new DisplayAlertMessage
                            {
                                Title = "Kein gültiger Benutzer!",
                                Message = "Sie sind mit keinem gültigen Benutzer angemeldet, evtl. wurde der Transfer Bennutzer verwendet?\n\nBitte melden Sie sich erneut mit dem richtigen Benutzer an!"
                            };
                            MessagingCenter.Send(Application.Current, "ShowAlert", messageClass);

                            IsRefreshing = false;
                            return; //Wenn Benutzer ungültig ist dann return;
                        }

                        // Users without a MitarbeiterId lose the time-tracking item on the start
                        // page.
                        if (string.IsNullOrEmpty(Benutzer.MitarbeiterId))
                        {
                            var zeiterfassung = StartPageItems.Where(s => s.Bezeichnung == NavigationHelper.zeiterfassung).FirstOrDefault();
                            if (zeiterfassung != null)
                            {
                                StartPageItems.Remove(zeiterfassung);
                            }
                        }

                        // Sorted by appointment date; Belege without one get DateTime.MaxValue and
                        // so end up at the end of the list.
                        var belege = new List<Beleg>((await _cloudService.GetBelegeAsync())
                            .OrderBy(t => t.Termindatum ?? DateTime.MaxValue)
                            .ToList());

                        // The existing collection is cleared and refilled rather than replaced, so
                        // bindings to BelegListe keep the same instance.
                        BelegListe.Clear();
                        foreach (var beleg in belege)
                        {
                            BelegListe.Add(new BelegViewModel(_navi, beleg, this));
                        }

                        List<DeletedBelegViewModel> deletedBelege = await ServiceLocator.Instance.Resolve<ILocalBelegService>().GetBelege();

                        // The local service may return null; that is treated as an empty list.
                        if (deletedBelege == null)
                        {
                            deletedBelege = new List<DeletedBelegViewModel>();
                        }

                        DeletedBelegListe.Clear();
                        foreach (var deletedBeleg in deletedBelege)
                        {
                            // Entries without a Beleg are skipped. Each kept entry gets its stored
                            // HtmlString copied onto the new view model.
                            if (deletedBeleg.Beleg != null)
                            {
                                var beleg = new BelegViewModel(_navi, deletedBeleg.Beleg, this);
                                beleg.HtmlString = deletedBeleg.HtmlString;
                                DeletedBelegListe.Add(beleg);
                            }
                        }
                        #endregion

                        NavigationHelper.RefreshItemCounts(this);
                        // Selecting the first item also resets any category or time-tracking
                        // selection from before the refresh.
                        SelectedStartPageItem = StartPageItems.FirstOrDefault();
                        IsRefreshed = true;
                        Status = string.Empty;
                    }
                    catch (Exception e)
                    {
                        NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "RefreshItems");
                    }
                    finally
                    {
                        IsRefreshing = false; //UI entsperren
                    }
                }
                finally
                {
                    // The sync is only ended if one was started, which keeps the calls to
                    // SyncAsync and QuitSyncAsync paired.
                    if (syncItems)
                    {
                        await sync.QuitSyncAsync();
                    }
                    IsRefreshing = false;
                    IsBusy = false;

                    // The data-protection notice is shown once. The flag is set right after
                    // showing it and is reset only by LogoutAsync, so it appears again for the
                    // next user.
                    if (!Settings.HasDSGVOChecked)
                    {
                        NavigationHelper.ShowDSGVOMessage();
                        Settings.HasDSGVOChecked = true;
                    }
                }

            }
        }

        public async Task SaveSelectedBeleg()
        {
            if (SelectedBeleg != null)
            {
                await SelectedBeleg.SaveBelegExecute();
            }
        }

        /// <summary>
        /// Attaches weather data to the open Belege in FilteredBelegListe, using the PLZ of the
        /// delivery address or, failing that, of the billing address. It returns at once when
        /// weather is turned off, the service is unreachable or a run is already in progress.
        /// </summary>
        public async Task RefreshWeatherData()
        {
            if (IsRefreshingWeather || Settings.KeineWeatherData || !(await _weatherService.IsWeatherServiceReachableAndRunning()))
            {
                return;
            }
            IsRefreshingWeather = true;

            int count = 0;
            foreach (var beleg in FilteredBelegListe)
            {
                try
                {
                    string plz = string.Empty;
                    if (!String.IsNullOrWhiteSpace(beleg.LiefPLZ))
                    {
                        plz = beleg.LiefPLZ.Trim();
                    }
                    else if (!String.IsNullOrWhiteSpace(beleg.RePLZ))
                    {
                        plz = beleg.RePLZ.Trim();
                    }

                    // Closed Belege and Belege without any PLZ get no weather.
                    if (!String.IsNullOrWhiteSpace(plz) && !beleg.Abgeschlossen)
                    {
                        var weather = _weatherStore
                            .Where(w => w.Plz == plz)
                            .FirstOrDefault();
                        // A cached entry is reused if it is at most two hours old; otherwise fresh
                        // data is fetched.
                        if (weather == null || (DateTime.Now - weather.LastUpdated) > new TimeSpan(2, 0, 0))
                        {
                            // Caps the fetches per call at twelve. count is checked before it is
                            // incremented, so fetches happen for the values 0 through 11, and the
                            // thirteenth Beleg that needs a fetch ends the loop. Belege after it
                            // keep their old weather until the next call.
                            if (count++ >= 12)
                            {
                                break;
                            }
                            weather = await _weatherService.GetWeatherForPLZAsync(plz);
                            if (weather != null)
                            {
                                // The new entry is added next to any stale entry for the same PLZ.
                                // The lookup above uses FirstOrDefault, so it may return the older
                                // entry on the next call.
                                _weatherStore.Add(weather);
                            }
                            // Called with null as well when the service returned nothing for this
                            // PLZ.
                            beleg.SetWeather(weather);
                        }
                        else
                        {
                            beleg.SetWeather(weather);
                        }
                    }
                }
                catch (Exception)
                {

                }
            }

            IsRefreshingWeather = false;
        }

        /// <summary>
        /// Computes driving directions for all open Belege from the device position. The location
        /// permission is checked, and requested once, on the calling thread. The position lookup
        /// and the updates run in a task that is not awaited, so this method returns before the
        /// directions arrive and IsRefreshingDirections is cleared while that task may still be
        /// running.
        /// </summary>
        public async Task RefreshDrivingDirections()
        {
            if (IsRefreshingDirections || Settings.KeineDrivingDirections)
            {
                return;
            }

            IsRefreshingDirections = true;

            // Directions are only computed after a completed refresh, while no refresh runs and
            // while connected.
            if (!IsRefreshing && IsRefreshed && IsConnected)
            {
                var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();

                if (status != Xamarin.Essentials.PermissionStatus.Granted && !AskedForNavigationPermission)
                {
                    status = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
                    AskedForNavigationPermission = true;
                }

                if (status == Xamarin.Essentials.PermissionStatus.Granted)
                {
                    // The list is read here on the UI thread; the task works on this copy.
                    var belege = BelegListe.ToList();
                    Task.Run(async () =>
                    {

                        if (Plugin.Geolocator.CrossGeolocator.Current.IsGeolocationEnabled && Plugin.Geolocator.CrossGeolocator.Current.IsGeolocationAvailable)
                        {
                            try
                            {
                                // Waits at most thirty seconds for a position; a timeout or any
                                // other failure ends the task through the empty catch and leaves
                                // the existing directions unchanged.
                                Position position = await Plugin.Geolocator.CrossGeolocator.Current.GetPositionAsync(timeout: new TimeSpan(0, 0, 30));

                                CurrentLatitude = position.Latitude.ToString();
                                CurrentLongitude = position.Longitude.ToString();
                                CurrentLocationTimestamp = position.Timestamp;

                                //wenn letztes update länger als eine stunde her ist dann entferne fahrzeiten
                                if ((DateTime.Now - CurrentLocationTimestamp).TotalHours > 1 || !IsConnected)
                                {
                                    foreach (var beleg in belege)
                                    {
                                        beleg.DrivingDirections = string.Empty;
                                        beleg.DrivingDistance = 0;
                                        beleg.DrivingTime = 0;
                                    }
                                    return;
                                }

                                // Closed Belege are skipped; the open ones are updated one after
                                // another in list order.
                                foreach (var beleg in belege)
                                {
                                    if (!beleg.Abgeschlossen)
                                    {
                                        await beleg.UpdateDrivingDirectionAsync();
                                    }
                                }
                            }
                            catch (Exception) { }
                        }
                    }).ConfigureAwait(continueOnCapturedContext: false);

                }
            }
            IsRefreshingDirections = false;
        }
        #endregion
    }
}

/*
 * Edits an existing time entry, or creates new ones, along with their allowances, on a page picked
 * by device type. CreateAsync runs the private constructor, which resolves the cloud service,
 * chooses employee and activity and pushes the page, and then awaits InitializeAsync, which fills
 * dates, times and the activity index. Each change of the activity index reloads the templates in
 * ZulageVorlagen and marks those already stored for the entry; start and end time changes
 * recompute the hours of "Z" templates. SaveExecute validates, writes one entry per listed
 * employee or updates the edited one, syncs allowance records from the Selected flags, and closes
 * the page.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Linq;
using System.Windows.Input;

using peltanix.Helpers;

using peltanix.Views;

namespace peltanix
{
    /// <summary>
    /// Serves as BindingContext of its own page. The pass-through properties read and write
    /// _arbeitszeit, and ZulageVorlagen holds the template models whose Selected flags
    /// SaveZulagenAsync turns into stored or deleted allowances.
    /// </summary>
    public class EditCreateArbeitszeitViewModel : ViewModelBase
    {
        #region Member

        private INavigation _navi;

        private ICloudService _cloudService;

        /// <summary>
        /// In edit mode this is the entry passed in. In create mode it is a new entry that acts as
        /// the template for the entries SaveExecute creates, one per employee.
        /// </summary>
        private ArbeitszeitViewModel _arbeitszeit;
        /// <summary>
        /// Optional Beleg. When set, new entries are added through it and GeschaeftsfallIdVisible
        /// stays false.
        /// </summary>
        private BelegViewModel _beleg;

        /// <summary>
        /// Either the tablet/desktop page or the phone page; both expose taetigkeitPicker, which
        /// the constructor fills.
        /// </summary>
        private Page _page;

        /// <summary>
        /// Employees the entry is saved for. In create mode SaveExecute creates one entry per item,
        /// and it refuses to save when the list is empty.
        /// </summary>
        private ObservableCollection<MitarbeiterModel> _mitarbeiter;

        private List<string> _taetigkeitenListe;
        /// <summary>
        /// Index into _cloudService.Taetigkeiten, or -1 for no activity.
        /// </summary>
        private int _selectedTaetigkeitIndex;

        private ObservableCollection<ZulageVorlageModel> _zulageVorlagen;

        /// <summary>
        /// Row currently chosen in each allowance list; the Toggle commands flip its Selected flag
        /// and then reset it to null.
        /// </summary>
        private ZulageVorlageModel _selectedZuschlag;
        private ZulageVorlageModel _selectedManuell;
        private ZulageVorlageModel _selectedFix;
        private ZulageVorlageModel _selectedFixNacht;

        /// <summary>
        /// Date and time of day are kept apart for the pickers; SaveExecute and the Inc/Dec
        /// commands join them again.
        /// </summary>
        private DateTime _startDate;
        private TimeSpan _startTime;

        private DateTime _endDate;
        private TimeSpan _endTime;

        /// <summary>
        /// Hours entered in hours-only mode; the setter turns them into StartTime 00:00 and a
        /// matching EndTime.
        /// </summary>
        private double _stunden;

        /// <summary>
        /// True when no entry was passed. This switches the title, the initialization and
        /// SaveExecute to the create path.
        /// </summary>
        private bool _create = false;
        /// <summary>
        /// False means the entry is saved open, without Bis.
        /// </summary>
        private bool _hasEnde = true;

        #endregion

        #region Command

        private Command _save;
        private RelayCommand _decBis;
        private RelayCommand _incBis;
        private RelayCommand _nowBis;
        private RelayCommand _decVon;
        private RelayCommand _incVon;
        private RelayCommand _nowVon;
        private RelayCommand _addEnde;
        private RelayCommand _selectMitarbeiter;
        private RelayCommand _selectGeschaeftsfall;

        private RelayCommand _toggleSelectedZuschlag;
        private RelayCommand _toggleSelectedManuell;
        private RelayCommand _toggleSelectedFix;
        private RelayCommand _toggleSelectedFixNacht;
        #endregion

        #region Methods

        /// <summary>
        /// Private, so CreateAsync is its only caller and InitializeAsync always runs after it.
        /// ZulageVorlagen must exist before any StartTime or EndTime assignment, because those
        /// setters loop over it.
        /// </summary>
        private EditCreateArbeitszeitViewModel(INavigation Navi, ArbeitszeitViewModel arbeitszeit = null, BelegViewModel beleg = null, bool hasEnde = true)
        {
            _cloudService = ServiceLocator.Instance.Resolve<ICloudService>();

            _navi = Navi;

            _beleg = beleg;
            HasEnde = hasEnde;

            // The names keep the order of _cloudService.Taetigkeiten, so a picker index maps
            // straight to an item of that list; SaveExecute and RefreshZulagenVorlagenAsync rely
            // on this.
            TaetigkeitenListe = _cloudService.Taetigkeiten.Select(x => x.Bezeichnung).ToList();
            Mitarbeiter = new ObservableCollection<MitarbeiterModel>();

            ZulageVorlagen = new ObservableCollection<ZulageVorlageModel>();

            Picker taetigkeitPicker;

            // Edit mode: the employee list holds only the entry's own employee.
            if (arbeitszeit != null)
            {
                _arbeitszeit = arbeitszeit;

                Mitarbeiter mitarbeiter = _cloudService.Mitarbeiter.Where(m => m.Id == _arbeitszeit.MitarbeiterId).FirstOrDefault();
                Mitarbeiter.Add(new MitarbeiterModel(mitarbeiter));
            }
            else
            {
                _create = true;
                Benutzer benutzer = _cloudService.Benutzer;

                // The logged-in user's employee is preselected. If no employee matches the user,
                // the first employee in the list is taken.
                Mitarbeiter ma = _cloudService.Mitarbeiter.Where(m => m.Id == benutzer.MitarbeiterId).FirstOrDefault();
                if (ma == null) { ma = _cloudService.Mitarbeiter.FirstOrDefault(); }

                Arbeitszeit neueArbeitszeit = new Arbeitszeit();

                // The activity of the last created entry is preselected if it still exists. A
                // stale id is cleared from the settings, so the failed lookup is not repeated next
                // time.
                if (Helpers.Settings.HasLastTaetigkeit)
                {
                    TaetigkeitVorlage taetigkeit = _cloudService.Taetigkeiten.Where(t => t.Id == Helpers.Settings.LastTaetigkeit).FirstOrDefault();
                    if (taetigkeit != null) { neueArbeitszeit.TaetigkeitVorlageId = taetigkeit.Id; }
                    else { Helpers.Settings.LastTaetigkeit = string.Empty; }
                }

                _arbeitszeit = new ArbeitszeitViewModel(neueArbeitszeit, null, ma);
                Mitarbeiter.Add(new MitarbeiterModel(ma));
            }

            // Desktop and tablet get the wide page; every other idiom gets the phone page.
            if (Device.Idiom == TargetIdiom.Desktop || Device.Idiom == TargetIdiom.Tablet)
            {
                EditCreateZeiteintragPage page = new EditCreateZeiteintragPage();
                taetigkeitPicker = page.taetigkeitPicker;
                _page = page;
            }
            else
            {
                Views.Handy.EditCreateZeiteintragPageHandy page = new Views.Handy.EditCreateZeiteintragPageHandy();
                taetigkeitPicker = page.taetigkeitPicker;
                _page = page;
            }

            if (_create)
            {
                if (HasEnde) _page.Title = "Neue Arbeitszeit";
                else _page.Title = "Starte Arbeit";
            }
            else
            {
                _page.Title = "Arbeitszeit bearbeiten";
            }
            // Binding to this instance happens before the push, so the page resolves its bindings
            // against the view model from the start.
            _page.BindingContext = this;

            // Items are added directly to the picker, in the same order as TaetigkeitenListe.
            foreach (TaetigkeitVorlage taetigkeit in _cloudService.Taetigkeiten)
            {
                taetigkeitPicker.Items.Add(taetigkeit.Bezeichnung);
            }

            // Not awaited, so the page can appear before InitializeAsync has filled its values
            // through the bindings.
            _navi.PushAsync(_page);
        }

        /// <summary>
        /// Values are set through the property setters, so the page receives change notifications.
        /// The method returns the same instance, which lets CreateAsync hand it out.
        /// </summary>
        private async Task<EditCreateArbeitszeitViewModel> InitializeAsync()
        {
            if (_create)
            {
                // A new entry continues where the user's last entry ended. If there is none, or it
                // is still open, the entry starts at the rounded current time. Example: the last
                // entry ended at 14:30, so the new one runs 14:30–16:30.
                Arbeitszeit lastAZ = await _cloudService.GetLastArbeitszeitAsync(_cloudService.Benutzer.MitarbeiterId);

                DateTime startZeit = lastAZ != null && lastAZ.Bis.HasValue ? lastAZ.Bis.Value : TimeHelper.RoundTime(DateTime.Now);

                StartDate = startZeit.Date;
                EndDate = startZeit.Date;

                // In hours-only mode, Stunden = 1 runs through its setter. Unless the entry is
                // whole-day, 1 stays 1 after quarter-hour rounding, so StartTime becomes 00:00 and
                // EndTime 01:00. HasEnde is forced true, so the entry is saved with an end.
                if (KeineVonBisZeitNurStunden)
                {
                    Stunden = 1;
                    HasEnde = true;
                }
                else
                {
                    StartTime = startZeit.TimeOfDay;

                    // The default span is two hours. AddHours can cross midnight, and EndDate then
                    // moves to the next day.
                    DateTime endZeit = startZeit.AddHours(2);
                    EndTime = endZeit.TimeOfDay;
                    EndDate = endZeit.Date;
                }
            }
            else
            {
                // Von is read with .Value, so an edited entry must have a start.
                StartDate = _arbeitszeit.Von.Value.Date;
                StartTime = _arbeitszeit.Von.Value.TimeOfDay;

                // Whole-day entries keep their stored time of day and are not reset from Stunden.
                if (KeineVonBisZeitNurStunden && !_arbeitszeit.GanzerTag)
                {
                    Stunden = _arbeitszeit.Stunden;
                    HasEnde = true;
                }

                if (_arbeitszeit.Bis.HasValue)
                {
                    EndDate = _arbeitszeit.Bis.Value.Date;
                    EndTime = _arbeitszeit.Bis.Value.TimeOfDay;
                }
                else
                {
                    // StartDate holds only a date, so an open entry gets 02:00 on its start day as
                    // its default end time.
                    EndDate = StartDate.Date;
                    EndTime = StartDate.AddHours(2).TimeOfDay;
                }
            }

            // The field starts at 0 and the setter ignores equal values. Setting -1 first makes
            // the next assignment a change even when the found index is 0, so
            // RefreshZulagenVorlagenAsync runs for the actual activity.
            SelectedTaetigkeitIndex = -1;
            SelectedTaetigkeitIndex = _cloudService.Taetigkeiten.FindIndex(t => t.Id == _arbeitszeit.TaetigkeitVorlageId);

            // An unknown or empty activity falls back to the first entry in the list. With no
            // activities at all the index stays -1.
            if (SelectedTaetigkeitIndex == -1 && _cloudService.Taetigkeiten.Count > 0) SelectedTaetigkeitIndex = 0;

            // Loads the subject when the entry already has a business-case number; otherwise the
            // subject is cleared.
            RefreshGeschaeftsfallBetreff();

            return this;
        }

        /// <summary>
        /// The only way to build this view model. The returned task completes after
        /// InitializeAsync, when the page has already been pushed.
        /// </summary>
        public static Task<EditCreateArbeitszeitViewModel> CreateAsync(INavigation Navi, ArbeitszeitViewModel arbeitszeit = null, BelegViewModel beleg = null, bool hasEnde = true)
        {
            var ret = new EditCreateArbeitszeitViewModel(Navi, arbeitszeit, beleg, hasEnde);
            return ret.InitializeAsync();
        }

        /// <summary>
        /// When there are unsaved changes it returns true, so the back press counts as handled; the
        /// page then closes only if the user confirms the alert. Without changes it returns false
        /// and the default back navigation proceeds.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            if (HasChanged)
            {
                DisplayAlertMessage alertMessage = new DisplayAlertMessage
                {
                    Title = "Änderungen verwerfen?",
                    Message = "Möchten Sie die Änderungen verwerfen?",
                    Accept = "Verwerfen",
                    Cancel = "Abbrechen"
                };

                alertMessage.OnCompleted += (accept) =>
                {
                    if (accept)
                    {
                        _navi.PopAsync();
                    }
                };
                // The alert is sent as a "ShowAlert" message. The pop happens later inside
                // OnCompleted, after this method has already returned true.
                MessagingCenter.Send(Xamarin.Forms.Application.Current, "ShowAlert", alertMessage);
                return true;
            }
            else
            {
                return false;
            }
        }

        public void RefreshGeschaeftsfallBetreff()
        {
            if (!string.IsNullOrEmpty(GeschaeftsfallId))
            {
                // The subject is fetched on a worker thread and is not awaited.
                // GeschaeftsfallBetreff is assigned on the UI thread when the lookup finishes,
                // unless the id has changed again by then. The lookup shows its own errors.
                var nr = GeschaeftsfallId;
                Task.Run(async () =>
                {
                    var betreff = await _cloudService.GetGeschaeftsfallBetreffByNr(nr);
                    Device.BeginInvokeOnMainThread(() => { if (nr == GeschaeftsfallId) GeschaeftsfallBetreff = betreff; });
                }).ConfigureAwait(false);
            }
            else
            {
                // Without a number, the subject is cleared at once and no lookup runs.
                GeschaeftsfallBetreff = string.Empty;
            }
        }

        /// <summary>
        /// Started without awaiting from the SelectedTaetigkeitIndex setter. A model is built for
        /// each template of the chosen activity, and "Z" templates get their hours from the current
        /// times. After the stored allowances are marked, the four filtered lists are announced so
        /// the page rebuilds them.
        /// </summary>
        private async void RefreshZulagenVorlagenAsync()
        {
            // A fresh collection replaces the old one, so selections from the previous activity do
            // not carry over. LoadZulagenAsync then restores only those stored for this entry. A
            // run overtaken by a newer one fills only its own, no longer shown, collection.
            var vorlagen = ZulageVorlagen = new ObservableCollection<ZulageVorlageModel>();

            if (SelectedTaetigkeitIndex != -1)
            {
                var zulagenVorlagen = await _cloudService.GetZulageVorlagenByTaetigkeitIdAsync(_cloudService.Taetigkeiten[SelectedTaetigkeitIndex].Id);
                foreach (ZulageVorlage zulageVorlage in zulagenVorlagen)
                {
                    ZulageVorlageModel zulageVorlageModel = new ZulageVorlageModel(zulageVorlage);
                    if (zulageVorlageModel.Berechnungstyp == "Z")
                    {
                        if (Arbeitszeit.GanzerTag || !HasEnde)
                        {
                            zulageVorlageModel.StundenMenge = 0;
                        }
                        else
                        {
                            // Whole hours plus the minutes as a fraction rounded to two places.
                            // Example: 08:00 to 10:45 gives 2 + 0.75 = 2.75. Whole-day and open
                            // entries get 0.
                            zulageVorlageModel.StundenMenge = (EndTime - StartTime).Hours + Math.Round((EndTime - StartTime).Minutes / 60.0, 2);
                        }
                    }
                    vorlagen.Add(zulageVorlageModel);
                }
            }
            await LoadZulagenAsync(_arbeitszeit.Arbeitszeit);
            // Each of these getters builds a new filtered copy, so they must be announced again
            // after the collection is replaced.
            OnPropertyChanged("ZulagenZuschlag");
            OnPropertyChanged("ZulagenManuell");
            OnPropertyChanged("ZulagenFix");
            OnPropertyChanged("ZulagenFixNacht");
        }

        /// <summary>
        /// Syncs the stored allowances of one entry with the templates. Each selected template is
        /// saved, either by updating the record found for entry and template or by creating a new
        /// one. Each unselected template deletes its stored record if there is one. Every template
        /// costs a lookup, awaited one after another. SaveExecute calls this only after the entry
        /// itself was saved or added.
        /// </summary>
        private async Task SaveZulagenAsync(Arbeitszeit arbeitszeit)
        {
            foreach (ZulageVorlageModel zulage in ZulageVorlagen)
            {
                if (zulage.Selected)
                {
                    Zulage z = await _cloudService.GetZulageByArbeitszeitAndIdZulageVorlageIdAsync(arbeitszeit.Id, zulage.Id);

                    // A new Zulage gets only the fields below; on an existing record the same
                    // fields are overwritten.
                    if (z == null) z = new Zulage();

                    z.ArbeitszeitId = arbeitszeit.Id;
                    z.ZulageVorlageId = zulage.Id;
                    z.Typ = zulage.Typ;
                    z.Berechnungstyp = zulage.Berechnungstyp;
                    z.Menge = zulage.Menge;
                    z.Bezeichnung = zulage.Bezeichnung;

                    await _cloudService.SaveZulageAsync(z);
                }
                else
                {
                    Zulage z = await _cloudService.GetZulageByArbeitszeitAndIdZulageVorlageIdAsync(arbeitszeit.Id, zulage.Id);
                    if (z != null) await _cloudService.DeleteZulageAsync(z);
                }
            }
        }

        /// <summary>
        /// Marks each template that has a stored allowance for this entry as selected and copies
        /// the stored label and amount onto it. Stored allowances whose template is not in the
        /// current list are skipped.
        /// </summary>
        private async Task LoadZulagenAsync(Arbeitszeit arbeitszeit)
        {
            var zulagen = await _cloudService.GetZulagenByArbeitszeitIdAsync(arbeitszeit.Id);
            foreach (Zulage zulage in zulagen)
            {
                ZulageVorlageModel zulageVorlage = ZulageVorlagen.Where(zvl => zvl.Id == zulage.ZulageVorlageId).FirstOrDefault();
                if (zulageVorlage != null)
                {
                    zulageVorlage.Selected = true;
                    zulageVorlage.Bezeichnung = zulage.Bezeichnung;
                    zulageVorlage.Menge = zulage.Menge;
                }
            }
        }

        #endregion

        #region Properties

        public ArbeitszeitViewModel Arbeitszeit
        {
            get { return _arbeitszeit; }
        }

        public string Notiz
        {
            get { return _arbeitszeit.Notiz; }
            set
            {
                if (_arbeitszeit.Notiz != value)
                {
                    _arbeitszeit.Notiz = value;
                    OnPropertyChanged("Notiz");
                }
            }
        }

        /// <summary>
        /// Changing the number announces the subject, which keeps its old text until the lookup
        /// started by RefreshGeschaeftsfallBetreff replaces it.
        /// </summary>
        public string GeschaeftsfallId
        {
            get { return _arbeitszeit.GeschaeftsfallId; }
            set
            {
                if (_arbeitszeit.GeschaeftsfallId != value)
                {
                    _arbeitszeit.GeschaeftsfallId = value;
                    OnPropertyChanged("GeschaeftsfallId");
                    OnPropertyChanged("GeschaeftsfallBetreff");
                    RefreshGeschaeftsfallBetreff();
                }
            }
        }

        /// <summary>
        /// Visible only when a billable activity is selected, no Beleg was passed, and the entry
        /// has no BelegId. The SelectedTaetigkeitIndex setter announces it; a change of BelegId
        /// alone does not.
        /// </summary>
        public bool GeschaeftsfallIdVisible
        {
            get
            {
                return SelectedTaetigkeitIndex != -1 && _cloudService.Taetigkeiten.Count > 0 && (!_cloudService.Taetigkeiten[SelectedTaetigkeitIndex].NichtVerrechenbar && _beleg == null && string.IsNullOrEmpty(_arbeitszeit.BelegId));
            }
        }

        public string GeschaeftsfallBetreff
        {
            get { return _arbeitszeit.GeschaeftsfallBetreff; }
            set
            {
                if (_arbeitszeit.GeschaeftsfallBetreff != value)
                {
                    _arbeitszeit.GeschaeftsfallBetreff = value;
                    OnPropertyChanged("GeschaeftsfallBetreff");
                }
            }
        }

        public ObservableCollection<MitarbeiterModel> Mitarbeiter
        {
            get { return _mitarbeiter; }
            set
            {
                if (_mitarbeiter != value)
                {
                    _mitarbeiter = value;
                    OnPropertyChanged("Mitarbeiter");
                    OnPropertyChanged("MitarbeiterNamen");
                }
            }
        }

        /// <summary>
        /// A null collection gives an empty string and an empty one gives the placeholder.
        /// Otherwise the names come one per line, so two employees give "A\nB". Only replacing
        /// Mitarbeiter announces this text; Add on the existing collection does not.
        /// </summary>
        public string MitarbeiterNamen
        {
            get
            {
                string n = string.Empty;
                if (Mitarbeiter != null)
                {
                    if (Mitarbeiter.Count == 0) { return "<kein Mitarbeiter>"; }

                    foreach (MitarbeiterModel item in Mitarbeiter)
                    {
                        if (!string.IsNullOrEmpty(n)) { n += "\n"; }
                        n += item.Bezeichnung;
                    }
                }
                return n;
            }
        }

        public List<string> TaetigkeitenListe
        {
            get { return _taetigkeitenListe; }
            set
            {
                if (_taetigkeitenListe != value)
                {
                    _taetigkeitenListe = value;
                    OnPropertyChanged("TaetigkeitenListe");
                }
            }
        }

        /// <summary>
        /// Every change announces the business-case visibility and starts a reload of the allowance
        /// templates.
        /// </summary>
        public int SelectedTaetigkeitIndex
        {
            get { return _selectedTaetigkeitIndex; }
            set
            {
                if (_selectedTaetigkeitIndex != value)
                {
                    _selectedTaetigkeitIndex = value;
                    OnPropertyChanged("SelectedTaetigkeitIndex");
                    OnPropertyChanged("GeschaeftsfallIdVisible");
                    RefreshZulagenVorlagenAsync();
                }
            }
        }

        public ObservableCollection<ZulageVorlageModel> ZulageVorlagen
        {
            get
            {
                return _zulageVorlagen;
            }
            set
            {
                if (_zulageVorlagen != value)
                {
                    _zulageVorlagen = value;
                    OnPropertyChanged("ZulageVorlagen");
                }
            }
        }

        /// <summary>
        /// Returns null while ZulageVorlagen is null; otherwise it returns a new collection on each
        /// read. The items are the same models, so a Selected flag set through a copy is seen by
        /// ZulageVorlagen and SaveZulagenAsync.
        /// </summary>
        public ObservableCollection<ZulageVorlageModel> ZulagenZuschlag
        {
            get
            {
                ObservableCollection<ZulageVorlageModel> ret = null;
                if (ZulageVorlagen != null) { ret = new ObservableCollection<ZulageVorlageModel>(ZulageVorlagen.Where(z => z.Berechnungstyp == "Z").ToList()); }
                return ret;
            }
        }

        public ZulageVorlageModel SelectedZuschlag
        {
            get { return _selectedZuschlag; }
            set
            {
                if (_selectedZuschlag != value)
                {
                    _selectedZuschlag = value;
                    OnPropertyChanged("SelectedZuschlag");
                }
            }
        }

        /// <summary>
        /// Same as ZulagenZuschlag, for Berechnungstyp "M".
        /// </summary>
        public ObservableCollection<ZulageVorlageModel> ZulagenManuell
        {
            get
            {
                ObservableCollection<ZulageVorlageModel> ret = null;
                if (ZulageVorlagen != null) { ret = new ObservableCollection<ZulageVorlageModel>(ZulageVorlagen.Where(z => z.Berechnungstyp == "M").ToList()); }
                return ret;
            }
        }

        public ZulageVorlageModel SelectedManuell
        {
            get { return _selectedManuell; }
            set
            {
                if (_selectedManuell != value)
                {
                    _selectedManuell = value;
                    OnPropertyChanged("SelectedManuell");
                }
            }
        }

        /// <summary>
        /// Same as ZulagenZuschlag, for Berechnungstyp "F".
        /// </summary>
        public ObservableCollection<ZulageVorlageModel> ZulagenFix
        {
            get
            {
                ObservableCollection<ZulageVorlageModel> ret = null;
                if (ZulageVorlagen != null) { ret = new ObservableCollection<ZulageVorlageModel>(ZulageVorlagen.Where(z => z.Berechnungstyp == "F").ToList()); }
                return ret;
            }
        }

        public ZulageVorlageModel SelectedFix
        {
            get { return _selectedFix; }
            set
            {
                if (_selectedFix != value)
                {
                    _selectedFix = value;
                    OnPropertyChanged("SelectedFix");
                }
            }
        }

        /// <summary>
        /// Same as ZulagenZuschlag, for Berechnungstyp "FN".
        /// </summary>
        public ObservableCollection<ZulageVorlageModel> ZulagenFixNacht
        {
            get
            {
                ObservableCollection<ZulageVorlageModel> ret = null;
                if (ZulageVorlagen != null) { ret = new ObservableCollection<ZulageVorlageModel>(ZulageVorlagen.Where(z => z.Berechnungstyp == "FN").ToList()); }
                return ret;
            }
        }

        public ZulageVorlageModel SelectedFixNacht
        {
            get { return _selectedFixNacht; }
            set
            {
                if (_selectedFixNacht != value)
                {
                    _selectedFixNacht = value;
                    OnPropertyChanged("SelectedFixNacht");
                }
            }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                if (_startDate != value)
                {
                    _startDate = value;
                    OnPropertyChanged("StartDate");
                }
            }
        }

        /// <summary>
        /// The field is set before the loop, so the calculation reads the new start. The loop needs
        /// ZulageVorlagen to be non-null, and it uses the same formula as
        /// RefreshZulagenVorlagenAsync.
        /// </summary>
        public TimeSpan StartTime
        {
            get { return _startTime; }
            set
            {
                if (_startTime != value)
                {
                    _startTime = value;
                    foreach (ZulageVorlageModel zulage in ZulageVorlagen)
                    {
                        if (zulage.Berechnungstyp == "Z")
                        {
                            if (Arbeitszeit.GanzerTag || !HasEnde)
                            {
                                zulage.StundenMenge = 0;
                            }
                            else
                            {
                                zulage.StundenMenge = (EndTime - StartTime).Hours + Math.Round((EndTime - StartTime).Minutes / 60.0, 2);
                            }
                        }
                    }
                    OnPropertyChanged("StartTime");
                }
            }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                if (_endDate != value)
                {
                    _endDate = value;
                    OnPropertyChanged("EndDate");
                }
            }
        }

        public TimeSpan EndTime
        {
            get { return _endTime; }
            set
            {
                if (_endTime != value)
                {
                    _endTime = value;
                    foreach (ZulageVorlageModel zulage in ZulageVorlagen)
                    {
                        if (zulage.Berechnungstyp == "Z")
                        {
                            if (Arbeitszeit.GanzerTag || !HasEnde)
                            {
                                zulage.StundenMenge = 0;
                            }
                            else
                            {
                                // Here the hours come from TotalHours rounded to two places.
                                // Example: 08:00 to 10:50 gives 2.8333 → 2.83, the same as the 2 +
                                // 0.83 of the StartTime formula.
                                zulage.StundenMenge = Math.Round((EndTime - StartTime).TotalHours, 2);
                            }
                        }
                    }
                    OnPropertyChanged("EndTime");
                }
            }
        }

        /// <summary>
        /// The change check compares against the raw value, before clamping.
        /// </summary>
        public double Stunden
        {
            get { return _stunden; }
            set
            {
                if (_stunden != value)
                {
                    // The value is clamped to 0..23. Unless the entry is whole-day, it is rounded
                    // to the nearest quarter hour for the end time, with 0.25 as the minimum.
                    // Example: 7.4 gives round(29.6)/4 = 7.5, so 00:00 to 07:30; 0.1 gives 0,
                    // which becomes 0.25. _stunden keeps the clamped but unrounded 7.4.
                    double stunden = value > 23 ? 23 : (value < 0 ? 0 : value);

                    if (!_arbeitszeit.GanzerTag)
                    {
                        double minuten = Math.Round(stunden * 4) / 4;
                        if (minuten <= 0) { minuten = 0.25; }
                        // Both setters recompute the "Z" hours. The EndTime call comes second and
                        // leaves them at the final span, 7.5 in the example above.
                        StartTime = TimeSpan.Zero;
                        EndTime = TimeSpan.FromHours(minuten);
                    }

                    _stunden = stunden;
                    OnPropertyChanged("Stunden");
                }
            }
        }

        /// <summary>
        /// Read from the settings on every access; nothing announces a change of the setting.
        /// </summary>
        public bool KeineVonBisZeitNurStunden
        {
            get { return Helpers.Settings.KeineVonBisZeitNurStunden; }
        }

        public bool Create { get { return _create; } }

        /// <summary>
        /// There is no equality check, so every assignment raises the notification.
        /// </summary>
        public bool HasEnde
        {
            get { return _hasEnde; }
            set
            {
                _hasEnde = value;
                OnPropertyChanged("HasEnde");
            }
        }

        #endregion

        #region Commands

        public Command Save
        {
            // Created on first read and reused afterwards.
            get { return _save ?? (_save = new Command(async () => await SaveExecute())); }
        }

        /// <summary>
        /// IsBusy makes a second call return at once while a save is running, for example after a
        /// double tap.
        /// </summary>
        public async Task SaveExecute()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            // The start is the picked date plus the picked time of day.
            DateTime StartDatum = StartDate;
            StartDatum += StartTime;

            // An end time before the start time lies on the next day when EndDate, which the
            // Inc/Dec/Now commands move, is after the start date.
            DateTime EndDatum = StartDate;
            EndDatum += EndTime;
            if (EndDatum < StartDatum && EndDate.Date > StartDate.Date) EndDatum = EndDatum.AddDays(1);

            // The picker choice is written into the entry before validation, so the activity check
            // below sees it.
            if (SelectedTaetigkeitIndex != -1)
            {
                _arbeitszeit.TaetigkeitVorlageId = _cloudService.Taetigkeiten[SelectedTaetigkeitIndex].Id;
                _arbeitszeit.LoadVorlagen();
            }

            // The checks run in this order and only the first failing one shows its message, with
            // the page left open. The time check applies only to entries that have an end and are
            // not whole-day.
            if (Mitarbeiter.Count == 0)
            {
                NavigationHelper.ShowKeinMitarbeiterMessage();
            }
            else if (string.IsNullOrEmpty(_arbeitszeit.TaetigkeitVorlageId))
            {
                NavigationHelper.ShowKeineTaetigkeitMessage();
            }
            else if (EndDatum < StartDatum && HasEnde && !_arbeitszeit.GanzerTag)
            {
                NavigationHelper.ShowBeginnEndeFehlerMessage();
            }
            else if (_create)
            {
                // One new entry per employee, all sharing times, activity, note and business case;
                // only MitarbeiterId differs.
                foreach (MitarbeiterModel mitarbeiter in Mitarbeiter)
                {

                    Arbeitszeit newArbeitszeit = new Arbeitszeit { Von = StartDatum };
                    if (HasEnde) { newArbeitszeit.Bis = EndDatum; }
                    else { newArbeitszeit.Bis = null; }
                    newArbeitszeit.TaetigkeitVorlageId = _arbeitszeit.TaetigkeitVorlageId;
                    newArbeitszeit.NichtVerrechenbar = _arbeitszeit.NichtVerrechenbar;
                    newArbeitszeit.Notiz = _arbeitszeit.Notiz;
                    newArbeitszeit.GeschaeftsfallId = _arbeitszeit.GeschaeftsfallId;
                    newArbeitszeit.MitarbeiterId = mitarbeiter.Id;

                    // Whole-day entries get the fixed Stunden value 99, both here and in the edit
                    // branch.
                    if (_arbeitszeit.GanzerTag)
                    {
                        newArbeitszeit.Stunden = 99;
                    }

                    Mitarbeiter m = _cloudService.Mitarbeiter.Where(n => n.Id == newArbeitszeit.MitarbeiterId).FirstOrDefault();
                    ArbeitszeitViewModel azVm = new ArbeitszeitViewModel(newArbeitszeit, _beleg, m);

                    // With a Beleg the entry is added through it, and an entry saved without an
                    // end marks the Beleg as in work. Allowances are then saved for the entry held
                    // by azVm.
                    if (_beleg != null)
                    {
                        await _beleg.AddArbeitszeitAsync(azVm);
                        if (!azVm.Bis.HasValue) { _beleg.InArbeit = true; }
                        await SaveZulagenAsync(azVm.Arbeitszeit);
                    }
                    else
                    {
                        await _cloudService.SaveArbeitszeitAsync(newArbeitszeit);
                        await SaveZulagenAsync(newArbeitszeit);
                    }
                }

                // The activity is remembered only after a successful create, so the constructor
                // can preselect it next time.
                Helpers.Settings.LastTaetigkeit = _arbeitszeit.TaetigkeitVorlageId;
                await _navi.PopAsync();
            }
            else
            {
                _arbeitszeit.Von = StartDatum;
                _arbeitszeit.Von = _arbeitszeit.Von.Value.Add(StartDatum - _arbeitszeit.Von.Value);

                if (HasEnde)
                {
                    _arbeitszeit.Bis = EndDatum;
                    _arbeitszeit.Bis = _arbeitszeit.Bis.Value.Add(EndDatum - _arbeitszeit.Bis.Value);
                }
                else
                {
                    _arbeitszeit.Bis = null;
                }

                if (_arbeitszeit.GanzerTag)
                {
                    _arbeitszeit.Stunden = 99;
                }

                // With a parent, its in-work flag is cleared once none of its entries is open.
                // This runs after Bis was set above, so closing this entry can clear it. The
                // changed flag is reset after the save.
                if (_arbeitszeit.Parent != null)
                {
                    if (_arbeitszeit.Parent.Arbeitszeiten.Where(a => !a.Bis.HasValue).ToList().Count == 0)
                    {
                        _arbeitszeit.Parent.InArbeit = false;
                    }
                    await _cloudService.SaveArbeitszeitAsync(_arbeitszeit.Arbeitszeit);
                    _arbeitszeit.SetChanged(false);

                    await SaveZulagenAsync(_arbeitszeit.Arbeitszeit);
                }
                else
                {
                    await _cloudService.SaveArbeitszeitAsync(_arbeitszeit.Arbeitszeit);
                    await SaveZulagenAsync(_arbeitszeit.Arbeitszeit);
                }

                await _navi.PopAsync();
            }

            // Also reached after a validation message, so another save can be tried.
            IsBusy = false;
        }

        public RelayCommand DecBis { get { return _decBis ?? (_decBis = new RelayCommand(DecBisExecute)); } }
        /// <summary>
        /// Joins date and time, lets TimeHelper step the value, and splits it again, so a step
        /// across midnight also moves EndDate.
        /// </summary>
        public void DecBisExecute(object obj)
        {
            DateTime zeit = new DateTime();
            zeit = EndDate.Date;
            zeit += EndTime;

            zeit = TimeHelper.DecrementTime(zeit);

            EndDate = zeit.Date;
            EndTime = zeit.TimeOfDay;
        }

        public RelayCommand IncBis { get { return _incBis ?? (_incBis = new RelayCommand(IncBisExecute)); } }
        public void IncBisExecute(object obj)
        {
            DateTime zeit = new DateTime();
            zeit = EndDate.Date;
            zeit += EndTime;

            zeit = TimeHelper.IncrementTime(zeit);

            EndDate = zeit.Date;
            EndTime = zeit.TimeOfDay;
        }

        public RelayCommand NowBis { get { return _nowBis ?? (_nowBis = new RelayCommand(NowBisExecute)); } }
        /// <summary>
        /// EndDate gets DateTime.Now including its time part. The code here that reads EndDate uses
        /// EndDate.Date.
        /// </summary>
        public void NowBisExecute(object obj)
        {
            EndDate = DateTime.Now;
            EndTime = DateTime.Now.TimeOfDay;
        }

        public RelayCommand DecVon { get { return _decVon ?? (_decVon = new RelayCommand(DecVonExecute)); } }
        /// <summary>
        /// Same as DecBisExecute, applied to the start.
        /// </summary>
        public void DecVonExecute(object obj)
        {
            DateTime zeit = new DateTime();
            zeit = StartDate.Date;
            zeit += StartTime;

            zeit = TimeHelper.DecrementTime(zeit);

            StartDate = zeit.Date;
            StartTime = zeit.TimeOfDay;
        }

        public RelayCommand IncVon { get { return _incVon ?? (_incVon = new RelayCommand(IncVonExecute)); } }
        public void IncVonExecute(object obj)
        {
            DateTime zeit = new DateTime();
            zeit = StartDate.Date;
            zeit += StartTime;

            zeit = TimeHelper.IncrementTime(zeit);

            StartDate = zeit.Date;
            StartTime = zeit.TimeOfDay;
        }

        public RelayCommand NowVon { get { return _nowVon ?? (_nowVon = new RelayCommand(NowVonExecute)); } }
        public void NowVonExecute(object obj)
        {
            StartDate = DateTime.Now.Date;
            StartTime = DateTime.Now.TimeOfDay;
        }

        public RelayCommand AddEnde { get { return _addEnde ?? (_addEnde = new RelayCommand(AddEndeExecute)); } }
        /// <summary>
        /// Turns an open entry into one with an end on the start day, at the rounded current time.
        /// </summary>
        public void AddEndeExecute(object obj)
        {
            HasEnde = true;
            EndDate = StartDate.Date;
            EndTime = TimeHelper.RoundTime(DateTime.Now).TimeOfDay;
        }

        public RelayCommand SelectMitarbeiter { get { return _selectMitarbeiter ?? (_selectMitarbeiter = new RelayCommand(SelectMitarbeiterExecute)); } }
        public void SelectMitarbeiterExecute(object obj)
        {
            // Opens the employee list and passes this instance to it; no reference to the list is
            // kept here.
            new MitarbeiterListeViewModel(_navi, null, this);
        }

        public RelayCommand SelectGeschaeftsfall { get { return _selectGeschaeftsfall ?? (_selectGeschaeftsfall = new RelayCommand(SelectGeschaeftsfallExecute)); } }
        public void SelectGeschaeftsfallExecute(object obj)
        {
            // Opens the business-case list and passes this instance to it.
            new GeschaeftsfallListeViewModel(_navi, this);
        }

        public RelayCommand ToggleSelectedZuschlag { get { return _toggleSelectedZuschlag ?? (_toggleSelectedZuschlag = new RelayCommand(ToggleSelectedZuschlagExecute)); } }
        /// <summary>
        /// Flips the chosen allowance; several "Z" allowances can be selected at once. Resetting
        /// SelectedZuschlag to null makes a later choice of the same row a change again.
        /// </summary>
        public void ToggleSelectedZuschlagExecute(object obj)
        {
            SelectedZuschlag.Selected = !SelectedZuschlag.Selected;
            SelectedZuschlag = null;
        }

        public RelayCommand ToggleSelectedManuell { get { return _toggleSelectedManuell ?? (_toggleSelectedManuell = new RelayCommand(ToggleSelectedManuellExecute)); } }
        public void ToggleSelectedManuellExecute(object obj)
        {
            SelectedManuell.Selected = !SelectedManuell.Selected;
            SelectedManuell = null;
        }

        public RelayCommand ToggleSelectedFix { get { return _toggleSelectedFix ?? (_toggleSelectedFix = new RelayCommand(ToggleSelectedFixExecute)); } }
        /// <summary>
        /// Unlike Zuschlag and Manuell, at most one "F" allowance stays selected. Selecting one
        /// clears the first other selected one, which is enough as long as that rule already holds.
        /// </summary>
        public void ToggleSelectedFixExecute(object obj)
        {
            SelectedFix.Selected = !SelectedFix.Selected;
            if (SelectedFix.Selected)
            {
                ZulageVorlageModel z = ZulagenFix.Where(zu => zu.Selected && zu != SelectedFix).FirstOrDefault();
                if (z != null) { z.Selected = false; }
            }
            SelectedFix = null;
        }

        public RelayCommand ToggleSelectedFixNacht { get { return _toggleSelectedFixNacht ?? (_toggleSelectedFixNacht = new RelayCommand(ToggleSelectedFixExecuteNacht)); } }
        public void ToggleSelectedFixExecuteNacht(object obj)
        {
            // Same one-of-a-kind rule as ToggleSelectedFixExecute, for "FN" allowances.
            SelectedFixNacht.Selected = !SelectedFixNacht.Selected;
            if (SelectedFixNacht.Selected)
            {
                ZulageVorlageModel z = ZulagenFixNacht.Where(zu => zu.Selected && zu != SelectedFixNacht).FirstOrDefault();
                if (z != null) { z.Selected = false; }
            }
            SelectedFixNacht = null;
        }
        #endregion
    }
}

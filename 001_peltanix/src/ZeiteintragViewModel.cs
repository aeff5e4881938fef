/*
 * Backs a page for entering one work-time record. It picks the employee and a default time range,
 * lets the user choose an activity and its allowance templates, and saves both through the cloud
 * service. Instances come from CreateAsync, which runs the constructor and then InitializeAsync.
 * _arbeitszeit is set only in that second step, so every property that forwards to it needs
 * InitializeAsync to have run first. Start and end are held as separate date and time properties,
 * moved by the increment and decrement commands, and combined into Von and Bis only in
 * SaveExecute. Changing the activity reloads the templates into a fresh ZulageVorlagen collection;
 * the four filtered lists are built from it, and SaveZulagenAsync writes its selected entries
 * after the work time.
 */
using peltanix.Helpers;
using FFImageLoading.Forms;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.ExternalMaps;

namespace peltanix
{
    public class ZeiteintragViewModel : ModelBase
    {
        #region "Fields"

        INavigation _navi;
        /// <summary>
        /// Resolved in the constructor; it supplies employees, activities, templates and the
        /// signed-in user, and does every load and save.
        /// </summary>
        ICloudService _cloudService = null;

        /// <summary>
        /// Created in InitializeAsync; it wraps the record being edited, and most properties read
        /// and write straight through it.
        /// </summary>
        ArbeitszeitViewModel _arbeitszeit;
        /// <summary>
        /// Optional; when given, the saved work time is tied to it and GeschaeftsfallIdVisible
        /// turns false.
        /// </summary>
        BelegViewModel _beleg;

        /// <summary>
        /// Replaced by a new instance, not cleared, on every template reload; the four filtered
        /// lists, the time setters and SaveZulagenAsync all read it.
        /// </summary>
        ObservableCollection<ZulageVorlageModel> _zulageVorlagen;
        /// <summary>
        /// Holds the item tapped in one of the four filtered lists; the toggle commands flip that
        /// item's Selected flag and then reset this back to null.
        /// </summary>
        ZulageVorlageModel _selectedZuschlag;
        ZulageVorlageModel _selectedManuell;
        ZulageVorlageModel _selectedFix;
        ZulageVorlageModel _selectedFixNacht;

        DateTime _startDate;
        TimeSpan _startTime;

        DateTime _endDate;
        TimeSpan _endTime;

        /// <summary>
        /// Index into _cloudService.Taetigkeiten; -1 means no activity is chosen.
        /// </summary>
        int _selectedTaetigkeitIndex = -1;

        /// <summary>
        /// Total hours for the hours-only mode, kept within 0..23 by the Stunden setter.
        /// </summary>
        double _stunden;

        #endregion

        #region "Constructors"

        /// <summary>
        /// Only wires up services and fields, and leaves the ZulageVorlagen collection non-null for
        /// the time setters. The employee, the ArbeitszeitViewModel and the default times come from
        /// InitializeAsync, so callers go through CreateAsync. The MitarbeiterId argument is not
        /// read here.
        /// </summary>
        public ZeiteintragViewModel(INavigation navi, string MitarbeiterId, BelegViewModel beleg)
        {
            _cloudService = ServiceLocator.Instance.Resolve<ICloudService>();
            _navi = navi;

            _beleg = beleg;
            _selectedTaetigkeitIndex = -1;

            ZulageVorlagen = new ObservableCollection<ZulageVorlageModel>();
        }

        /// <summary>
        /// Chooses the employee by the given id, else the signed-in user's employee, else the first
        /// one. It presets the last used activity if that activity still exists. The range starts
        /// where that employee's last entry ended, or at the rounded current time.
        /// </summary>
        async Task<ZeiteintragViewModel> InitializeAsync(string MitarbeiterId)
        {
            var benutzer = _cloudService.Benutzer;
            Mitarbeiter mitarbeiter;

            if(!string.IsNullOrEmpty(MitarbeiterId))
                mitarbeiter = _cloudService.Mitarbeiter.Where(m => m.Id == MitarbeiterId).FirstOrDefault();
            else
                mitarbeiter = _cloudService.Mitarbeiter.Where(m => m.Id == benutzer.MitarbeiterId).FirstOrDefault();

            if (mitarbeiter == null)
                mitarbeiter = _cloudService.Mitarbeiter.FirstOrDefault();

            var arbeitszeit = new Arbeitszeit();

            // A stored activity id that no longer matches any activity is cleared, so later loads
            // stop looking for it.
            if (Settings.HasLastTaetigkeit)
            {
                var ttg = _cloudService.Taetigkeiten.Where(t => t.Id == Settings.LastTaetigkeit).FirstOrDefault();
                if (ttg != null)
                    arbeitszeit.TaetigkeitVorlageId = ttg.Id;
                else
                    Settings.LastTaetigkeit = string.Empty;
            }

            // The ArbeitszeitViewModel must exist before the next call, because that call reads
            // its MitarbeiterId.
            _arbeitszeit = new ArbeitszeitViewModel(arbeitszeit, _beleg, mitarbeiter);

            DateTime referenz;
            // The start reference is the last entry of the employee the entry is for.
            var lastArbeitszeit = await _cloudService.GetLastArbeitszeitAsync(_arbeitszeit.MitarbeiterId);

            // A missing last entry, or one without an end, falls back to the current time rounded
            // by TimeHelper.
            if (lastArbeitszeit != null && lastArbeitszeit.Bis != null)
                referenz = lastArbeitszeit.Bis.Value;
            else
                referenz = TimeHelper.RoundTime(DateTime.Now);

            // Both dates start on the reference day; EndDate moves only if the two-hour default
            // crosses midnight.
            StartDate = referenz.Date;
            EndDate = referenz.Date;

            // In hours-only mode, setting Stunden to 1 sets StartTime to 00:00 and EndTime to
            // 01:00 unless the record is a whole day. The reference time of day is not used here.
            if (KeineVonBisZeitNurStunden)
            {
                Stunden = 1;
            }
            else
            {
                StartTime = referenz.TimeOfDay;
                // The default range is two hours long. If the start is after 22:00, the end
                // wraps past midnight, e.g. 23:00 gives 01:00 on the next day.
                EndTime = referenz.AddHours(2).TimeOfDay;
                EndDate = referenz.AddHours(2).Date;
            }

            // Loads the subject for a business case id that the new record may already carry.
            RefreshGeschaeftsfallBetreff();
            return this;
        }

        /// <summary>
        /// The returned task completes with the same object once InitializeAsync has set up the
        /// record and the default times.
        /// </summary>
        public static Task<ZeiteintragViewModel> CreateAsync(INavigation navi, string MitarbeiterId = null, BelegViewModel beleg = null)
        {
            var ret = new ZeiteintragViewModel(navi, MitarbeiterId, beleg);
            return ret.InitializeAsync(MitarbeiterId);
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Holt anhand des Identifiers den Betreff des Geschäftsfalles
        /// </summary>
        public void RefreshGeschaeftsfallBetreff()
        {
            if (!string.IsNullOrEmpty(GeschaeftsfallId))
            {
                // Fire-and-forget: the subject is set later on the UI thread, only if the id is still
                // the one looked up. The lookup shows its own errors.
                var nr = GeschaeftsfallId;
                Task.Run(async () =>
                {
                    var betreff = await _cloudService.GetGeschaeftsfallBetreffByNr(nr);
                    Device.BeginInvokeOnMainThread(() => { if (nr == GeschaeftsfallId) GeschaeftsfallBetreff = betreff; });
                }).ConfigureAwait(false);
            }
            else
            {
                // An empty id clears the subject at once, without any lookup.
                GeschaeftsfallBetreff = string.Empty;
            }
        }

        /// <summary>
        /// die Liste der Zulagenvorlagen neu laden, wenn die Taetigkeit geändert wurde
        /// </summary>
        async void RefreshZulagenVorlagen()
        {
            // A run overtaken by a newer one fills only its own, no longer shown, collection.
            var vorlagen = ZulageVorlagen = new ObservableCollection<ZulageVorlageModel>();

            // With no activity chosen, the new collection stays empty and all four filtered lists
            // come out empty.
            if (SelectedTaetigkeitIndex != -1)
            {
                var zulagen = await _cloudService.GetZulageVorlagenByTaetigkeitIdAsync(_cloudService.Taetigkeiten[SelectedTaetigkeitIndex].Id);

                foreach (var zulageVorlage in zulagen)
                {
                    var model = new ZulageVorlageModel(zulageVorlage);

                    // Z templates take their hour quantity from the current range, ignoring the
                    // dates. For example, 08:00 to 10:45 gives 2 + 0.75 = 2.75, and 23:00 to 01:00
                    // gives -22.
                    if (model.Berechnungstyp == "Z")
                        model.StundenMenge = (EndTime - StartTime).Hours + Math.Round((EndTime - StartTime).Minutes / 60.0, 2);

                    vorlagen.Add(model);
                }
            }

            // The filtered lists are computed on each read, so the view refreshes them only on
            // these notifications.
            OnPropertyChanged("ZulagenZuschlag");
            OnPropertyChanged("ZulagenManuell");
            OnPropertyChanged("ZulagenFix");
            OnPropertyChanged("ZulagenFixNacht");
        }

        /// <summary>
        /// Does the same reload as RefreshZulagenVorlagen, but returns a task so that a caller can
        /// wait until the templates are in place.
        /// </summary>
        async Task RefreshZulagenVorlagenAsync()
        {
            var vorlagen = ZulageVorlagen = new ObservableCollection<ZulageVorlageModel>();

            if (SelectedTaetigkeitIndex != -1)
            {
                var zulagen = await _cloudService.GetZulageVorlagenByTaetigkeitIdAsync(_cloudService.Taetigkeiten[SelectedTaetigkeitIndex].Id);

                foreach (var zulageVorlage in zulagen)
                {
                    var model = new ZulageVorlageModel(zulageVorlage);

                    if (model.Berechnungstyp == "Z")
                        model.StundenMenge = (EndTime - StartTime).Hours + Math.Round((EndTime - StartTime).Minutes / 60.0, 2);

                    vorlagen.Add(model);
                }
            }

            OnPropertyChanged("ZulagenZuschlag");
            OnPropertyChanged("ZulagenManuell");
            OnPropertyChanged("ZulagenFix");
            OnPropertyChanged("ZulagenFixNacht");
        }

        #endregion

        #region "Properties"

        public ObservableCollection<ZulageVorlageModel> ZulageVorlagen
        {
            get { return _zulageVorlagen; }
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
        /// Builds a new collection on every read, holding the Z templates of ZulageVorlagen. The
        /// items are the same objects, so toggling one here changes it in ZulageVorlagen too. It
        /// returns null only while ZulageVorlagen is null.
        /// </summary>
        public ObservableCollection<ZulageVorlageModel> ZulagenZuschlag
        {
            get
            {
                ObservableCollection<ZulageVorlageModel> zulage = null;

                if (ZulageVorlagen != null)
                    zulage = new ObservableCollection<ZulageVorlageModel>(ZulageVorlagen.Where(z => z.Berechnungstyp == "Z").ToList());

                return zulage;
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
        /// Same as ZulagenZuschlag, for templates with code M.
        /// </summary>
        public ObservableCollection<ZulageVorlageModel> ZulagenManuell
        {
            get
            {
                ObservableCollection<ZulageVorlageModel> zulage = null;

                if (ZulageVorlagen != null)
                    zulage = new ObservableCollection<ZulageVorlageModel>(ZulageVorlagen.Where(z => z.Berechnungstyp == "M").ToList());

                return zulage;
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
        /// Same as ZulagenZuschlag, for code F; ToggleSelectedFixExecute keeps at most one of these
        /// selected.
        /// </summary>
        public ObservableCollection<ZulageVorlageModel> ZulagenFix
        {
            get
            {
                ObservableCollection<ZulageVorlageModel> zulage = null;

                if (ZulageVorlagen != null)
                    zulage = new ObservableCollection<ZulageVorlageModel>(ZulageVorlagen.Where(z => z.Berechnungstyp == "F").ToList());

                return zulage;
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
        /// Same as ZulagenZuschlag, for code FN, with the same one-selection rule in its toggle.
        /// </summary>
        public ObservableCollection<ZulageVorlageModel> ZulagenFixNacht
        {
            get
            {
                ObservableCollection<ZulageVorlageModel> zulage = null;

                if (ZulageVorlagen != null)
                    zulage = new ObservableCollection<ZulageVorlageModel>(ZulageVorlagen.Where(z => z.Berechnungstyp == "FN").ToList());

                return zulage;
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

        /// <summary>
        /// Forwards to the ArbeitszeitViewModel. When true, SaveExecute skips the start/end order
        /// check and stores 99 as the hours.
        /// </summary>
        public bool GanzerTag
        {
            get { return _arbeitszeit.GanzerTag; }
            set
            {
                if (_arbeitszeit.GanzerTag != value)
                {
                    _arbeitszeit.GanzerTag = value;
                    OnPropertyChanged("GanzerTag");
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
        /// Startzeit
        /// </summary>
        public TimeSpan StartTime
        {
            get { return _startTime; }
            set
            {
                if (_startTime != value)
                {
                    _startTime = value;

                    // Keeps the hour quantity of Z templates in step with the new start, using
                    // whole hours plus minutes divided by 60 and rounded to two places.
                    foreach (var zulage in ZulageVorlagen)
                    {
                        if (zulage.Berechnungstyp == "Z")
                            zulage.StundenMenge = (EndTime - StartTime).Hours + Math.Round((EndTime - StartTime).Minutes / 60.0, 2);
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

        /// <summary>
        /// Endzeit
        /// </summary>
        public TimeSpan EndTime
        {
            get { return _endTime; }
            set
            {
                if (_endTime != value)
                {
                    _endTime = value;

                    // Here the quantity uses TotalHours rounded to two places; for example, 08:00
                    // to 10:20 gives 2.33.
                    foreach (var zulage in ZulageVorlagen)
                    {
                        if (zulage.Berechnungstyp == "Z")
                            zulage.StundenMenge = Math.Round((EndTime - StartTime).TotalHours, 2);
                    }

                    OnPropertyChanged("EndTime");
                }
            }
        }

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
        /// Setting a different id also starts the subject lookup through
        /// RefreshGeschaeftsfallBetreff.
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
                    RefreshGeschaeftsfallBetreff();
                }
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

        /// <summary>
        /// True only when an activity is chosen, that activity is billable, and no Beleg was given.
        /// </summary>
        public bool GeschaeftsfallIdVisible
        {
            get
            {
                return
                    SelectedTaetigkeitIndex != -1 && !_cloudService.Taetigkeiten[SelectedTaetigkeitIndex].NichtVerrechenbar && _beleg == null;
            }
        }

        public int SelectedTaetigkeitIndex
        {
            get
            {
                return _selectedTaetigkeitIndex;
            }
            set
            {
                if (_selectedTaetigkeitIndex != value)
                {
                    _selectedTaetigkeitIndex = value;
                    OnPropertyChanged("SelectedTaetigkeitIndex");
                    OnPropertyChanged("GeschaeftsfallIdVisible");
                    // The reload is started without being awaited, so the templates arrive after
                    // this setter has returned.
                    RefreshZulagenVorlagen();
                }
            }
        }

        /// <summary>
        /// Sets the backing field directly, so no change notification is raised for
        /// SelectedTaetigkeitIndex or GeschaeftsfallIdVisible. Only the template reload runs, and
        /// the caller can await it.
        /// </summary>
        public async Task SetSelectedTaetigkeitIndexAsync(int index)
        {
            _selectedTaetigkeitIndex = index;
            await RefreshZulagenVorlagenAsync();
        }

        public string MitarbeiterName
        {
            get { return _arbeitszeit.MitarbeiterName; }
        }

        public string MitarbeiterId
        {
            get { return _arbeitszeit.MitarbeiterId; }
        }

        public string TaetigkeitVorlageId
        {
            get { return _arbeitszeit.TaetigkeitVorlageId; }
        }

        public string BelegId
        {
            get
            {
                return _arbeitszeit.BelegId;
            }

            set
            {
                if (_arbeitszeit.BelegId != value)
                {
                    _arbeitszeit.BelegId = value;
                    OnPropertyChanged("BelegId");
                }
            }
        }

        public double Stunden
        {
            get
            {
                return _stunden;
            }
            set
            {
                if (_stunden != value)
                {
                    // Clamped to 0..23; for example, 30 becomes 23 and -2 becomes 0.
                    var s = value > 23 ? 23 : value < 0 ? 0 : value;

                    if (!_arbeitszeit.GanzerTag)
                    {
                        // aus gesamtstunden in von/bis zeit umrechnen auf 15min gerundete Zeiten
                        var hours = Math.Round(s * 4) / 4;
                        // hours is s rounded to the nearest quarter, e.g. 2.6 becomes 10.4, rounds
                        // to 10, so 2.5 h and an end of 02:30. A result of 0 becomes 0.25, so the
                        // range is never empty.
                        if (hours <= 0)
                            hours = 0.25;

                        // The range always starts at midnight. StartTime is set before EndTime, so
                        // the last Z quantity update is made against the new start.
                        StartTime = TimeSpan.Zero;
                        EndTime = TimeSpan.FromHours(hours);
                    }
                    // The field keeps the clamped value, not the quarter-rounded one.
                    _stunden = s;
                    OnPropertyChanged("Stunden");
                }
            }
        }

        /// <summary>
        /// Read from the app settings on every access; InitializeAsync uses it to choose between
        /// hours-only and from/to entry.
        /// </summary>
        public bool KeineVonBisZeitNurStunden
        {
            get
            {
                return Settings.KeineVonBisZeitNurStunden;
            }
        }

        #endregion

        #region "Commands"

        Command _save;

        /// <summary>
        /// Created once on first read; it wraps SaveExecute.
        /// </summary>
        public Command Save
        {
            get
            {
                return _save ??
                  (_save = new Command(async () => await SaveExecute()));
            }
        }

        /// <summary>
        /// Returns false without saving when already busy, when no activity is known, or when the
        /// end lies before the start on a record that is not a whole day. Returns true after the
        /// work time and its selected allowances have been saved.
        /// </summary>
        public async Task<bool> SaveExecute()
        {
            if (IsBusy)
                return false;

            IsBusy = true;

            // Both ends are built on StartDate. An end time earlier than the start time counts as
            // the next day when EndDate, which the Inc/Dec commands move, lies after StartDate;
            // otherwise it fails the check below.
            var dtVon = new DateTime();
            dtVon = StartDate;
            dtVon += StartTime;

            var dtBis = new DateTime();
            dtBis = StartDate;
            dtBis += EndTime;
            // Example: start 22:00 and end 01:00 with StartDate the 5th and EndDate the 6th gives
            // 22:00 on the 5th to 01:00 on the 6th. If EndDate is also the 5th, the end stays at
            // 01:00 on the 5th and the save is refused.
            if (dtBis < dtVon && EndDate.Date > StartDate.Date) dtBis = dtBis.AddDays(1);

            // An explicit selection overrides any activity preset from the last used one.
            if (SelectedTaetigkeitIndex != -1)
            {
                _arbeitszeit.TaetigkeitVorlageId = _cloudService.Taetigkeiten[SelectedTaetigkeitIndex].Id;
                _arbeitszeit.LoadVorlagen();
            }

            if (string.IsNullOrEmpty(_arbeitszeit.TaetigkeitVorlageId))
            {
                NavigationHelper.ShowKeineTaetigkeitMessage();
                IsBusy = false;
                return false;
            }

            // prüfen, ob Endzeit nach Startzeit ist
            if (dtBis < dtVon && !GanzerTag)
            {
                NavigationHelper.ShowBeginnEndeFehlerMessage();
                IsBusy = false;
                return false;
            }

            _arbeitszeit.Von = dtVon;
            _arbeitszeit.Bis = dtBis;

            // For whole-day records, 99 is stored as the hours instead of a value worked out from
            // Von and Bis.
            if (GanzerTag)
                _arbeitszeit.Stunden = 99;

            // The activity is found by its id, which may also come from the last used activity
            // while no index was selected.
            var taetigkeitIndex = _cloudService.Taetigkeiten.FindIndex(t => t.Id == _arbeitszeit.TaetigkeitVorlageId);
            _arbeitszeit.TaetigkeitVorlageId = _cloudService.Taetigkeiten[taetigkeitIndex].Id;
            _arbeitszeit.NichtVerrechenbar = _cloudService.Taetigkeiten[taetigkeitIndex].NichtVerrechenbar;

            // A given Beleg overrides any BelegId set through the BelegId property.
            if (_beleg != null)
            {
                _arbeitszeit.BelegId = _beleg.Id;
            }

            // Arbeitszeit speichern
            await _cloudService.SaveArbeitszeitAsync(_arbeitszeit.Arbeitszeit);

            // Zulagen speichern
            await SaveZulagenAsync(_arbeitszeit.Arbeitszeit);

            // Remembered only after a successful save, so the next InitializeAsync presets this
            // activity.
            Settings.LastTaetigkeit = _arbeitszeit.TaetigkeitVorlageId;

            IsBusy = false;
            return true;
        }

        /// <summary>
        /// Writes one allowance per selected template. It reuses the stored allowance for this work
        /// time and template, so saving again updates it instead of adding another. Unselected
        /// templates are skipped, and nothing is removed here. It runs after the work time is
        /// saved, since each allowance is linked through arbeitszeit.Id.
        /// </summary>
        async Task SaveZulagenAsync(Arbeitszeit arbeitszeit)
        {
            foreach (var zulageVorlage in ZulageVorlagen)
            {
                if (zulageVorlage.Selected)
                {
                    var zulage = await _cloudService.GetZulageByArbeitszeitAndIdZulageVorlageIdAsync(arbeitszeit.Id, zulageVorlage.Id);

                    if (zulage == null)
                    {
                        zulage = new Zulage();
                    }

                    zulage.ArbeitszeitId = arbeitszeit.Id;
                    zulage.ZulageVorlageId = zulageVorlage.Id;
                    zulage.Typ = zulageVorlage.Typ;
                    zulage.Berechnungstyp = zulageVorlage.Berechnungstyp;
                    zulage.Menge = zulageVorlage.Menge;
                    zulage.Bezeichnung = zulageVorlage.Bezeichnung;

                    await _cloudService.SaveZulageAsync(zulage);
                }
            }
        }

        RelayCommand _decBis;
        public RelayCommand DecBis
        {
            get
            {
                return _decBis ?? (_decBis = new RelayCommand(DecBisExecute));
            }
        }

        /// <summary>
        /// Joins EndDate and EndTime into one DateTime, steps it through TimeHelper, and splits it
        /// back. A step across midnight therefore also moves EndDate, which SaveExecute uses to
        /// place an early end on the next day.
        /// </summary>
        public void DecBisExecute(object obj)
        {
            var dt = new DateTime();
            dt = EndDate.Date;
            dt += EndTime;

            dt = TimeHelper.DecrementTime(dt);

            EndDate = dt.Date;
            EndTime = dt.TimeOfDay;
        }

        RelayCommand _incBis;

        public RelayCommand IncBis
        {
            get
            {
                return _incBis ?? (_incBis = new RelayCommand(IncBisExecute));
            }
        }

        /// <summary>
        /// Same as DecBisExecute, stepping in the other direction.
        /// </summary>
        public void IncBisExecute(object obj)
        {
            var dt = new DateTime();
            dt = EndDate.Date;
            dt += EndTime;

            dt = TimeHelper.IncrementTime(dt);

            EndDate = dt.Date;
            EndTime = dt.TimeOfDay;
        }

        RelayCommand _decVon;

        public RelayCommand DecVon
        {
            get
            {
                return _decVon ?? (_decVon = new RelayCommand(DecVonExecute));
            }
        }

        /// <summary>
        /// Same stepping as DecBisExecute, applied to StartDate and StartTime, so crossing midnight
        /// moves StartDate.
        /// </summary>
        public void DecVonExecute(object obj)
        {
            var dt = new DateTime();
            dt = StartDate.Date;
            dt += StartTime;

            dt = TimeHelper.DecrementTime(dt);

            StartDate = dt.Date;
            StartTime = dt.TimeOfDay;
        }

        RelayCommand _incVon;

        public RelayCommand IncVon
        {
            get
            {
                return _incVon ?? (_incVon = new RelayCommand(IncVonExecute));
            }
        }

        public void IncVonExecute(object obj)
        {
            var dt = new DateTime();
            dt = StartDate.Date;
            dt += StartTime;

            dt = TimeHelper.IncrementTime(dt);

            StartDate = dt.Date;
            StartTime = dt.TimeOfDay;
        }

        RelayCommand _selectGeschaeftsfall;

        public RelayCommand SelectGeschaeftsfall
        {
            get
            {
                return _selectGeschaeftsfall ?? (_selectGeschaeftsfall = new RelayCommand(SelectGeschaeftsfallExecute));
            }
        }

        /// <summary>
        /// Passes the navigation and this instance to the business case list view model; this
        /// method does nothing else.
        /// </summary>
        public void SelectGeschaeftsfallExecute(object obj)
        {
            var geschaeftsfallViewModel = new GeschaeftsfallListeViewModel(_navi, null, this, null);
        }

        RelayCommand _toggleSelectedZuschlag;

        public RelayCommand ToggleSelectedZuschlag
        {
            get
            {
                return _toggleSelectedZuschlag ?? (_toggleSelectedZuschlag = new RelayCommand(ToggleSelectedZuschlagExecute));
            }
        }

        /// <summary>
        /// SelectedZuschlag must be non-null here. Resetting it to null lets the same item be
        /// tapped again, because the setter reacts only to a changed value.
        /// </summary>
        public void ToggleSelectedZuschlagExecute(object obj)
        {
            SelectedZuschlag.Selected = !SelectedZuschlag.Selected;
            SelectedZuschlag = null;
        }

        RelayCommand _toggleSelectedManuell;

        public RelayCommand ToggleSelectedManuell
        {
            get
            {
                return _toggleSelectedManuell ?? (_toggleSelectedManuell = new RelayCommand(ToggleSelectedManuellExecute));
            }
        }

        public void ToggleSelectedManuellExecute(object obj)
        {
            SelectedManuell.Selected = !SelectedManuell.Selected;
            SelectedManuell = null;
        }

        RelayCommand _toggleSelectedFix;

        public RelayCommand ToggleSelectedFix
        {
            get
            {
                return _toggleSelectedFix ?? (_toggleSelectedFix = new RelayCommand(ToggleSelectedFixExecute));
            }
        }

        public void ToggleSelectedFixExecute(object obj)
        {
            // ZulagenFix builds a new list, but its items are shared with ZulageVorlagen, so the
            // deselect below is what SaveZulagenAsync later sees.
            SelectedFix.Selected = !SelectedFix.Selected;

            if (SelectedFix.Selected)
            {
                // nur eine Zulage Fix kann den Wert "True" erhalten -> alle anderen "False" setzen
                var z = ZulagenFix.Where(u => u.Selected == true && !ReferenceEquals(u, SelectedFix)).FirstOrDefault();

                if (z != null)
                    z.Selected = false;
            }

            // Cleared for the same reason as in ToggleSelectedZuschlagExecute, so the next tap on
            // the same item registers.
            SelectedFix = null;
        }

        RelayCommand _toggleSelectedFixNacht;

        public RelayCommand ToggleSelectedFixNacht
        {
            get
            {
                return _toggleSelectedFixNacht ?? (_toggleSelectedFixNacht = new RelayCommand(ToggleSelectedFixExecuteNacht));
            }
        }

        public void ToggleSelectedFixExecuteNacht(object obj)
        {
            // SelectedFixNacht must be non-null here; the rest mirrors ToggleSelectedFixExecute
            // for the FN templates.
            SelectedFixNacht.Selected = !SelectedFixNacht.Selected;

            if (SelectedFixNacht.Selected)
            {
                // nur eine Zulage Fix Nacht kann den Wert "True" erhalten -> alle anderen "False" setzen
                var z = ZulagenFixNacht.Where(u => u.Selected == true && !ReferenceEquals(u, SelectedFixNacht)).FirstOrDefault();

                if (z != null)
                    z.Selected = false;
            }

            SelectedFixNacht = null;
        }

        RelayCommand _toggleGanzerTag;

        public RelayCommand ToggleGanzerTag
        {
            get
            {
                return _toggleGanzerTag ?? (_toggleGanzerTag = new RelayCommand(ToggleGanzerTagExecute));
            }
        }

        /// <summary>
        /// Flips the whole-day flag through the GanzerTag property, so its change notification
        /// fires and SaveExecute applies the whole-day rules.
        /// </summary>
        public void ToggleGanzerTagExecute(object obj)
        {
            GanzerTag = !GanzerTag;
        }

        #endregion
    }

}

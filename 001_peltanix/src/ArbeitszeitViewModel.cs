/*
 * Wraps an Arbeitszeit model for data binding: most properties read and write the wrapped model
 * directly, raise change notifications and mark the view model changed with SetChanged(true).
 * Hours come either from the Von and Bis times through CalculateStunden or from the GanzerTag
 * switch, which stores 99 in Stunden. Setting Stunden also tells the parent BelegViewModel to
 * refresh GesamtStunden. The TaetigkeitVorlage is resolved by id from the cloud service's loaded
 * Taetigkeiten, and LoadZulagenAsync builds a one-line ZulagenInfo text. Both constructors end
 * with SetChanged(false), so values filled in while the object is built do not count as edits.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace peltanix
{
    public class ArbeitszeitViewModel : ViewModelBase
    {
        ICloudService _cloudService;
        Arbeitszeit _arbeitszeit;
        BelegViewModel _parent;
        TaetigkeitVorlage _taetigkeitVorlage;
        string _zulagenInfo;
        /// <summary>
        /// Elapsed time shown while Bis is null; it lives only here and is never written to the
        /// model.
        /// </summary>
        TimeSpan _timer;
        string _geschaeftsfallBetreff;
        /// <summary>
        /// Kept apart from the model, which carries this state only as Stunden == 99.
        /// </summary>
        bool _ganzerTag;

        public ArbeitszeitViewModel(Arbeitszeit arbeitszeit, BelegViewModel parent = null)
        {
            _cloudService = ServiceLocator.Instance.Resolve<ICloudService>();
            _arbeitszeit = arbeitszeit;
            // A stored Stunden of 99 is read back as a whole-day entry; the GanzerTag setter
            // writes 99 again, which is no change, and _parent is still null here, so no parent
            // notification goes out.
            if (_arbeitszeit.Stunden == 99)
            {
                GanzerTag = true;
            }
            _parent = parent;
            LoadVorlagen();
            // LoadVorlagen can call setters that mark a change; resetting here makes a freshly
            // built view model start unchanged.
            SetChanged(false);
        }

        /// <summary>
        /// Builds an entry for Mitarbeiter m, copying its Id, Bezeichnung, VKB, VKN, Faktor1 and EP
        /// into the model through the setters.
        /// </summary>
        public ArbeitszeitViewModel(Arbeitszeit arbeitszeit, BelegViewModel parent, Mitarbeiter m)
        {
            _cloudService = ServiceLocator.Instance.Resolve<ICloudService>();
            _arbeitszeit = arbeitszeit;
            if (_arbeitszeit.Stunden == 99)
            {
                GanzerTag = true;
            }
            _parent = parent;
            LoadVorlagen();

            MitarbeiterId = m.Id;
            Bezeichnung = m.Bezeichnung;

            VKB = m.VKB;
            VKN = m.VKN;

            Faktor1 = m.Faktor1;
            


            EP = m.EP;

            // Hours are filled only when none are stored and both times exist; Von 07:00 and Bis
            // 15:30 give 8.5. Seconds are not stripped here, unlike in CalculateStunden.
            if ((_arbeitszeit.Stunden == 0) && (Bis != null))
            {
                if (Von != null)
                {
                    Stunden = Math.Round((Bis.Value - Von.Value).TotalHours, 2);
                }
            }


            // Clears the changed flag that the copies from m set.
            SetChanged(false);
        }

        /// <summary>
        /// Looks TaetigkeitVorlageId up in the already loaded _cloudService.Taetigkeiten and does
        /// not fetch them; with an empty id or no loaded list the current TaetigkeitVorlage is
        /// kept.
        /// </summary>
        public void LoadVorlagen()
        {
            if (!String.IsNullOrEmpty(TaetigkeitVorlageId))
            {
                if (_cloudService.Taetigkeiten != null)
                {
                    TaetigkeitVorlage = _cloudService.Taetigkeiten.Where(t => t.Id == TaetigkeitVorlageId).FirstOrDefault();
                    if (TaetigkeitVorlage != null)
                    {
                        // A found template's NichtVerrechenbar overwrites the entry's own value.
                        NichtVerrechenbar = TaetigkeitVorlage.NichtVerrechenbar;
                    }
                    else
                    {
                        // An unknown id gets an empty TaetigkeitVorlage, so TaetigkeitName then
                        // uses that object's Bezeichnung instead of returning String.Empty.
                        TaetigkeitVorlage = new TaetigkeitVorlage();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds ZulagenInfo from the Zulagen fetched for this entry's Id, joined with ", ".
        /// Type Z with a nonzero Menge gets an "h" prefix, type M a "km" prefix, and any other type
        /// shows only its Bezeichnung: Z 2 Nacht plus M 15 Fahrt gives "2h Nacht, 15km Fahrt".
        /// </summary>
        public async Task LoadZulagenAsync()
        {

            ZulagenInfo = String.Empty;

            var z = await _cloudService.GetZulagenByArbeitszeitIdAsync(this.Id);

            foreach (Zulage zul in z)
            {
                if (!String.IsNullOrEmpty(ZulagenInfo))
                {
                    ZulagenInfo = ZulagenInfo + ", ";
                }
                if ((zul.Berechnungstyp == "Z") && (zul.Menge != 0))
                {
                    ZulagenInfo = ZulagenInfo + zul.Menge.ToString() + "h ";
                }
                if (zul.Berechnungstyp == "M")
                {
                    ZulagenInfo = ZulagenInfo + zul.Menge.ToString() + "km ";
                }
                ZulagenInfo = ZulagenInfo + zul.Bezeichnung;
            }

            // Context is prefixed only when Info is empty. When BelegId is set, the Beleg's
            // Betreff and ReName1 go on their own line; otherwise the GeschaeftsfallId is used. If
            // the Beleg is not found, only the Zulagen list remains.
            if (String.IsNullOrEmpty(this.Info))
            { 
                if (!String.IsNullOrEmpty(this.BelegId))
                {
                    var b = await _cloudService.GetBelegById(this.BelegId);
                    if (b != null)
                    {
                        // The line break is added even when there are no Zulagen, which leaves a
                        // trailing newline.
                        ZulagenInfo = b.Betreff + " " + b.ReName1 + "\n" + ZulagenInfo;
                    }
                }
                else if (!String.IsNullOrEmpty(this.GeschaeftsfallId))
                {

                    // Unlike the Beleg case, the newline is only added when Zulagen text follows.
                    if (!String.IsNullOrEmpty(ZulagenInfo))
                    {
                        ZulagenInfo = "\n" + ZulagenInfo;
                    }
                    ZulagenInfo = "Geschäftsfall: " + this.GeschaeftsfallId + ZulagenInfo;

                }
            }

          
        }

        public BelegViewModel Parent
        {
            get { return _parent; }
        }

        public TaetigkeitVorlage TaetigkeitVorlage
        {
            get { return _taetigkeitVorlage; }
            set
            {
                if (_taetigkeitVorlage != value)
                {
                    _taetigkeitVorlage = value;
                    OnPropertyChanged();
                    // Bezeichnung and TaetigkeitName are composed from the template, so their
                    // bindings are refreshed as well.
                    OnPropertyChanged("Bezeichnung");
                    OnPropertyChanged("TaetigkeitName");
                }
            }
        }


        /// <summary>
        /// Changing the id does not reload TaetigkeitVorlage; LoadVorlagen must run afterwards for
        /// the shown names to follow.
        /// </summary>
        public string TaetigkeitVorlageId
        {
            get { return _arbeitszeit.TaetigkeitVorlageId; }
            set
            {
                if (_arbeitszeit.TaetigkeitVorlageId != value)
                {
                    _arbeitszeit.TaetigkeitVorlageId = value;
                    OnPropertyChanged();
                    SetChanged(true);
                }
            }
        }

        public string ZulagenInfo
        {

            get { return _zulagenInfo; }
            set
            {
                if (_zulagenInfo != value)
                {
                    _zulagenInfo = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Read only, in LoadZulagenAsync, to decide whether context is prefixed.
        /// </summary>
        public string Info
        {
            get { return _arbeitszeit.Info; }
        }

        /// <summary>
        /// Not marked as a change; GridStunden displays it while Bis is null.
        /// </summary>
        public TimeSpan Timer
        {
            get { return _timer; }
            set
            {
                if (_timer != value)
                {
                    _timer = value;
                    OnPropertyChanged();
                    OnPropertyChanged("GridStunden");
                }
            }
        }

        public Arbeitszeit Arbeitszeit
        {
            get { return _arbeitszeit; }
            set
            {
                if (_arbeitszeit != value)
                {
                    _arbeitszeit = value;
                    OnPropertyChanged();
                    SetChanged(true);
                }
            }
        }

        public String Id
        {
            get { return _arbeitszeit.Id; }
        }



        public String BelegId
        {
            get { return _arbeitszeit.BelegId; }
            set
            {
                if (_arbeitszeit.BelegId != value)
                {
                    _arbeitszeit.BelegId = value;
                    OnPropertyChanged();
                    SetChanged(true);
                }
            }
        }

        public String MitarbeiterId
        {
            get { return _arbeitszeit.MitarbeiterId; }
            set
            {
                if (_arbeitszeit.MitarbeiterId != value)
                {
                    _arbeitszeit.MitarbeiterId = value;
                    OnPropertyChanged();
                    SetChanged(true);
                }
            }
        }

        /// <summary>
        /// Prefixes the template's Bezeichnung and appends " (laufend)" while Bis is null: template
        /// "Montage", model "Halle 2" and no Bis give "Montage Halle 2 (laufend)". The setter
        /// compares and writes only the model part, so assigning the displayed text back would
        /// store the prefix and suffix too.
        /// </summary>
        public String Bezeichnung
        {
            get {
                var b = "";

                if (TaetigkeitVorlage != null)
                {
                    b = TaetigkeitVorlage.Bezeichnung + " " + _arbeitszeit.Bezeichnung ;
                }
                else
                {
                    b = _arbeitszeit.Bezeichnung;
                }
                if(Bis != null)
                { 
                    return b;
                }
                else
                { 
                    return b + " (laufend)";
                }
            }
            set
            {
                if (_arbeitszeit.Bezeichnung != value)
                {
                    _arbeitszeit.Bezeichnung = value;
                    OnPropertyChanged();
                    SetChanged(true);
                }
            }
        }

        /// <summary>
        /// The raw model Bezeichnung, without template prefix or running suffix; the second
        /// constructor fills it from the Mitarbeiter, and GroupKey uses it.
        /// </summary>
        public String MitarbeiterName 
        {
            get { return _arbeitszeit.Bezeichnung; }
        }
        public String TaetigkeitName
        {
            get
            {
                // Follows the same running-suffix rule as Bezeichnung and is empty without a
                // template.
                if (TaetigkeitVorlage == null)
                {
                    return String.Empty;
                }
                if (Bis != null)
                { 
                    return TaetigkeitVorlage.Bezeichnung;
                }
                else
                { 
                    return TaetigkeitVorlage.Bezeichnung + " (laufend)";
                }
            }
        }

        public String Notiz
        {
            get { return _arbeitszeit.Notiz; }
            set
            {
                if (_arbeitszeit.Notiz != value)
                {
                    _arbeitszeit.Notiz = value;
                    OnPropertyChanged();
                    SetChanged(true);
                }
            }
        }

        public String GeschaeftsfallId
        {
            get { return _arbeitszeit.GeschaeftsfallId; }
            set
            {
                if (_arbeitszeit.GeschaeftsfallId != value)
                {
                    _arbeitszeit.GeschaeftsfallId = value;
                    OnPropertyChanged();
                    SetChanged(true);
                }
            }
        }

        /// <summary>
        /// Held only in this view model; it is not written to the model and does not mark a change.
        /// </summary>
        public String GeschaeftsfallBetreff
        {
            get { return _geschaeftsfallBetreff; }
            set
            {
                if (_geschaeftsfallBetreff != value)
                {
                    _geschaeftsfallBetreff = value;
                    OnPropertyChanged();
                }
            }
        }

        public Double Stunden
        {
            get { return _arbeitszeit.Stunden; }
            set
            {
                if (_arbeitszeit.Stunden != value)
                {
                    _arbeitszeit.Stunden = value;
                    OnPropertyChanged();
                    if (_parent != null)
                    {
                        // The document total depends on every line's hours, so the parent
                        // refreshes it here.
                        _parent.OnPropertyChanged("GesamtStunden");
                    }
                    SetChanged(true);
                }
            }

        }

        public DateTime? Von
        {
            get { return _arbeitszeit.Von; }
            set
            {
                if (_arbeitszeit.Von != value)
                {
                    _arbeitszeit.Von = value;
                    // Hours are recomputed before the notifications, so Stunden is already current
                    // when bindings read it.
                    CalculateStunden();
                    OnPropertyChanged();
                    OnPropertyChanged("VonDatum");
                    OnPropertyChanged("VonZeit");
                    SetChanged(true);
                }
            }
        }

        public DateTime? Bis
        {
            get { return _arbeitszeit.Bis; }
            set
            {
                if (_arbeitszeit.Bis != value)
                {
                    _arbeitszeit.Bis = value;
                    CalculateStunden();
                    OnPropertyChanged();
                    // The running suffix depends on Bis, so both composed names are refreshed.
                    OnPropertyChanged("Bezeichnung");
                    OnPropertyChanged("TaetigkeitName");
                    SetChanged(true);
                }
            }
        }

        /// <summary>
        /// Does nothing unless both times exist. Seconds are dropped from each time before
        /// subtracting, and the result is rounded to two decimals: 08:00:45 to 09:30:10 becomes
        /// 08:00 to 09:30, giving 1.5 instead of 1.49. Bis earlier than Von gives a negative value.
        /// It runs whatever GanzerTag is, so editing a time replaces the 99.
        /// </summary>
        void CalculateStunden()
        {
            if ((Von != null) && (Bis != null))
            {
                DateTime dVon = (DateTime)Von;

                dVon = dVon.AddSeconds(-1 * Von.Value.Second);

                DateTime dBis = (DateTime)Bis;

                dBis = dBis.AddSeconds(-1 * Bis.Value.Second);

                TimeSpan diff = dBis - dVon;

                Stunden = Math.Round(diff.TotalHours, 2);
                // Raised again so bindings refresh even when the setter saw no change.
                OnPropertyChanged("Stunden");
            }
        }

        public Double VKB
        {
            get { return _arbeitszeit.VKB; }
            set
            {
                if (_arbeitszeit.VKB != value)
                {
                    _arbeitszeit.VKB = value;
                    OnPropertyChanged();
                    SetChanged(true);
                }
            }
        }

        public Double VKN
        {
            get { return _arbeitszeit.VKN; }
            set
            {
                if (_arbeitszeit.VKN != value)
                {
                    _arbeitszeit.VKN = value;
                    OnPropertyChanged();
                    SetChanged(true);
                }
            }
        }

        public Double Faktor1
        {
            get { return _arbeitszeit.Faktor1; }
            set
            {
                if (_arbeitszeit.Faktor1 != value)
                {
                    _arbeitszeit.Faktor1 = value;
                    OnPropertyChanged();
                    SetChanged(true);
                }
            }
        }

        public Double EP
        {
            get { return _arbeitszeit.EP; }
            set
            {
                if (_arbeitszeit.EP != value)
                {
                    _arbeitszeit.EP = value;
                    OnPropertyChanged();
                    SetChanged(true);
                }
            }
        }
        public bool NichtVerrechenbar
        {
            get { return _arbeitszeit.NichtVerrechenbar; }
            set
            {
                if (_arbeitszeit.NichtVerrechenbar != value)
                {
                    _arbeitszeit.NichtVerrechenbar = value;
                    OnPropertyChanged();
                    SetChanged(true);
                }
            }
        }

        public bool Imported
        {
            get { return  _arbeitszeit.Imported; }
            set
            {
                if (_arbeitszeit.Imported != value)
                {
                    _arbeitszeit.Imported = value;
                    OnPropertyChanged();
                    OnPropertyChanged("ZeitImage");
                    SetChanged(true);
                }
            }
        }

        public bool GanzerTag
        {
            get { return _ganzerTag; }
            set
            {
                if (_ganzerTag != value)
                {
                    _ganzerTag = value;
                    // Switching on stores 99. Switching off recomputes from Von and Bis; if either
                    // is missing, Stunden stays at 99.
                    if (_ganzerTag)
                    {
                        Stunden = 99;
                    }
                    else
                    {
                        CalculateStunden();
                    }
                    // GridStunden, GridZeitraum and ShowVonBisZeit all depend on this flag.
                    OnPropertyChanged();
                    OnPropertyChanged("GridStunden");
                    OnPropertyChanged("GridZeitraum");
                    OnPropertyChanged("ShowVonBisZeit");
                }
            }
        }

        public String GroupKey
        {
            get
            {
                // Requires Von: Von.Value throws InvalidOperationException when it is null. The
                // weekday name follows the current culture.
                return MitarbeiterName + " - " + Von.Value.ToString("dddd, dd.MM.yyyy");
            }
        }

        public ImageSource ZeitImage
        {
            get
            {
                if (Imported)
                {
                    // The string converts implicitly to an ImageSource, so imported entries show
                    // this icon.
                    return "clockok.png";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string GridStunden
        {
            get
            {
                // Whole day takes precedence. A finished entry shows its hours in the current
                // culture's number format followed by " Std.", and a running one shows Timer, for
                // example 01:05:03. hh is only the hours component, so whole days of a running
                // timer are not shown.
                if (GanzerTag)
                {
                    return "Ganzer Tag";
                }
                if (Bis != null)
                {
                    return Stunden.ToString() + " Std.";
                }
                else
                {
                    return Timer.ToString(@"hh\:mm\:ss");
                }
            }
        }

        public string GridZeitraum
        {
            get
            {
                // Requires Von. A whole day shows the date alone; otherwise " von 08:00" follows
                // and, once Bis is set, " bis 12:30".
                string s = Von.Value.ToString("dd.MM.yyyy"); ;
                if (! GanzerTag)
                {
                    s = s + " von " + Von.Value.ToString("HH:mm");
                    if (Bis != null)
                    {
                        s = s + " bis " + Bis.Value.ToString("HH:mm");
                    }
                }
                return s;

            }
        }

        public Double ZeilensummeVKN
        {
            get
            {
                // Rate times hours; for a whole-day entry Stunden holds 99, and that value enters
                // the product as it is.
                return VKN * Stunden;
            }
        }


        public bool ShowVonBisZeit
        {
            get
            {
                // Hidden for whole days and whenever Helpers.Settings.KeineVonBisZeitNurStunden is
                // set.
                return (!this.GanzerTag) && (!Helpers.Settings.KeineVonBisZeitNurStunden);
            }
        }


        public Double ZeilensummeVKB
        {
            get
            {
                // The same product as ZeilensummeVKN, using VKB.
                return VKB * Stunden;
            }
        }


        #region Commands

        RelayCommand _toggleGanzerTag;
        public RelayCommand ToggleGanzerTag
        {
            get
            {
                // Created on first access and reused afterwards.
                return _toggleGanzerTag ??
                    (_toggleGanzerTag = new RelayCommand(ToggleGanzerTagExecute));
            }
        }

        public void ToggleGanzerTagExecute(object obj)
        {
            GanzerTag = ! GanzerTag;
        }
        #endregion
    }
}

/*
 * Presents one Beleg to the list and order pages and edits it in place. Each setter backed by the
 * Beleg does nothing for an equal value; otherwise it writes into the wrapped record, raises its
 * own notification and those of any dependent display strings, and sets the change flag. Derived
 * texts such as the composed addresses, the appointment and the search string are computed on each
 * read, so the setters re-raise them explicitly, mostly through OnAdresseChanged. LoadItems loads
 * the lines, work times and attachments, the commands add or remove them one at a time against
 * ICloudService, and SaveBelegExecute writes the changed ones under a semaphore. Commands share
 * IsBusy against re-entry, create further view models with this instance, or post
 * DisplayAlertMessage objects through MessagingCenter, which App shows and answers through
 * callbacks.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using PCLStorage;
using peltanix.Helpers;
using Plugin.ExternalMaps;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using static peltanix.Helpers.ErrorCodes;

namespace peltanix
{
    /// <summary>
    /// Wraps one Beleg for the order list and the order pages: setters write through to the Beleg
    /// and mark it changed; on top come the display strings the pages bind, the lines, work times
    /// and attachments, and the commands of the order pages. The constructor only wraps (it runs
    /// once per order in a loop and during a sync with null navigation and parent); the children
    /// are loaded by LoadItems.
    /// </summary>
    public class BelegViewModel : ViewModelBase
    {
        /// <summary>
        /// Null when the wrapper is built during a sync or a list loop; the commands that open
        /// pages pass it on unchanged, and Suche is never built while it is null.
        /// </summary>
        private INavigation _navi;
        private ICloudService _cloudService;
        /// <summary>
        /// Supplies the current position for the distance query and is handed to the pages the
        /// commands open; when it is null, UpdateDrivingDirectionAsync returns at once.
        /// </summary>
        private MainViewModel _parent;
        /// <summary>
        /// The single record that all setters write into; SaveBelegExecute passes this same
        /// instance to the store.
        /// </summary>
        private Beleg _beleg;
        /// <summary>
        /// Its initial and maximum count are both 1, so SaveBelegExecute runs for one caller at a
        /// time and later callers wait instead of failing.
        /// </summary>
        private readonly SemaphoreSlim _saveLock = new SemaphoreSlim(1, 1);

        private KundeViewModel _kunde;
        private string _liefHandy;
        private string _htmlString;
        /// <summary>
        /// Null until SetWeather is called, and again after SetWeather(null); WeatherIcon,
        /// Temperature and ShowWeatherExecute all read it.
        /// </summary>
        private WeatherData _weather;
        private string _drivingDirections;
        /// <summary>
        /// Metres, 0 while unknown; written by UpdateDrivingDirectionAsync and read by
        /// AddAnfahrtKmExecute for the quantity.
        /// </summary>
        private int _drivingDistance;
        private int _drivingTime;
        private ArtikelListeViewModel _suche;
        private BelegzeileViewModel _selectedBelegzeile;
        private ArbeitszeitViewModel _selectedArbeitszeit;
        private BelegDokumentViewModel _selectedFoto;

        public BelegViewModel(INavigation navi, Beleg beleg, MainViewModel parent)
        {
            // Resolved per instance from the locator that App's constructor fills, so that
            // registration has to run before any BelegViewModel is built.
            _cloudService = ServiceLocator.Instance.Resolve<ICloudService>();
            _navi = navi;
            _beleg = beleg;
            _parent = parent;

            // The collections are created once here and afterwards only cleared and refilled, so
            // bindings to them stay valid across LoadItems and UnloadItems.
            Belegzeilen = new ObservableCollection<BelegzeileViewModel>();
            Arbeitszeiten = new ObservableCollection<ArbeitszeitViewModel>();
            Bilder = new ObservableCollection<BelegDokumentViewModel>();

            // Wrapping a stored record is not an edit: the flag starts clear, and only a setter
            // that sees a different value sets it.
            SetChanged(false);
        }

        #region Beleg

        public Beleg Beleg { get { return _beleg; } }

        public string Id { get { return _beleg.Id; } }
        public string ExternId { get { return _beleg.ExternId; } }
        public string Belegart { get { return _beleg.Belegart; } }
        public string Belegtyp { get { return _beleg.Belegtyp; } }
        public string Bearbeitungsnummer { get { return _beleg.Bearbeitungsnummer; } }
        public bool KeinePreise { get { return _beleg.KeinePreise; } }

        public bool Abgeschlossen
        {
            get { return _beleg.Abgeschlossen; }
            set
            {
                // As in every setter below, an equal value returns early, so assigning the same
                // value again neither notifies nor marks the Beleg as changed.
                if (_beleg.Abgeschlossen != value)
                {
                    _beleg.Abgeschlossen = value;
                    OnPropertyChanged();
                    // The closing command's CanExecute reads this flag, so it is asked to
                    // re-evaluate whenever the flag flips.
                    BelegAbschluss.RaiseCanExecuteChanged();
                    SetChanged(true);
                }
            }
        }

        /// <summary>
        /// The following setters use the same pattern; InArbeit is also cleared by
        /// DeleteArbeitszeitExecute when no running entry is left.
        /// </summary>
        public DateTime? AbschlussDatum { get { return _beleg.AbschlussDatum; } set { if (_beleg.AbschlussDatum != value) { _beleg.AbschlussDatum = value; OnPropertyChanged(); SetChanged(true); } } }
        public bool InArbeit { get { return _beleg.InArbeit; } set { if (_beleg.InArbeit != value) { _beleg.InArbeit = value; OnPropertyChanged(); SetChanged(true); } } }
        public string NotificationEmail { get { return _beleg.NotificationEmail; } set { if (_beleg.NotificationEmail != value) { _beleg.NotificationEmail = value; OnPropertyChanged(); SetChanged(true); } } }
        public string UnterschriftName { get { return _beleg.UnterschriftName; } set { if (_beleg.UnterschriftName != value) { _beleg.UnterschriftName = value; OnPropertyChanged(); SetChanged(true); } } }
        /// <summary>
        /// Betreff also feeds BetreffIntern and the search text, so both are re-raised along with
        /// it.
        /// </summary>
        public string Betreff { get { return _beleg.Betreff; } set { if (_beleg.Betreff != value) { _beleg.Betreff = value; OnPropertyChanged(); OnPropertyChanged(nameof(BetreffIntern)); OnPropertyChanged(nameof(SearchString)); SetChanged(true); } } }
        public string GeschaeftsfallId { get { return _beleg.GeschaeftsfallId; } set { if (_beleg.GeschaeftsfallId != value) { _beleg.GeschaeftsfallId = value; OnPropertyChanged(); OnPropertyChanged(nameof(SearchString)); SetChanged(true); } } }
        public string Bearbeiter { get { return _beleg.Bearbeiter; } set { if (_beleg.Bearbeiter != value) { _beleg.Bearbeiter = value; OnPropertyChanged(); SetChanged(true); } } }
        public string BemerkungIntern { get { return _beleg.BemerkungIntern; } set { if (_beleg.BemerkungIntern != value) { _beleg.BemerkungIntern = value; OnPropertyChanged(); OnPropertyChanged(nameof(SearchString)); SetChanged(true); } } }
        public string BemerkungMonteur { get { return _beleg.BemerkungMonteur; } set { if (_beleg.BemerkungMonteur != value) { _beleg.BemerkungMonteur = value; OnPropertyChanged(); SetChanged(true); } } }
        public string BemerkungMonteurOffen { get { return _beleg.BemerkungMonteurOffen; } set { if (_beleg.BemerkungMonteurOffen != value) { _beleg.BemerkungMonteurOffen = value; OnPropertyChanged(); SetChanged(true); } } }
        public string KundeId { get { return _beleg.KundeId; } set { if (_beleg.KundeId != value) { _beleg.KundeId = value; OnPropertyChanged(); SetChanged(true); } } }
        /// <summary>
        /// Beleg.Kundennummer, a string while Kunde.Nr is an int.
        /// </summary>
        public string KundeNr { get { return _beleg.Kundennummer; } set { if (_beleg.Kundennummer != value) { _beleg.Kundennummer = value; OnPropertyChanged(); OnPropertyChanged(nameof(SearchString)); SetChanged(true); } } }

        /// <summary>
        /// The three appointment setters each re-raise TerminString, which is built from all three
        /// values.
        /// </summary>
        public DateTime? Termindatum { get { return _beleg.Termindatum; } set { if (_beleg.Termindatum != value) { _beleg.Termindatum = value; OnPropertyChanged(); OnPropertyChanged(nameof(TerminString)); SetChanged(true); } } }
        public DateTime? TermindatumEnde { get { return _beleg.TermindatumEnde; } set { if (_beleg.TermindatumEnde != value) { _beleg.TermindatumEnde = value; OnPropertyChanged(); OnPropertyChanged(nameof(TerminString)); SetChanged(true); } } }
        public bool GanzerTag { get { return _beleg.GanzerTag; } set { if (_beleg.GanzerTag != value) { _beleg.GanzerTag = value; OnPropertyChanged(); OnPropertyChanged(nameof(TerminString)); SetChanged(true); } } }

        /// <summary>
        /// Each address-part setter calls OnAdresseChanged because the composed address strings,
        /// the phone lists and the search text read these fields; the mail setters skip that call,
        /// since no composed string uses mail.
        /// </summary>
        public string ReTitel { get { return _beleg.ReTitel; } set { if (_beleg.ReTitel != value) { _beleg.ReTitel = value; OnPropertyChanged(); OnAdresseChanged(); SetChanged(true); } } }
        public string ReName1 { get { return _beleg.ReName1; } set { if (_beleg.ReName1 != value) { _beleg.ReName1 = value; OnPropertyChanged(); OnAdresseChanged(); SetChanged(true); } } }
        public string ReName2 { get { return _beleg.ReName2; } set { if (_beleg.ReName2 != value) { _beleg.ReName2 = value; OnPropertyChanged(); OnAdresseChanged(); SetChanged(true); } } }
        public string ReName3 { get { return _beleg.ReName3; } set { if (_beleg.ReName3 != value) { _beleg.ReName3 = value; OnPropertyChanged(); OnAdresseChanged(); SetChanged(true); } } }
        public string ReName4 { get { return _beleg.ReName4; } set { if (_beleg.ReName4 != value) { _beleg.ReName4 = value; OnPropertyChanged(); OnAdresseChanged(); SetChanged(true); } } }
        public string ReAdr1 { get { return _beleg.ReAdr1; } set { if (_beleg.ReAdr1 != value) { _beleg.ReAdr1 = value; OnPropertyChanged(); OnAdresseChanged(); SetChanged(true); } } }
        public string ReAdr2 { get { return _beleg.ReAdr2; } set { if (_beleg.ReAdr2 != value) { _beleg.ReAdr2 = value; OnPropertyChanged(); OnAdresseChanged(); SetChanged(true); } } }
        public string RePLZ { get { return _beleg.RePLZ; } set { if (_beleg.RePLZ != value) { _beleg.RePLZ = value; OnPropertyChanged(); OnAdresseChanged(); SetChanged(true); } } }
        public string ReOrt { get { return _beleg.ReOrt; } set { if (_beleg.ReOrt != value) { _beleg.ReOrt = value; OnPropertyChanged(); OnAdresseChanged(); SetChanged(true); } } }
        public string ReTel { get { return _beleg.ReTel; } set { if (_beleg.ReTel != value) { _beleg.ReTel = value; OnPropertyChanged(); OnAdresseChanged(); SetChanged(true); } } }
        public string ReHandy { get { return _beleg.ReHandy; } set { if (_beleg.ReHandy != value) { _beleg.ReHandy = value; OnPropertyChanged(); OnAdresseChanged(); SetChanged(true); } } }
        public string ReMail { get { return _beleg.ReMail; } set { if (_beleg.ReMail != value) { _beleg.ReMail = value; OnPropertyChanged(); SetChanged(true); } } }

        public string LiefTitel { get { return _beleg.LiefTitel; } set { if (_beleg.LiefTitel != value) { _beleg.LiefTitel = value; OnPropertyChanged(); OnAdresseChanged(); SetChanged(true); } } }
        public string LiefName1 { get { return _beleg.LiefName1; } set { if (_beleg.LiefName1 != value) { _beleg.LiefName1 = value; OnPropertyChanged(); OnAdresseChanged(); SetChanged(true); } } }
        public string LiefName2 { get { return _beleg.LiefName2; } set { if (_beleg.LiefName2 != value) { _beleg.LiefName2 = value; OnPropertyChanged(); OnAdresseChanged(); SetChanged(true); } } }
        public string LiefName3 { get { return _beleg.LiefName3; } set { if (_beleg.LiefName3 != value) { _beleg.LiefName3 = value; OnPropertyChanged(); OnAdresseChanged(); SetChanged(true); } } }
        public string LiefName4 { get { return _beleg.LiefName4; } set { if (_beleg.LiefName4 != value) { _beleg.LiefName4 = value; OnPropertyChanged(); OnAdresseChanged(); SetChanged(true); } } }
        public string LiefAdr1 { get { return _beleg.LiefAdr1; } set { if (_beleg.LiefAdr1 != value) { _beleg.LiefAdr1 = value; OnPropertyChanged(); OnAdresseChanged(); SetChanged(true); } } }
        public string LiefAdr2 { get { return _beleg.LiefAdr2; } set { if (_beleg.LiefAdr2 != value) { _beleg.LiefAdr2 = value; OnPropertyChanged(); OnAdresseChanged(); SetChanged(true); } } }
        public string LiefPLZ { get { return _beleg.LiefPLZ; } set { if (_beleg.LiefPLZ != value) { _beleg.LiefPLZ = value; OnPropertyChanged(); OnAdresseChanged(); SetChanged(true); } } }
        public string LiefOrt { get { return _beleg.LiefOrt; } set { if (_beleg.LiefOrt != value) { _beleg.LiefOrt = value; OnPropertyChanged(); OnAdresseChanged(); SetChanged(true); } } }
        public string LiefTel { get { return _beleg.LiefTel; } set { if (_beleg.LiefTel != value) { _beleg.LiefTel = value; OnPropertyChanged(); OnAdresseChanged(); SetChanged(true); } } }
        public string LiefMail { get { return _beleg.LiefMail; } set { if (_beleg.LiefMail != value) { _beleg.LiefMail = value; OnPropertyChanged(); SetChanged(true); } } }

        /// <summary>
        /// Beleg has no Lief mobile field, so this value lives only in the view model: it is shown
        /// and dialled, but never stored and lost on the next load.
        /// </summary>
        public string LiefHandy
        {
            get { return _liefHandy; }
            set
            {
                // Unlike the setters backed by the Beleg, this one leaves the change flag alone.
                if (_liefHandy != value)
                {
                    _liefHandy = value;
                    OnPropertyChanged();
                    OnAdresseChanged();
                }
            }
        }

        /// <summary>
        /// Choosing a customer fills the billing block, as KundenListeViewModel fills the delivery
        /// block. The fields go through their setters, so the edit page refreshes and the Beleg
        /// counts as changed.
        /// </summary>
        public KundeViewModel Kunde
        {
            get { return _kunde; }
            set
            {
                // The field is set and notified even when the value is null or the same as before;
                // null leaves the billing fields as they were.
                _kunde = value;
                if (value != null)
                {
                    KundeId = value.Id;
                    // Converted to text because the Beleg keeps the customer number as a string.
                    KundeNr = value.Nr.ToString();
                    ReTitel = value.Titel;
                    ReName1 = value.Name1;
                    ReName2 = value.Name2;
                    ReName3 = value.Name3;
                    ReName4 = value.Name4;
                    ReAdr1 = value.Adr1;
                    ReAdr2 = value.Adr2;
                    RePLZ = value.PLZ;
                    ReOrt = value.Ort;
                    ReTel = value.Telefon1;
                    // Telefon2 becomes the billing mobile and Mail1 the billing mail; since each
                    // setter skips equal values, only the fields that actually differ count as a
                    // change.
                    ReHandy = value.Telefon2;
                    ReMail = value.Mail1;
                }
                OnPropertyChanged();
            }
        }

        public bool CanEditGeschaeftsfallId
        {
            // Belege from the central system (with an ExternId) keep the business case set there.
            get { return string.IsNullOrEmpty(ExternId); }
        }

        /// <summary>
        /// Stored HTML of a closed Beleg kept locally; null for live Belege, whose summary is built
        /// from their data.
        /// </summary>
        public string HtmlString
        {
            get { return _htmlString; }
            set
            {
                // Kept outside the Beleg and without SetChanged, so setting it never triggers a
                // save of the record.
                if (_htmlString != value)
                {
                    _htmlString = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion

        #region Anzeige

        public string BetreffIntern
        {
            // Falls back when Betreff is null, empty or whitespace, so a row still gets a title as
            // long as the type or the number is set.
            get { return string.IsNullOrWhiteSpace(Betreff) ? BearbeitungsInfo : Betreff; }
        }

        /// <summary>
        /// Example: "Auftrag Nr. 4711", as in the summary's header.
        /// </summary>
        public string BearbeitungsInfo
        {
            get
            {
                // Examples: type "Auftrag" with no number gives "Auftrag"; no type with number 12
                // gives " Nr. 12", trimmed to "Nr. 12"; neither of them gives an empty string.
                var info = Belegtyp ?? string.Empty;
                if (!string.IsNullOrEmpty(Bearbeitungsnummer))
                {
                    info += " Nr. " + Bearbeitungsnummer;
                }
                return info.Trim();
            }
        }

        public string BelegTypInfo
        {
            // The parentheses appear only around non-empty info, so an empty pair "()" is never
            // shown.
            get { return string.IsNullOrEmpty(BearbeitungsInfo) ? string.Empty : "(" + BearbeitungsInfo + ")"; }
        }

        public string WorkflowString
        {
            // Read-only here; no member of this class changes the status.
            get { return _beleg.Belegstatus ?? string.Empty; }
        }

        /// <summary>
        /// Example: "Montag, 03. Juni 2024  9:00 - 11:00"; an all-day appointment shows only the
        /// dates with "(ganztägig)".
        /// </summary>
        public string TerminString
        {
            get
            {
                // Without a start date, the end date and the all-day flag are ignored.
                if (!Termindatum.HasValue)
                {
                    return "Kein Termin";
                }
                var von = Termindatum.Value;
                var bis = TermindatumEnde;
                // All-day appointments show dates only; an end on the start's calendar day is
                // dropped, so a one-day appointment shows a single date.
                if (GanzerTag)
                {
                    var tage = von.ToString("dddd, dd. MMMM yyyy");
                    if (bis.HasValue && bis.Value.Date != von.Date)
                    {
                        tage += " - " + bis.Value.ToString("dddd, dd. MMMM yyyy");
                    }
                    return tage + " (ganztägig)";
                }
                var termin = von.ToString("dddd, dd. MMMM yyyy  H:mm");
                // An end equal to or before the start is left out, leaving only the start. An end
                // on the start's day adds only its time, e.g. 9:00 and 11:00 give "... 9:00 -
                // 11:00". An end on a later day repeats the full date.
                if (bis.HasValue && bis.Value > von)
                {
                    termin += " - " + (bis.Value.Date == von.Date ? bis.Value.ToString("H:mm") : bis.Value.ToString("dddd, dd. MMMM yyyy  H:mm"));
                }
                return termin;
            }
        }

        /// <summary>
        /// The work takes place at the delivery address when it has a street, PLZ or town;
        /// otherwise at the billing address.
        /// </summary>
        private bool HasLieferadresse
        {
            // Whitespace-only fields count as empty, and names alone do not make a delivery
            // address.
            get { return !string.IsNullOrWhiteSpace(LiefAdr1) || !string.IsNullOrWhiteSpace(LiefPLZ) || !string.IsNullOrWhiteSpace(LiefOrt); }
        }

        private string Lieferadresse
        {
            // Verbinde puts title and first name, and PLZ and town, on one line each; Zeilen then
            // drops blank lines and repeated ones.
            get { return Zeilen("\n", Verbinde(LiefTitel, LiefName1), LiefName2, LiefName3, LiefName4, LiefAdr1, LiefAdr2, Verbinde(LiefPLZ, LiefOrt)); }
        }

        private string ReAdresse
        {
            get { return Zeilen("\n", Verbinde(ReTitel, ReName1), ReName2, ReName3, ReName4, ReAdr1, ReAdr2, Verbinde(RePLZ, ReOrt)); }
        }

        /// <summary>
        /// The address where the work takes place, one part per line.
        /// </summary>
        public string Kundenadresse
        {
            // Both blocks are composed the same way, so switching between them changes only the
            // source fields.
            get { return HasLieferadresse ? Lieferadresse : ReAdresse; }
        }

        /// <summary>
        /// The billing address on one line, only when the delivery address is shown above it and
        /// differs from it.
        /// </summary>
        public string Rechnungsadresse
        {
            get
            {
                var re = ReAdresse;
                // Empty when the billing block is already shown (no delivery address), when it has
                // no content, or when both blocks compose to the same text.
                if (!HasLieferadresse || re.Length == 0 || re == Lieferadresse)
                {
                    return string.Empty;
                }
                // The line breaks of the block become commas, e.g. name, street and "PLZ Ort" on
                // one line.
                return "Rechnungsadresse: " + re.Replace("\n", ", ");
            }
        }

        /// <summary>
        /// Ready HTML (HtmlHelper inserts it unencoded): the parts are encoded and joined by
        /// &lt;br&gt;.
        /// </summary>
        public string KundenadresseHTML
        {
            get
            {
                // Encoding runs before the line breaks are replaced, so the inserted br tags stay
                // markup while any angle bracket in the data is escaped.
                var html = WebUtility.HtmlEncode(Kundenadresse).Replace("\n", "<br>");
                if (!string.IsNullOrEmpty(Rechnungsadresse))
                {
                    html += "<br><i>" + WebUtility.HtmlEncode(Rechnungsadresse) + "</i>";
                }
                return html;
            }
        }

        public string Telefonnummern
        {
            // The delivery number comes first; the same number in both blocks appears once, since
            // Zeilen compares the trimmed values.
            get { return Zeilen(", ", LiefTel, ReTel); }
        }

        public string Mobilnummern
        {
            get { return Zeilen(", ", LiefHandy, ReHandy); }
        }

        /// <summary>
        /// Concatenated without separators and lowercased, as KundeViewModel.SearchString; null
        /// fields add nothing.
        /// </summary>
        public string SearchString
        {
            // Null fields add nothing to the concatenation, and values run together without a
            // separator; every setter of a field used here raises SearchString, directly or
            // through OnAdresseChanged.
            get { return (Betreff + Belegtyp + Bearbeitungsnummer + _beleg.Belegnummer + GeschaeftsfallId + KundeNr + BemerkungIntern + ReName1 + ReName2 + ReAdr1 + RePLZ + ReOrt + LiefName1 + LiefName2 + LiefAdr1 + LiefPLZ + LiefOrt).ToLower(); }
        }

        private void OnAdresseChanged()
        {
            // Raised as a block because each of these strings reads several address fields; any
            // new string derived from them belongs in this list.
            OnPropertyChanged(nameof(Kundenadresse));
            OnPropertyChanged(nameof(Rechnungsadresse));
            OnPropertyChanged(nameof(KundenadresseHTML));
            OnPropertyChanged(nameof(Telefonnummern));
            OnPropertyChanged(nameof(Mobilnummern));
            OnPropertyChanged(nameof(SearchString));
        }

        private static string Verbinde(string a, string b)
        {
            // Trims both parts and then the result, so a missing part leaves no stray space:
            // (null, "1010") gives "1010" and ("Dr.", "Name") gives "Dr. Name".
            return ((a ?? string.Empty).Trim() + " " + (b ?? string.Empty).Trim()).Trim();
        }

        /// <summary>
        /// Joins the non-blank parts, each once.
        /// </summary>
        private static string Zeilen(string separator, params string[] teile)
        {
            // Parts are trimmed before Distinct, so " 123" and "123" count as one line.
            return string.Join(separator, teile.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim()).Distinct());
        }

        #endregion

        #region Wetter und Fahrtstrecke

        /// <summary>
        /// Null clears the weather: the service had no answer for this Beleg's PLZ.
        /// </summary>
        public void SetWeather(WeatherData weather)
        {
            // Stores the reference and notifies both weather strings; ShowWeatherExecute reads the
            // same field later.
            _weather = weather;
            OnPropertyChanged(nameof(WeatherIcon));
            OnPropertyChanged(nameof(Temperature));
        }

        /// <summary>
        /// The OpenWeatherMap image of the icon code, e.g. "10d"; empty without weather. The
        /// binding turns the address into an image source.
        /// </summary>
        public string WeatherIcon
        {
            get
            {
                // Empty both without weather and when the icon code is missing, so the binding
                // gets no address to load.
                if (_weather == null || string.IsNullOrEmpty(_weather.Icon))
                {
                    return string.Empty;
                }
                // The icon code is inserted exactly as given, with ".png" appended.
                return "https://openweathermap.org/img/wn/" + _weather.Icon + ".png";
            }
        }

        public string Temperature
        {
            // Format "0" rounds to whole degrees, e.g. 21.6 becomes "22 °C".
            get { return _weather == null ? string.Empty : _weather.Temperature.ToString("0") + " °C"; }
        }

        /// <summary>
        /// MainViewModel sets it from a background task, so the list row is told on the UI thread.
        /// </summary>
        public string DrivingDirections
        {
            get { return _drivingDirections; }
            set
            {
                if (_drivingDirections != value)
                {
                    // The field is written on the caller's thread; only the notification is posted
                    // to the UI thread.
                    _drivingDirections = value;
                    Device.BeginInvokeOnMainThread(() => OnPropertyChanged(nameof(DrivingDirections)));
                }
            }
        }

        /// <summary>
        /// Metres by road from the current position, 0 when unknown.
        /// </summary>
        public int DrivingDistance
        {
            get { return _drivingDistance; }
            set
            {
                if (_drivingDistance != value)
                {
                    _drivingDistance = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Nothing computes it yet: GoogleAPI returns the distance only.
        /// </summary>
        public int DrivingTime
        {
            get { return _drivingTime; }
            set
            {
                if (_drivingTime != value)
                {
                    _drivingTime = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Distance from the parent's current position to the delivery address, else the billing
        /// address. Runs off the UI thread (MainViewModel starts it in Task.Run).
        /// </summary>
        public async Task UpdateDrivingDirectionAsync()
        {
            // The request is skipped for closed Belege and for wrappers without a parent, which
            // keep their last distance.
            if (_parent == null || Abgeschlossen)
            {
                return;
            }

            // Street plus "PLZ Ort" of the chosen block, e.g. "Street 1, 1010 Town"; blank parts
            // drop out.
            var ziel = HasLieferadresse ? Zeilen(", ", LiefAdr1, Verbinde(LiefPLZ, LiefOrt)) : Zeilen(", ", ReAdr1, Verbinde(RePLZ, ReOrt));
            // The origin is the parent's latitude and longitude, joined by a comma as text.
            var distanz = await GoogleAPI.GetDrivingDistance(_parent.CurrentLatitude + "," + _parent.CurrentLongitude, ziel);

            // A negative result means no distance was found: both values are cleared, so the row
            // shows nothing rather than an old figure.
            if (distanz < 0)
            {
                DrivingDistance = 0;
                DrivingDirections = string.Empty;
            }
            else
            {
                DrivingDistance = distanz;
                // Metres become kilometres with one decimal, e.g. 12340 gives "12.3 km"; the
                // decimal sign follows the current culture.
                DrivingDirections = (distanz / 1000.0).ToString("0.0") + " km";
            }
        }

        #endregion

        #region Positionen, Arbeitszeiten, Anhänge

        public ObservableCollection<BelegzeileViewModel> Belegzeilen { get; }

        public ObservableCollection<ArbeitszeitViewModel> Arbeitszeiten { get; }

        public ObservableCollection<BelegDokumentViewModel> Bilder { get; }

        /// <summary>
        /// Built on each read, by employee and day (ArbeitszeitViewModel.GroupKey), newest first
        /// within an employee, as the time tracking page groups.
        /// </summary>
        public ObservableCollection<Grouping<string, ArbeitszeitViewModel>> GroupedArbeitszeiten
        {
            get
            {
                // Entries without a start are left out. Sorting by name and then by start, newest
                // first, before GroupBy keeps the groups and the entries inside them in that
                // order, because GroupBy follows the order of its source.
                return new ObservableCollection<Grouping<string, ArbeitszeitViewModel>>(Arbeitszeiten
                    .Where(a => a.Von.HasValue)
                    .OrderBy(a => a.MitarbeiterName)
                    .ThenByDescending(a => a.Von.Value)
                    .GroupBy(a => a.GroupKey)
                    .Select(g => new Grouping<string, ArbeitszeitViewModel>(g.Key, g)));
            }
        }

        /// <summary>
        /// Set by list selection and reset by UnloadItems and the delete commands;
        /// MoveBelegzeileAsync selects the line it moved.
        /// </summary>
        public BelegzeileViewModel SelectedBelegzeile
        {
            get { return _selectedBelegzeile; }
            set
            {
                if (_selectedBelegzeile != value)
                {
                    _selectedBelegzeile = value;
                    OnPropertyChanged();
                }
            }
        }

        public ArbeitszeitViewModel SelectedArbeitszeit
        {
            get { return _selectedArbeitszeit; }
            set
            {
                if (_selectedArbeitszeit != value)
                {
                    _selectedArbeitszeit = value;
                    OnPropertyChanged();
                }
            }
        }

        public BelegDokumentViewModel SelectedFoto
        {
            get { return _selectedFoto; }
            set
            {
                if (_selectedFoto != value)
                {
                    _selectedFoto = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Net total of the lines; long-text lines carry no prices.
        /// </summary>
        public double GesamtVKN
        {
            // The sum is rounded once to two decimals, so it can differ by a cent from adding line
            // sums that were each rounded.
            get { return Math.Round(Belegzeilen.Where(z => !z.IstLangtext).Sum(z => z.ZeilensummeVKN), 2); }
        }

        public double GesamtVKB
        {
            // Same rule as GesamtVKN, applied to the gross line sums.
            get { return Math.Round(Belegzeilen.Where(z => !z.IstLangtext).Sum(z => z.ZeilensummeVKB), 2); }
        }

        /// <summary>
        /// Hours of 99 mark a full day and are not counted.
        /// </summary>
        public double GesamtStunden
        {
            // Example: entries of 2.5, 99 and 3 hours give 5.5.
            get { return Arbeitszeiten.Where(a => a.Stunden < 99).Sum(a => a.Stunden); }
        }

        /// <summary>
        /// The article search of the material page. Built on first read only and never without
        /// navigation: its constructor creates a page and a timer that never stops.
        /// </summary>
        public ArtikelListeViewModel Suche
        {
            get
            {
                // Stays null while the Beleg has no navigation, so bindings to it see null.
                if (_suche == null && _navi != null)
                {
                    _suche = new ArtikelListeViewModel(_navi, this);
                }
                return _suche;
            }
        }

        public bool IsAddAnfahrtKmVisible
        {
            // Read from the settings on every get; LoadItems raises it so the page reads it again.
            get { return !string.IsNullOrEmpty(Settings.KilometerArtikelnummer); }
        }

        /// <summary>
        /// ArbeitszeitViewModel raises GesamtStunden here when an entry's hours change, e.g. after
        /// its times were edited; the grouping by employee and day is refreshed with it.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);
            // Only GesamtStunden triggers the extra notification; it goes through base, so it does
            // not call this override again.
            if (propertyName == nameof(GesamtStunden))
            {
                base.OnPropertyChanged(nameof(GroupedArbeitszeiten));
            }
        }

        /// <summary>
        /// Loads the lines (without those deleted on the device), work times and attachments from
        /// the store. A Beleg that was never saved has none.
        /// </summary>
        public async Task LoadItems()
        {
            ObservableCollection<Belegzeile> zeilen = null;
            ObservableCollection<Arbeitszeit> zeiten = null;
            ObservableCollection<BelegDokument> dokumente = null;

            // The store queries are by id, so nothing is fetched for a Beleg without one and the
            // collections are only cleared.
            if (Id != null)
            {
                zeilen = await _cloudService.GetBelegzeilenByBelegIdAsync(Id);
                zeiten = await _cloudService.GetArbeitszeitenByBelegIdAsync(Id);
                dokumente = await _cloudService.GetBelegDokumenteByBelegIdAsync(Id);
            }

            // Clearing waits until all three queries have finished, so the pages keep showing the
            // old items during the awaits.
            Belegzeilen.Clear();
            Arbeitszeiten.Clear();
            Bilder.Clear();

            if (zeilen != null)
            {
                // Lines soft-deleted on the device (see DeleteBelegzeileExecute) remain in the
                // store until the sync but are not shown.
                foreach (var zeile in zeilen.Where(z => !z.DeletedMonteur))
                {
                    // Each child gets this view model as its parent, through which, for example,
                    // hour changes raise GesamtStunden here.
                    Belegzeilen.Add(new BelegzeileViewModel(zeile, this));
                }
            }
            if (zeiten != null)
            {
                foreach (var zeit in zeiten)
                {
                    Arbeitszeiten.Add(new ArbeitszeitViewModel(zeit, this));
                }
            }
            if (dokumente != null)
            {
                foreach (var dokument in dokumente)
                {
                    Bilder.Add(new BelegDokumentViewModel(dokument, this));
                }
            }

            // One round of notifications after all the adds updates the counts and totals once.
            OnChildrenChanged();
            // Re-raised so that a kilometre article number changed since the last load takes
            // effect.
            OnPropertyChanged(nameof(IsAddAnfahrtKmVisible));
        }

        /// <summary>
        /// Drops the children, including unsaved edits, so the next LoadItems shows the stored
        /// state.
        /// </summary>
        public void UnloadItems()
        {
            Belegzeilen.Clear();
            Arbeitszeiten.Clear();
            Bilder.Clear();
            // Selections are reset so that no page keeps pointing at a dropped child.
            SelectedBelegzeile = null;
            SelectedArbeitszeit = null;
            SelectedFoto = null;
            OnChildrenChanged();
        }

        private void OnChildrenChanged()
        {
            // Re-raises the counts and totals bound to the children; for work times this also
            // refreshes the grouping through the OnPropertyChanged override.
            OnBelegzeilenChanged();
            OnArbeitszeitenChanged();
            OnPropertyChanged(nameof(Bilder));
        }

        /// <summary>
        /// The list count converters read the collection only when the property is raised.
        /// </summary>
        private void OnBelegzeilenChanged()
        {
            OnPropertyChanged(nameof(Belegzeilen));
            OnPropertyChanged(nameof(GesamtVKN));
            OnPropertyChanged(nameof(GesamtVKB));
        }

        private void OnArbeitszeitenChanged()
        {
            OnPropertyChanged(nameof(Arbeitszeiten));
            OnPropertyChanged(nameof(GesamtStunden));
        }

        /// <summary>
        /// Saves the Beleg if it changed, then every changed line, work time and attachment. Calls
        /// are serialised, since pages call it from several OnDisappearing handlers at once. Each
        /// flag is cleared before its save, so an edit made while a save runs marks the item again
        /// and is saved by the next call.
        /// </summary>
        public async Task SaveBelegExecute()
        {
            // Waits without a timeout; every path leaves through finally, so the lock is released
            // even when a save throws.
            await _saveLock.WaitAsync();
            try
            {
                if (HasChanged)
                {
                    // Cleared before the await, as the summary explains; an exception from the
                    // store reaches the caller.
                    SetChanged(false);
                    await _cloudService.SaveBelegAsync(_beleg);
                }
                // ToList takes a snapshot, so lines added or removed during the awaits do not
                // break the loop.
                foreach (var zeile in Belegzeilen.Where(z => z.HasChanged).ToList())
                {
                    zeile.SetChanged(false);
                    await _cloudService.SaveBelegzeileAsync(zeile.Belegzeile);
                }
                foreach (var zeit in Arbeitszeiten.Where(a => a.HasChanged).ToList())
                {
                    zeit.SetChanged(false);
                    await _cloudService.SaveArbeitszeitAsync(zeit.Arbeitszeit);
                }
                foreach (var dokument in Bilder.Where(d => d.HasChanged).ToList())
                {
                    dokument.SetChanged(false);
                    await _cloudService.SaveBelegDokumentAsync(dokument.BelegDokument);
                }
            }
            finally
            {
                _saveLock.Release();
            }
        }

        /// <summary>
        /// Appends a new line: it gets this Beleg's id and the next Sortiernummer and is saved.
        /// </summary>
        public async Task AddBelegzeileAsync(BelegzeileViewModel belegzeile)
        {
            belegzeile.BelegId = Id;
            // The next number comes after the highest, not after the count: numbers 3, 5 and 5
            // give 6, and an empty list gives 1.
            belegzeile.Belegzeile.Sortiernummer = Belegzeilen.Count == 0 ? 1 : Belegzeilen.Max(z => z.Belegzeile.Sortiernummer) + 1;
            // Saved before it is added, so the list shows only stored lines; clearing the flag
            // afterwards keeps the next SaveBelegExecute from saving it again.
            await _cloudService.SaveBelegzeileAsync(belegzeile.Belegzeile);
            belegzeile.SetChanged(false);
            Belegzeilen.Add(belegzeile);
            OnBelegzeilenChanged();
        }

        /// <summary>
        /// Assigns the entry to this Beleg and saves it, so its id exists for the allowances the
        /// callers save next. Callers set InArbeit themselves.
        /// </summary>
        public async Task AddArbeitszeitAsync(ArbeitszeitViewModel arbeitszeit)
        {
            // For a Beleg that was never saved Id is null, and the entry gets a null BelegId.
            arbeitszeit.BelegId = Id;
            // Work times stay assigned to the Beleg's business case (see EditCreateBelegViewModel).
            arbeitszeit.GeschaeftsfallId = GeschaeftsfallId;
            await _cloudService.SaveArbeitszeitAsync(arbeitszeit.Arbeitszeit);
            arbeitszeit.SetChanged(false);
            // An entry that is already in the list is saved again but not added a second time.
            if (!Arbeitszeiten.Contains(arbeitszeit))
            {
                Arbeitszeiten.Add(arbeitszeit);
            }
            // GesamtStunden is re-raised even when an existing entry was only updated, so its
            // changed hours reach the total and the grouping.
            OnArbeitszeitenChanged();
        }

        #endregion

        #region Commands Belegkopf

        RelayCommand _editBelegkopf;
        public RelayCommand EditBelegkopf
        {
            get { return _editBelegkopf ?? (_editBelegkopf = new RelayCommand(EditBelegkopfExecute)); }
        }

        public void EditBelegkopfExecute(object obj)
        {
            // IsBusy only blocks a second tap during the synchronous creation;
            // EditCreateBelegViewModel is created and not kept, and creating it is all this
            // command does.
            if (IsBusy)
                return;
            IsBusy = true;

            new EditCreateBelegViewModel(_navi, _parent, this);

            IsBusy = false;
        }

        RelayCommand _belegAbschluss;
        public RelayCommand BelegAbschluss
        {
            // CanBelegAbschluss is re-queried through RaiseCanExecuteChanged in the Abgeschlossen
            // setter.
            get { return _belegAbschluss ?? (_belegAbschluss = new RelayCommand(BelegAbschlussExecute, CanBelegAbschluss)); }
        }

        public async void BelegAbschlussExecute(object obj)
        {
            // Checked here as well as in CanExecute, because the public method can also be called
            // directly.
            if (IsBusy || Abgeschlossen)
                return;
            IsBusy = true;

            // IsBusy stays set until the awaited creation returns.
            await BelegAbschlussViewModel.CreateAsync(_navi, _parent, this);

            IsBusy = false;
        }

        bool CanBelegAbschluss(object obj)
        {
            return !Abgeschlossen;
        }

        RelayCommand _callKunde;
        public RelayCommand CallKunde
        {
            get { return _callKunde ?? (_callKunde = new RelayCommand(CallKundeExecute)); }
        }

        /// <summary>
        /// Dials the customer's only number; with several the user picks one first.
        /// </summary>
        public void CallKundeExecute(object obj)
        {
            // Delivery landline, delivery mobile, billing landline, billing mobile, in that order;
            // trimmed duplicates collapse, so a number present in both blocks counts once and is
            // dialled without asking.
            var nummern = new[] { LiefTel, LiefHandy, ReTel, ReHandy }
                .Where(n => !string.IsNullOrWhiteSpace(n))
                .Select(n => n.Trim())
                .Distinct()
                .ToList();

            if (nummern.Count == 0)
            {
                NavigationHelper.ShowPhoneNotAvailableMessage();
            }
            else if (nummern.Count == 1)
            {
                Anrufen(nummern[0]);
            }
            else
            {
                var message = new DisplayAlertMessage
                {
                    Title = "Kunde anrufen",
                    Cancel = "Abbrechen",
                    Choices = nummern
                };
                // App passes the chosen text back; the Cancel text, an empty answer or null dial
                // nothing.
                message.OnActionCompleted += (nummer) =>
                {
                    if (nummer != message.Cancel && !string.IsNullOrEmpty(nummer))
                    {
                        Anrufen(nummer);
                    }
                };
                // App shows the sheet on the main thread and calls OnActionCompleted with the
                // choice.
                MessagingCenter.Send<Application, DisplayAlertMessage>(Application.Current, "ShowActionSheet", message);
            }
        }

        private void Anrufen(string nummer)
        {
            try
            {
                // Any exception from the dialler ends in the phone message instead of leaving the
                // command.
                Xamarin.Essentials.PhoneDialer.Open(nummer);
            }
            catch (Exception)
            {
                NavigationHelper.ShowPhoneNotAvailableMessage();
            }
        }

        RelayCommand _navigateToKunde;
        public RelayCommand NavigateToKunde
        {
            get { return _navigateToKunde ?? (_navigateToKunde = new RelayCommand(NavigateToKundeExecute)); }
        }

        /// <summary>
        /// Opens the maps app with the delivery address, else the billing address. The list passes
        /// the item itself, which is this view model.
        /// </summary>
        public async void NavigateToKundeExecute(object obj)
        {
            // Decided once, so name, street, town and PLZ all come from the same block.
            var lief = HasLieferadresse;
            var name = lief ? Verbinde(LiefName1, LiefName2) : Verbinde(ReName1, ReName2);
            var strasse = lief ? LiefAdr1 : ReAdr1;
            var ort = lief ? LiefOrt : ReOrt;
            var plz = lief ? LiefPLZ : RePLZ;

            // A name alone cannot be navigated to, so it counts as no location.
            if (string.IsNullOrWhiteSpace(strasse) && string.IsNullOrWhiteSpace(ort) && string.IsNullOrWhiteSpace(plz))
            {
                NavigationHelper.ShowLocationNotFoundMessage();
                return;
            }

            try
            {
                // Austrian addresses, as the weather query assumes.
                if (!await CrossExternalMaps.Current.NavigateTo(name, strasse ?? string.Empty, ort ?? string.Empty, string.Empty, plz ?? string.Empty, "Österreich", "AT"))
                {
                    // The maps plugin reports false when it could not open the location; that case
                    // shows the same message as an exception.
                    NavigationHelper.ShowLocationNotFoundMessage();
                }
            }
            catch (Exception)
            {
                NavigationHelper.ShowLocationNotFoundMessage();
            }
        }

        RelayCommand _showWeather;
        public RelayCommand ShowWeather
        {
            get { return _showWeather ?? (_showWeather = new RelayCommand(ShowWeatherExecute)); }
        }

        /// <summary>
        /// Shows the current weather the list has for this Beleg; there is no forecast source.
        /// </summary>
        public void ShowWeatherExecute(object obj)
        {
            var message = new DisplayAlertMessage();
            if (_weather == null)
            {
                message.Title = "Wetter";
                message.Message = "Für diesen Beleg sind keine Wetterdaten vorhanden.";
            }
            else
            {
                // The PLZ the weather was fetched for: delivery first, as in MainViewModel.
                var ort = string.IsNullOrWhiteSpace(LiefPLZ) ? Verbinde(RePLZ, ReOrt) : Verbinde(LiefPLZ, LiefOrt);
                message.Title = "Wetter " + (string.IsNullOrEmpty(_weather.Location) ? ort : _weather.Location);
                // Description, temperature and the time stamp of the data; the escaped h prints a
                // literal "h" after the time, e.g. "9:05 h".
                message.Message = _weather.Description + "\n" + Temperature + "\n\nStand: " + _weather.LastUpdated.ToString("dddd, dd.MM.yyyy  H:mm \\h");
            }
            // Fire and forget: nothing here waits for the alert to close.
            MessagingCenter.Send<Application, DisplayAlertMessage>(Application.Current, "ShowAlert", message);
        }

        #endregion

        #region Commands Arbeitszeit

        RelayCommand _starteBeendeArbeit;
        public RelayCommand StarteBeendeArbeit
        {
            get { return _starteBeendeArbeit ?? (_starteBeendeArbeit = new RelayCommand(StarteBeendeArbeitExecute)); }
        }

        /// <summary>
        /// Starts work when none runs and ends the running entries otherwise (the opened page
        /// decides by InArbeit).
        /// </summary>
        public async void StarteBeendeArbeitExecute(object obj)
        {
            if (IsBusy)
                return;
            IsBusy = true;

            // Only starting needs employees; while work runs the page opens regardless, so running
            // entries can be ended.
            if (!InArbeit && _cloudService.Mitarbeiter.Count == 0)
            {
                NavigationHelper.ShowKeinMitarbeiterVerfügbarMessage();
            }
            else
            {
                // IsBusy stays set until the awaited creation returns.
                await StarteBeendeArbeitViewModel.CreateAsync(_navi, _parent, this);
            }

            IsBusy = false;
        }

        RelayCommand _addArbeitszeitCommand;
        public RelayCommand AddArbeitszeitCommand
        {
            get { return _addArbeitszeitCommand ?? (_addArbeitszeitCommand = new RelayCommand(AddArbeitszeitExecute)); }
        }

        public async void AddArbeitszeitExecute(object obj)
        {
            if (IsBusy)
                return;
            IsBusy = true;

            // Adding always needs at least one employee in the store's list.
            if (_cloudService.Mitarbeiter.Count == 0)
            {
                NavigationHelper.ShowKeinMitarbeiterVerfügbarMessage();
            }
            else
            {
                // A null entry means a new work time; the last argument is true, as
                // EditArbeitszeitExecute passes for an entry that has an end.
                await EditCreateArbeitszeitViewModel.CreateAsync(_navi, null, this, true);
            }

            IsBusy = false;
        }

        RelayCommand _editArbeitszeit;
        public RelayCommand EditArbeitszeit
        {
            get { return _editArbeitszeit ?? (_editArbeitszeit = new RelayCommand(EditArbeitszeitExecute, IsArbeitszeit)); }
        }

        /// <summary>
        /// Running entries of a Beleg are edited here (the time tracking page refers to this
        /// page); they open without an end.
        /// </summary>
        public async void EditArbeitszeitExecute(object obj)
        {
            var arbeitszeit = obj as ArbeitszeitViewModel;
            // A null parameter or one of another type does nothing; IsArbeitszeit already disables
            // such a binding.
            if (IsBusy || arbeitszeit == null)
                return;
            IsBusy = true;

            // Imported entries cannot be changed on the device; only a message is shown.
            if (arbeitszeit.Imported)
            {
                NavigationHelper.ShowArbeitszeitImportedMessage();
            }
            else if (_cloudService.Mitarbeiter.Count == 0)
            {
                NavigationHelper.ShowKeinMitarbeiterVerfügbarMessage();
            }
            else
            {
                // Bis.HasValue tells finished entries (true) from running ones (false).
                await EditCreateArbeitszeitViewModel.CreateAsync(_navi, arbeitszeit, this, arbeitszeit.Bis.HasValue);
            }

            IsBusy = false;
        }

        RelayCommand _deleteArbeitszeit;
        public RelayCommand DeleteArbeitszeit
        {
            get { return _deleteArbeitszeit ?? (_deleteArbeitszeit = new RelayCommand(DeleteArbeitszeitExecute, IsArbeitszeit)); }
        }

        /// <summary>
        /// After confirmation; work on the Beleg counts as ended once no running entry is left.
        /// </summary>
        public void DeleteArbeitszeitExecute(object obj)
        {
            var arbeitszeit = obj as ArbeitszeitViewModel;
            if (IsBusy || arbeitszeit == null)
                return;
            IsBusy = true;

            if (arbeitszeit.Imported)
            {
                NavigationHelper.ShowArbeitszeitImportedMessage();
                // Cleared on this early return, since no confirmation will follow.
                IsBusy = false;
                return;
            }

            // This only sends the question; IsBusy is cleared right below, while the deletion runs
            // later in the callback once "Löschen" is chosen.
            ConfirmDelete("Möchten Sie diese Arbeitszeit wirklich löschen?", async () =>
            {
                await _cloudService.DeleteArbeitszeitAsync(arbeitszeit.Arbeitszeit);
                // Removed from the list only after the store call returned, so a throwing delete
                // leaves the entry listed.
                Arbeitszeiten.Remove(arbeitszeit);
                if (SelectedArbeitszeit == arbeitszeit)
                {
                    SelectedArbeitszeit = null;
                }
                OnArbeitszeitenChanged();
                // Example: two entries, one of them running; deleting the running one leaves none
                // without Bis, so InArbeit becomes false and the Beleg is saved.
                if (InArbeit && !Arbeitszeiten.Any(a => !a.Bis.HasValue))
                {
                    InArbeit = false;
                    await SaveBelegExecute();
                }
            });

            IsBusy = false;
        }

        bool IsArbeitszeit(object obj)
        {
            // A type check only, so bindings that pass anything else disable the command;
            // IsBelegzeile and IsBelegDokument work the same way.
            return obj is ArbeitszeitViewModel;
        }

        RelayCommand _addMitarbeiter;
        public RelayCommand AddMitarbeiter
        {
            get { return _addMitarbeiter ?? (_addMitarbeiter = new RelayCommand(AddMitarbeiterExecute)); }
        }

        /// <summary>
        /// The picked employees get a copy of the last work time.
        /// </summary>
        public void AddMitarbeiterExecute(object obj)
        {
            if (IsBusy)
                return;
            IsBusy = true;

            // Creating MitarbeiterListeViewModel for this Beleg is all this command does; the
            // instance is not kept.
            new MitarbeiterListeViewModel(_navi, this);

            IsBusy = false;
        }

        RelayCommand _addPartie;
        public RelayCommand AddPartie
        {
            get { return _addPartie ?? (_addPartie = new RelayCommand(AddPartieExecute)); }
        }

        public async void AddPartieExecute(object obj)
        {
            if (IsBusy)
                return;
            IsBusy = true;

            if (_cloudService.Mitarbeiter.Count == 0)
            {
                NavigationHelper.ShowKeinMitarbeiterVerfügbarMessage();
            }
            else
            {
                // Group entries, like single entries, need at least one employee.
                await CreatePartieZeitViewModel.CreateAsync(_navi, this);
            }

            IsBusy = false;
        }

        #endregion

        #region Commands Material

        RelayCommand _editBelegzeile;
        public RelayCommand EditBelegzeile
        {
            get { return _editBelegzeile ?? (_editBelegzeile = new RelayCommand(EditBelegzeileExecute, IsBelegzeile)); }
        }

        public void EditBelegzeileExecute(object obj)
        {
            var belegzeile = obj as BelegzeileViewModel;
            if (IsBusy || belegzeile == null)
                return;
            IsBusy = true;

            // Passes the existing line for editing, unlike AddDLExecute, which passes none.
            new EditCreateBelegzeileViewModel(_navi, this, belegzeile);

            IsBusy = false;
        }

        RelayCommand _addDL;
        public RelayCommand AddDL
        {
            get { return _addDL ?? (_addDL = new RelayCommand(AddDLExecute)); }
        }

        public void AddDLExecute(object obj)
        {
            if (IsBusy)
                return;
            IsBusy = true;

            // No line argument, so the view model gets no existing line to edit.
            new EditCreateBelegzeileViewModel(_navi, this);

            IsBusy = false;
        }

        RelayCommand _addTextDL;
        public RelayCommand AddTextDL
        {
            get { return _addTextDL ?? (_addTextDL = new RelayCommand(AddTextDLExecute)); }
        }

        public void AddTextDLExecute(object obj)
        {
            if (IsBusy)
                return;
            IsBusy = true;

            // The true flag is the only difference from AddDLExecute; long-text lines are left out
            // of GesamtVKN and GesamtVKB.
            new EditCreateBelegzeileViewModel(_navi, this, null, true);

            IsBusy = false;
        }

        RelayCommand _addAnfahrtKm;
        public RelayCommand AddAnfahrtKm
        {
            get { return _addAnfahrtKm ?? (_addAnfahrtKm = new RelayCommand(AddAnfahrtKmExecute)); }
        }

        /// <summary>
        /// Adds the kilometre article of the settings with the one-way driving distance as shown in
        /// the list; without a known distance the quantity stays 1 and can be edited.
        /// </summary>
        public async void AddAnfahrtKmExecute(object obj)
        {
            if (IsBusy)
                return;
            IsBusy = true;

            var nr = Settings.KilometerArtikelnummer;
            // Matched by article number; a null Artikelstamm and a missing article both end in the
            // alert.
            var artikel = _cloudService.Artikelstamm?.FirstOrDefault(a => a.Nr == nr);
            if (artikel == null)
            {
                var message = new DisplayAlertMessage
                {
                    Title = "Artikel nicht gefunden",
                    Message = "Der Kilometer-Artikel " + nr + " ist nicht im Artikelstamm vorhanden."
                };
                MessagingCenter.Send<Application, DisplayAlertMessage>(Application.Current, "ShowAlert", message);
            }
            else
            {
                var belegzeile = new BelegzeileViewModel(new Belegzeile(), this, artikel);
                // Set on the new line before AddBelegzeileAsync numbers and saves it.
                belegzeile.Typ = "A";
                if (DrivingDistance > 0)
                {
                    // Metres to kilometres with one decimal: 12340 metres give a quantity of 12.3.
                    belegzeile.Menge = Math.Round(DrivingDistance / 1000.0, 1);
                }
                // IsBusy stays set across the save, so a second tap cannot add a second kilometre
                // line meanwhile.
                await AddBelegzeileAsync(belegzeile);
            }

            IsBusy = false;
        }

        RelayCommand _deleteBelegzeile;
        public RelayCommand DeleteBelegzeile
        {
            get { return _deleteBelegzeile ?? (_deleteBelegzeile = new RelayCommand(DeleteBelegzeileExecute, IsBelegzeile)); }
        }

        /// <summary>
        /// Soft delete: the line is marked DeletedMonteur and saved; the next sync deletes it.
        /// </summary>
        public void DeleteBelegzeileExecute(object obj)
        {
            var belegzeile = obj as BelegzeileViewModel;
            if (IsBusy || belegzeile == null)
                return;
            IsBusy = true;

            // Nothing changes until the user confirms; by then IsBusy has already been cleared.
            ConfirmDelete("Möchten Sie diese Belegzeile wirklich löschen?", async () =>
            {
                // The line is marked rather than deleted and saved right away, so LoadItems leaves
                // it out even before the next sync.
                belegzeile.Belegzeile.DeletedMonteur = true;
                await _cloudService.SaveBelegzeileAsync(belegzeile.Belegzeile);
                // The save already stored the line, so its flag is cleared and SaveBelegExecute
                // does not save it again.
                belegzeile.SetChanged(false);
                Belegzeilen.Remove(belegzeile);
                if (SelectedBelegzeile == belegzeile)
                {
                    SelectedBelegzeile = null;
                }
                OnBelegzeilenChanged();
            });

            IsBusy = false;
        }

        bool IsBelegzeile(object obj)
        {
            return obj is BelegzeileViewModel;
        }

        RelayCommand _moveUpBelegzeile;
        public RelayCommand MoveUpBelegzeile
        {
            get { return _moveUpBelegzeile ?? (_moveUpBelegzeile = new RelayCommand(MoveUpBelegzeileExecute, CanMoveUpBelegzeile)); }
        }

        public async void MoveUpBelegzeileExecute(object obj)
        {
            await MoveBelegzeileAsync(obj as BelegzeileViewModel, -1);
        }

        bool CanMoveUpBelegzeile(object obj)
        {
            // Disabled for the first line and for lines that are not in this Beleg's list.
            return obj is BelegzeileViewModel belegzeile && Belegzeilen.IndexOf(belegzeile) > 0;
        }

        RelayCommand _moveDownBelegzeile;
        public RelayCommand MoveDownBelegzeile
        {
            get { return _moveDownBelegzeile ?? (_moveDownBelegzeile = new RelayCommand(MoveDownBelegzeileExecute, CanMoveDownBelegzeile)); }
        }

        public async void MoveDownBelegzeileExecute(object obj)
        {
            await MoveBelegzeileAsync(obj as BelegzeileViewModel, 1);
        }

        bool CanMoveDownBelegzeile(object obj)
        {
            // IndexOf >= 0 excludes lines from another list; the last line cannot move down.
            return obj is BelegzeileViewModel belegzeile && Belegzeilen.IndexOf(belegzeile) >= 0 && Belegzeilen.IndexOf(belegzeile) < Belegzeilen.Count - 1;
        }

        /// <summary>
        /// Moves the line one place and renumbers all lines 1..n, since stored numbers may repeat
        /// (e.g. all 0); the renumbered lines are saved right away.
        /// </summary>
        private async Task MoveBelegzeileAsync(BelegzeileViewModel belegzeile, int schritt)
        {
            if (IsBusy || belegzeile == null)
                return;
            var von = Belegzeilen.IndexOf(belegzeile);
            var nach = von + schritt;
            // Moves past either end and unknown lines are ignored without touching IsBusy.
            if (von < 0 || nach < 0 || nach >= Belegzeilen.Count)
                return;
            IsBusy = true;

            // Move raises a single move notification, so the list shows the shift without a
            // reload.
            Belegzeilen.Move(von, nach);
            // Example: three lines all numbered 0; moving the third up gives order A, C, B with
            // numbers 1, 2, 3, and all three are marked. Only lines whose number differs are
            // marked, so in a list already numbered 1..n only the two swapped lines are.
            for (int i = 0; i < Belegzeilen.Count; i++)
            {
                if (Belegzeilen[i].Belegzeile.Sortiernummer != i + 1)
                {
                    Belegzeilen[i].Belegzeile.Sortiernummer = i + 1;
                    Belegzeilen[i].SetChanged(true);
                }
            }
            // Keeps the moved line selected after the move.
            SelectedBelegzeile = belegzeile;
            // Both commands are re-evaluated, since the positions of the line and its neighbour
            // changed.
            MoveUpBelegzeile.RaiseCanExecuteChanged();
            MoveDownBelegzeile.RaiseCanExecuteChanged();
            // Saves the renumbered lines together with any other pending change of the Beleg.
            await SaveBelegExecute();

            IsBusy = false;
        }

        #endregion

        #region Commands Anhänge

        RelayCommand _takeFoto;
        public RelayCommand TakeFoto
        {
            get { return _takeFoto ?? (_takeFoto = new RelayCommand(TakeFotoExecute)); }
        }

        public void TakeFotoExecute(object obj)
        {
            // Without a camera the factory returns null, which AddFoto treats like a cancelled
            // capture, so nothing happens.
            AddFoto(() => CrossMedia.Current.IsCameraAvailable ? CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()) : Task.FromResult<MediaFile>(null));
        }

        RelayCommand _selectFoto;
        public RelayCommand SelectFoto
        {
            get { return _selectFoto ?? (_selectFoto = new RelayCommand(SelectFotoExecute)); }
        }

        public void SelectFotoExecute(object obj)
        {
            // Gallery pick; a cancelled pick returns null in the same way.
            AddFoto(() => CrossMedia.Current.PickPhotoAsync());
        }

        /// <summary>
        /// The photo from the camera or the gallery becomes an attachment; null means cancelled.
        /// </summary>
        private async void AddFoto(Func<Task<MediaFile>> foto)
        {
            if (IsBusy)
                return;
            IsBusy = true;

            try
            {
                // Initialize runs before each capture or pick, ahead of the factory call.
                await CrossMedia.Current.Initialize();
                var datei = await foto();
                if (datei != null)
                {
                    // The stream is disposed once AddBelegDokumentAsync has copied it; the capture
                    // date is the device's local time.
                    using (var stream = datei.GetStream())
                    {
                        await AddBelegDokumentAsync(datei.Path, stream, DateTime.Now);
                    }
                }
            }
            catch (Exception e)
            {
                // As an async void method this cannot pass errors to the command, so every
                // failure, including a file write error rethrown by AddBelegDokumentAsync, ends in
                // this message.
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e);
            }

            // Reached after success, cancel and error alike.
            IsBusy = false;
        }

        RelayCommand _selectDoc;
        public RelayCommand SelectDoc
        {
            get { return _selectDoc ?? (_selectDoc = new RelayCommand(SelectDocExecute)); }
        }

        /// <summary>
        /// Any file; it gets no capture date, so the list shows its file name.
        /// </summary>
        public async void SelectDocExecute(object obj)
        {
            if (IsBusy)
                return;
            IsBusy = true;

            try
            {
                // Null when the user cancels, and then nothing is added.
                var datei = await Xamarin.Essentials.FilePicker.PickAsync();
                if (datei != null)
                {
                    using (var stream = await datei.OpenReadAsync())
                    {
                        await AddBelegDokumentAsync(datei.FileName, stream, null);
                    }
                }
            }
            catch (Exception e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e);
            }

            IsBusy = false;
        }

        /// <summary>
        /// The file is stored under the document's id (StorageHelper), so the record is inserted
        /// first, which gives it its id; if the file cannot be written the record is deleted again.
        /// </summary>
        private async Task AddBelegDokumentAsync(string dateiname, System.IO.Stream inhalt, DateTime? aufnahmedatum)
        {
            // Without Benutzer both the user and Mandant ids stay null. Type example: "scan.pdf"
            // gives "PDF", and a name without an extension gives an empty type.
            var dokument = new BelegDokument
            {
                BelegId = Id,
                BenutzerId = _cloudService.Benutzer?.Id,
                MandantId = _cloudService.Benutzer?.MandantId,
                Aufnahmedatum = aufnahmedatum,
                Filename = System.IO.Path.GetFileName(dateiname),
                Type = System.IO.Path.GetExtension(dateiname).TrimStart('.').ToUpperInvariant()
            };

            // The store gives the record its id here, and the file path below is built from it.
            await _cloudService.SaveBelegDokumentAsync(dokument);
            // Without an id there is no path to write to, so the file is dropped and nothing is
            // added to Bilder.
            if (dokument.Id == null)
            {
                return;
            }

            try
            {
                IFolder localStorage = FileSystem.Current.LocalStorage;
                // The folder must exist before a file inside it can be created; OpenIfExists makes
                // repeated calls harmless.
                await localStorage.CreateFolderAsync("BelegDokument", CreationCollisionOption.OpenIfExists);
                // ReplaceExisting overwrites any leftover file under the same document path.
                IFile datei = await localStorage.CreateFileAsync(System.IO.Path.Combine(localStorage.Path, StorageHelper.GetLocalBelegDokumentPath(dokument)), CreationCollisionOption.ReplaceExisting);
                using (var stream = await datei.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                {
                    // Copies from the stream's current position; both callers pass freshly opened
                    // streams.
                    await inhalt.CopyToAsync(stream);
                }
            }
            catch (Exception)
            {
                // Removes the record again so that no attachment is left without its file, then
                // rethrows to the caller's error message.
                await _cloudService.DeleteBelegDokumentAsync(dokument);
                throw;
            }

            // Thumbnail and preview are made from the written file, so the copy above has to
            // finish first.
            await ImageHelper.CreateThumbnailAsync(StorageHelper.GetShortLocalBelegDokumentPath(dokument));
            await ImageHelper.CreatePreviewAsync(StorageHelper.GetShortLocalBelegDokumentPath(dokument));

            // Added last, so the list only gets attachments that passed every step above.
            Bilder.Add(new BelegDokumentViewModel(dokument, this));
            OnPropertyChanged(nameof(Bilder));
        }

        RelayCommand _viewFoto;
        public RelayCommand ViewFoto
        {
            get { return _viewFoto ?? (_viewFoto = new RelayCommand(ViewFotoExecute, IsBelegDokument)); }
        }

        /// <summary>
        /// Images open in the app as their preview; other files in the app the device has for them.
        /// </summary>
        public async void ViewFotoExecute(object obj)
        {
            var dokument = obj as BelegDokumentViewModel;
            if (IsBusy || dokument == null)
                return;
            IsBusy = true;

            try
            {
                // Decided by the file name, not by the stored Type.
                if (StorageHelper.IsImageFile(dokument.Filename))
                {
                    // Pushed on this Beleg's navigation; the image source comes from the document
                    // view model.
                    await _navi.PushAsync(new Views.FotoPage(dokument.ImageSource));
                }
                else
                {
                    // The same path AddBelegDokumentAsync wrote to: the local storage root plus
                    // the document's relative path.
                    var pfad = System.IO.Path.Combine(FileSystem.Current.LocalStorage.Path, StorageHelper.GetLocalBelegDokumentPath(dokument.BelegDokument));
                    await Xamarin.Essentials.Launcher.OpenAsync(new Xamarin.Essentials.OpenFileRequest(dokument.Filename, new Xamarin.Essentials.ReadOnlyFile(pfad)));
                }
            }
            catch (Exception e)
            {
                // A missing file and a type that no app can open both end in this message.
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_OPENFILE, e);
            }

            IsBusy = false;
        }

        RelayCommand _editFoto;
        public RelayCommand EditFoto
        {
            // Same execute as ViewFoto, so editing an attachment opens it.
            get { return _editFoto ?? (_editFoto = new RelayCommand(ViewFotoExecute, IsBelegDokument)); }
        }

        RelayCommand _deleteFoto;
        public RelayCommand DeleteFoto
        {
            get { return _deleteFoto ?? (_deleteFoto = new RelayCommand(DeleteFotoExecute, IsBelegDokument)); }
        }

        /// <summary>
        /// After confirmation; deleting the record also deletes the local file.
        /// </summary>
        public void DeleteFotoExecute(object obj)
        {
            var dokument = obj as BelegDokumentViewModel;
            if (IsBusy || dokument == null)
                return;
            IsBusy = true;

            ConfirmDelete("Möchten Sie diesen Anhang wirklich löschen?", async () =>
            {
                // Deleted in the store first; the list entry is removed only afterwards.
                await _cloudService.DeleteBelegDokumentAsync(dokument.BelegDokument);
                Bilder.Remove(dokument);
                if (SelectedFoto == dokument)
                {
                    SelectedFoto = null;
                }
                OnPropertyChanged(nameof(Bilder));
            });

            IsBusy = false;
        }

        /// <summary>
        /// Asks before deleting; the deletion runs only on "Löschen".
        /// </summary>
        private static void ConfirmDelete(string frage, Func<Task> loeschen)
        {
            // App shows both buttons because Accept is set, and passes true only for the Accept
            // button.
            var message = new DisplayAlertMessage
            {
                Title = "Löschen",
                Message = frage,
                Accept = "Löschen",
                Cancel = "Nicht löschen"
            };
            // The handler is async void: the caller does not wait for it, and the command's IsBusy
            // is already cleared when it runs.
            message.OnCompleted += async (accept) =>
            {
                if (accept)
                {
                    await loeschen();
                }
            };
            MessagingCenter.Send<Application, DisplayAlertMessage>(Application.Current, "ShowAlert", message);
        }

        bool IsBelegDokument(object obj)
        {
            return obj is BelegDokumentViewModel;
        }

        #endregion
    }
}

/*
 * Wraps one Kunde record so its fields can be bound and edited, writing each change straight
 * through to the wrapped object. Every settable property follows the same steps: compare with the
 * stored value, write it, raise the change notification for that property, then call
 * SetChanged(true). Id, PLZOrt and SearchString are read-only, and the last two are computed from
 * the record each time they are read.
 */
using System;

namespace peltanix
{
    public class KundeViewModel : ModelBase
    {
        /// <summary>
        /// The wrapped record; it is not null-checked, so a null Kunde makes every getter throw
        /// NullReferenceException.
        /// </summary>
        private Kunde _kunde;
        public KundeViewModel(Kunde kunde)
        {
            _kunde = kunde;
            // Clears the changed flag so a freshly wrapped record starts unmarked; only the
            // setters below set it again.
            SetChanged(false);
        }

        public string Id { get { return _kunde.Id; } }
        /// <summary>
        /// Writing only when the value differs keeps repeated assignments of the same value from
        /// raising notifications or marking the record changed; string != compares by content, so
        /// "Wien" over "Wien" does nothing.
        /// </summary>
        public int Nr { get { return _kunde.Nr; } set { if (_kunde.Nr != value) { _kunde.Nr = value; OnPropertyChanged(); SetChanged(true); } } }
        public string UID { get { return _kunde.UID; } set { if (_kunde.UID != value) { _kunde.UID = value; OnPropertyChanged(); SetChanged(true); } } }
        public string Kommentar { get { return _kunde.Kommentar; } set { if (_kunde.Kommentar != value) { _kunde.Kommentar = value; OnPropertyChanged(); SetChanged(true); } } }
        public string Titel { get { return _kunde.Titel; } set { if (_kunde.Titel != value) { _kunde.Titel = value; OnPropertyChanged(); SetChanged(true); } } }
        public string Name1 { get { return _kunde.Name1; } set { if (_kunde.Name1 != value) { _kunde.Name1 = value; OnPropertyChanged(); SetChanged(true); } } }
        public string Name2 { get { return _kunde.Name2; } set { if (_kunde.Name2 != value) { _kunde.Name2 = value; OnPropertyChanged(); SetChanged(true); } } }
        public string Name3 { get { return _kunde.Name3; } set { if (_kunde.Name3 != value) { _kunde.Name3 = value; OnPropertyChanged(); SetChanged(true); } } }
        public string Name4 { get { return _kunde.Name4; } set { if (_kunde.Name4 != value) { _kunde.Name4 = value; OnPropertyChanged(); SetChanged(true); } } }
        public string Adr1 { get { return _kunde.Adr1; } set { if (_kunde.Adr1 != value) { _kunde.Adr1 = value; OnPropertyChanged(); SetChanged(true); } } }
        public string Adr2 { get { return _kunde.Adr2; } set { if (_kunde.Adr2 != value) { _kunde.Adr2 = value; OnPropertyChanged(); SetChanged(true); } } }
        public string PLZ { get { return _kunde.PLZ; } set { if (_kunde.PLZ != value) { _kunde.PLZ = value; OnPropertyChanged(); SetChanged(true); } } }
        public string Ort { get { return _kunde.Ort; } set { if (_kunde.Ort != value) { _kunde.Ort = value; OnPropertyChanged(); SetChanged(true); } } }
        /// <summary>
        /// C# string concatenation treats null as empty, so PLZ "8010" with Ort "Graz" gives "8010
        /// Graz", and a null PLZ gives " Graz".
        /// </summary>
        public string PLZOrt { get { return _kunde.PLZ + " " + _kunde.Ort; } }
        public string Bundesland { get { return _kunde.Bundesland; } set { if (_kunde.Bundesland != value) { _kunde.Bundesland = value; OnPropertyChanged(); SetChanged(true); } } }
        public string Staat { get { return _kunde.Staat; } set { if (_kunde.Staat != value) { _kunde.Staat = value; OnPropertyChanged(); SetChanged(true); } } }
        public string Telefon1 { get { return _kunde.Telefon1; } set { if (_kunde.Telefon1 != value) { _kunde.Telefon1 = value; OnPropertyChanged(); SetChanged(true); } } }
        public string Telefon2 { get { return _kunde.Telefon2; } set { if (_kunde.Telefon2 != value) { _kunde.Telefon2 = value; OnPropertyChanged(); SetChanged(true); } } }
        public string Telefon3 { get { return _kunde.Telefon3; } set { if (_kunde.Telefon3 != value) { _kunde.Telefon3 = value; OnPropertyChanged(); SetChanged(true); } } }
        public string Fax { get { return _kunde.Fax; } set { if (_kunde.Fax != value) { _kunde.Fax = value; OnPropertyChanged(); SetChanged(true); } } }
        public string Mail1 { get { return _kunde.Mail1; } set { if (_kunde.Mail1 != value) { _kunde.Mail1 = value; OnPropertyChanged(); SetChanged(true); } } }
        public string Mail2 { get { return _kunde.Mail2; } set { if (_kunde.Mail2 != value) { _kunde.Mail2 = value; OnPropertyChanged(); SetChanged(true); } } }
        public string Web { get { return _kunde.Web; } set { if (_kunde.Web != value) { _kunde.Web = value; OnPropertyChanged(); SetChanged(true); } } }
        /// <summary>
        /// Lower-cased key used by the list filter, built from the number, name and address fields
        /// with no separators, so a search can match across field boundaries: Nr 42 with Name1
        /// "Maier" yields "42maier…" and "42mai" matches. Null fields add nothing, and comment,
        /// UID, phone and mail fields are not searchable.
        /// </summary>
        public string SearchString { get { return (_kunde.Nr.ToString() + _kunde.Titel + _kunde.Name1 + _kunde.Name2 + _kunde.Name3 + _kunde.Name4 + _kunde.Adr1 + _kunde.Adr2 + _kunde.PLZ + _kunde.Ort + _kunde.Bundesland + _kunde.Staat).ToLower(); } }
    }
}

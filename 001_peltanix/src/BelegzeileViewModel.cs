/*
 * Wraps one Belegzeile record for binding: each property reads or writes the record directly and
 * raises its own change notification. The price setters keep net and gross in step at a ratio of
 * 1.2 and derive Faktor1 from the net price and EP. They also notify the parent BelegViewModel so
 * that its GesamtVKN and GesamtVKB refresh. Line sums multiply material plus labour price by
 * Menge. Setters that change a value call SetChanged(true), and both constructors end with
 * SetChanged(false) after any setter calls they made.
 */
using System;
using peltanix.Views;
using peltanix.Views.Handy;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace peltanix
{
    public class BelegzeileViewModel : ViewModelBase
    {
        #region private

        /// <summary>
        /// Replacing this record through the Belegzeile property raises only the Belegzeile
        /// notification, not those of the properties that read from it.
        /// </summary>
        private Belegzeile _belegzeile;
        /// <summary>
        /// HatPreise and the quantity and price setters dereference this, so it must be non-null
        /// once any of them is used.
        /// </summary>
        private BelegViewModel _parent;
        private RelayCommand _incrementMenge;
        private RelayCommand _decrementMenge;
        #endregion

        /// <summary>
        /// Wraps an existing record without changing its values; parent may be null only as long as
        /// no member that reads Parent is used.
        /// </summary>
        public BelegzeileViewModel(Belegzeile belegzeile, BelegViewModel parent)
        {
            _belegzeile = belegzeile;
            _parent = parent;

            this.SetChanged(false, ".ctor");
        }

        /// <summary>
        /// Fills the record from article a through the public setters, so derived fields and
        /// notifications are produced as if the values had been entered. a must be non-null, and
        /// parent must be non-null because the Menge and price setters call Parent.
        /// </summary>
        public BelegzeileViewModel(Belegzeile belegzeile, BelegViewModel parent, Artikel a)
        {
            _belegzeile = belegzeile;
            _parent = parent;
            ArtikelId = a.Id;
            Artikelnummer = a.Nr;
            Einheit = a.Einheit;
            VKNListe = a.VKN;
            // VKN comes before VKB. The VKN setter first sets VKB to round(a.VKN × 1.2). If a.VKB
            // differs from that, the VKB setter then recomputes VKN as round(a.VKB / 1.2, 2).
            // Example: VKN 10 and VKB 11.90 leave VKN 9.92 and VKB 11.90.
            VKN = a.VKN;
            VKB = a.VKB;
            // EP is set after the prices, so its setter computes Faktor1 from the final VKN; the
            // price setters above still used the record's previous EP.
            EP = a.EP;
            Zuschlag = a.Zuschlag;
            LohnEP = a.LohnEP;
            LohnVKN = a.LohnVKN;
            LohnVKB = a.LohnVKB;
            Bezeichnung = a.Bezeichnung1;
            // A non-empty second description is appended after a line break; BezeichnungView
            // flattens it back to one line.
            if (!string.IsNullOrEmpty(a.Bezeichnung2))
            {
                Bezeichnung = Bezeichnung + "\n" + a.Bezeichnung2;
            }
            // Takes effect only if the record's quantity is not already 1; otherwise the setter
            // does nothing.
            Menge = 1;

            // Comes after all setter calls, each of which passed true to SetChanged, so the last
            // call made here passes false.
            this.SetChanged(false, ".ctor");
        }

        public Belegzeile Belegzeile
        {
            get
            {
                return _belegzeile;
            }
            set
            {
                if (_belegzeile != value)
                {
                    _belegzeile = value;
                    OnPropertyChanged("Belegzeile");
                }
            }
        }

        public BelegViewModel Parent
        {
            get { return _parent; }
        }


        public bool IstLangtext
        {
            get
            {
                // A Typ of exactly "T" marks a text-only line; the string comparison is ordinal
                // and case-sensitive.
                return _belegzeile.Typ == @"T";
            }
        }

        public bool HatPreise
        {
            get
            {
                // Text lines never show prices, and no line shows prices while the parent's
                // KeinePreise is set.
                return _belegzeile.Typ != @"T" && !Parent.KeinePreise;
            }
        }


        public string Id
        {
            get
            {
                return _belegzeile.Id;
            }
        }

        public string BelegId
        {
            get
            {
                return _belegzeile.BelegId;
            }
            set
            {
                if (_belegzeile.BelegId != value)
                {
                    _belegzeile.BelegId = value;
                    OnPropertyChanged("BelegId");
                    this.SetChanged(true, "BelegId");
                }
            }
        }

        public string ArtikelId
        {
            get
            {
                return _belegzeile.ArtikelId;
            }
            set
            {
                if (_belegzeile.ArtikelId != value)
                {
                    _belegzeile.ArtikelId = value;
                    OnPropertyChanged("ArtikelId");
                    this.SetChanged(true, "ArtikelId");
                }
            }
        }

        public string Artikelnummer
        {
            get
            {
                return _belegzeile.Artikelnummer;
            }
            set
            {
                if (_belegzeile.Artikelnummer != value)
                {
                    _belegzeile.Artikelnummer = value;
                    OnPropertyChanged("Artikelnummer");
                    this.SetChanged(true, "Artikelnummer");
                }
            }
        }

        public double Menge
        {
            get
            {
                return _belegzeile.Menge;
            }
            set
            {
                if (_belegzeile.Menge != value)
                {
                    _belegzeile.Menge = value;
                    OnPropertyChanged("Menge");
                    // The line sums are Gesamt × Menge and so change with the quantity; the line's
                    // own GesamtVKN and GesamtVKB do not, and are not raised here.
                    OnPropertyChanged("ZeilensummeVKB");
                    OnPropertyChanged("ZeilensummeVKN");
                    // The parent's totals depend on every line's quantity, so they have to be
                    // refreshed here as well.
                    Parent.OnPropertyChanged("GesamtVKN");
                    Parent.OnPropertyChanged("GesamtVKB");
                    this.SetChanged(true, "Menge");
                }
            }
        }

        public string Einheit
        {
            get
            {
                return _belegzeile.Einheit;
            }
            set
            {
                if (_belegzeile.Einheit != value)
                {
                    _belegzeile.Einheit = value;
                    OnPropertyChanged("Einheit");
                    this.SetChanged(true, "Einheit");
                }
            }
        }

        public double VKNListe
        {
            get
            {
                return _belegzeile.VKNListe;
            }
            set
            {
                if (_belegzeile.VKNListe != value)
                {
                    _belegzeile.VKNListe = value;
                    OnPropertyChanged("VKNListe");
                    this.SetChanged(true, "VKNListe");
                }
            }
        }

        public double Rabatt
        {
            get
            {
                return _belegzeile.Rabatt;
            }
            set
            {
                if (_belegzeile.Rabatt != value)
                {
                    _belegzeile.Rabatt = value;
                    OnPropertyChanged("Rabatt");
                    this.SetChanged(true, "Rabatt");
                }
            }
        }

        public double VKN
        {
            get
            {
                // Reads are rounded to 2 decimals, while the record can hold more digits, for
                // example from VKN = EP × Faktor1 in the Faktor1 setter.
                return Math.Round(_belegzeile.VKN, 2);
            }
            set
            {
                // Compares against the unrounded stored value, so writing back the rounded value
                // shown can still count as a change.
                if (_belegzeile.VKN != value)
                {
                    _belegzeile.VKN = value;
                    // Gross follows net at 1.2, rounded to cents. Faktor1 becomes net divided by
                    // EP, rounded to 4 places, and stays unchanged when EP is 0. Example: VKN 10
                    // and EP 8 give VKB 12.00 and Faktor1 1.25.
                    _belegzeile.VKB = Math.Round(value * 1.2, 2);
                    if (EP != 0)
                    {
                        _belegzeile.Faktor1 = Math.Round(value / EP, 4);
                    }
                    OnPropertyChanged("VKN");
                    OnPropertyChanged("VKB");
                    OnPropertyChanged("Faktor1");
                    OnPropertyChanged("ZeilensummeVKN");
                    OnPropertyChanged("ZeilensummeVKB");
                    // GesamtVKN, GesamtVKB and both line sums read VKN and VKB, so all of them are
                    // raised on this line as well as on the parent.
                    OnPropertyChanged("GesamtVKB");
                    OnPropertyChanged("GesamtVKN");
                    this.SetChanged(true, "VKN");
                    Parent.OnPropertyChanged("GesamtVKN");
                    Parent.OnPropertyChanged("GesamtVKB");

                }
            }
        }

        public double VKB
        {
            get
            {
                return Math.Round(_belegzeile.VKB, 2);
            }
            set
            {
                if (_belegzeile.VKB != value)
                {
                    _belegzeile.VKB = value;
                    // This is the reverse of the net setter. Example: gross 12.00 gives net 10.00.
                    // Faktor1 and the totals are refreshed as there.
                    _belegzeile.VKN = Math.Round(value / 1.2, 2);
                    if (EP != 0)
                    {
                        _belegzeile.Faktor1 = Math.Round(_belegzeile.VKN / EP, 4);
                    }
                    OnPropertyChanged("VKB");
                    OnPropertyChanged("VKN");
                    OnPropertyChanged("Faktor1");
                    OnPropertyChanged("ZeilensummeVKN");
                    OnPropertyChanged("ZeilensummeVKB");
                    OnPropertyChanged("GesamtVKB");
                    OnPropertyChanged("GesamtVKN");
                    Parent.OnPropertyChanged("GesamtVKN");
                    Parent.OnPropertyChanged("GesamtVKB");
                    this.SetChanged(true, "VKB");
                }
            }
        }

        public double EP
        {
            get
            {
                return _belegzeile.EP;
            }
            set
            {
                if (_belegzeile.EP != value)
                {
                    _belegzeile.EP = value;
                    // As in the net setter, EP = 0 leaves the factor as it was, which avoids
                    // dividing by zero. The net price is read through the rounded VKN getter.
                    if (value != 0)
                    {
                        // This factor is not rounded. Example: VKN 10 and EP 3 give Faktor1
                        // 3.333…. EP changes only the factor, not the prices, so neither line sums
                        // nor parent totals are raised.
                        _belegzeile.Faktor1 = VKN / value;
                    }
                    OnPropertyChanged("EP");
                    OnPropertyChanged("Faktor1");
                    this.SetChanged(true, "EP");
                }
            }
        }

        public double Faktor1
        {
            get
            {
                return _belegzeile.Faktor1;
            }
            set
            {
                if (_belegzeile.Faktor1 != value)
                {
                    _belegzeile.Faktor1 = value;
                    // The factor is stored first and then applied to EP through the VKN setter.
                    // When the net price actually changes and EP is not 0, that setter overwrites
                    // Faktor1 with VKN / EP rounded to 4 places. Example: EP 8 and Faktor1 1.5
                    // give VKN 12.00, VKB 14.40 and Faktor1 1.5 again.
                    VKN = EP * value;
                    OnPropertyChanged("Faktor1");
                    this.SetChanged(true, "Faktor1");
                }
            }
        }

        public double Zuschlag
        {
            get
            {
                return _belegzeile.Zuschlag;
            }
            set
            {
                if (_belegzeile.Zuschlag != value)
                {
                    _belegzeile.Zuschlag = value;
                    OnPropertyChanged("Zuschlag");
                    this.SetChanged(true, "Zuschlag");
                }
            }
        }

        public double LohnEP
        {
            get
            {
                return _belegzeile.LohnEP;
            }
            set
            {
                if (_belegzeile.LohnEP != value)
                {
                    _belegzeile.LohnEP = value;
                    OnPropertyChanged("LohnEP");
                    this.SetChanged(true, "LohnEP");
                }
            }
        }

        public double LohnFaktor1
        {
            get
            {
                return _belegzeile.LohnFaktor1;
            }
            set
            {
                if (_belegzeile.LohnFaktor1 != value)
                {
                    _belegzeile.LohnFaktor1 = value;
                    OnPropertyChanged("LohnFaktor1");
                    this.SetChanged(true, "LohnFaktor1");
                }
            }
        }

        public double LohnVKN
        {
            get
            {
                return _belegzeile.LohnVKN;
            }
            set
            {
                if (_belegzeile.LohnVKN != value)
                {
                    _belegzeile.LohnVKN = value;
                    // Mirrors the VKN setter for the labour price: gross at 1.2 rounded to cents,
                    // and LohnFaktor1 as LohnVKN / LohnEP rounded to 4 places, left as it was when
                    // LohnEP is 0.
                    _belegzeile.LohnVKB = Math.Round(value * 1.2, 2);
                    if (LohnEP != 0)
                    {
                        _belegzeile.LohnFaktor1 = Math.Round(value / LohnEP, 4);
                    }
                    OnPropertyChanged("LohnVKN");
                    OnPropertyChanged("LohnVKB");
                    OnPropertyChanged("GesamtVKB");
                    OnPropertyChanged("GesamtVKN");
                    OnPropertyChanged("ZeilensummeVKN");
                    OnPropertyChanged("ZeilensummeVKB");
                    Parent.OnPropertyChanged("GesamtVKN");
                    Parent.OnPropertyChanged("GesamtVKB");
                    this.SetChanged(true, "LohnVKN");
                }
            }
        }

        public double LohnVKB
        {
            get
            {
                return _belegzeile.LohnVKB;
            }
            set
            {
                if (_belegzeile.LohnVKB != value)
                {
                    _belegzeile.LohnVKB = value;
                    OnPropertyChanged("LohnVKB");
                    this.SetChanged(true, "LohnVKB");
                }
            }
        }

        public string Bezeichnung
        {
            get
            {
                return _belegzeile.Bezeichnung;
            }
            set
            {
                if (_belegzeile.Bezeichnung != value)
                {
                    _belegzeile.Bezeichnung = value;
                    OnPropertyChanged("Bezeichnung");
                    // BezeichnungView is derived from this text, so it is raised too.
                    OnPropertyChanged("BezeichnungView");
                    this.SetChanged(true, "Bezeichnung");
                }
            }
        }

        public string BezeichnungView
        {
            get
            {
                // Each \n and each \r becomes a space, so a \r\n break turns into two spaces; a
                // null description stays null.
                return _belegzeile.Bezeichnung?.Replace("\n", " ").Replace("\r", " ");
            }
        }

        public string Typ
        {
            get
            {
                return _belegzeile.Typ;
            }
            set
            {
                if (_belegzeile.Typ != value)
                {
                    _belegzeile.Typ = value;
                    OnPropertyChanged("Typ");
                    this.SetChanged(true, "Typ");
                }
            }
        }



        public double ZeilensummeVKN
        {
            get
            {
                // Material plus labour net price, times quantity, rounded to cents. Example: VKN
                // 10, LohnVKN 5 and Menge 3 give 45.00.
                return Math.Round(GesamtVKN * Menge, 2);
            }
        }

        public double ZeilensummeVKB
        {
            get
            {
                // The same with gross prices: VKB 12, LohnVKB 6 and Menge 3 give 54.00.
                return Math.Round(GesamtVKB * Menge, 2);
            }
        }


        public double GesamtVKB
        {
            get
            {
                // Per unit, not multiplied by Menge; VKB is rounded to cents by its getter, while
                // LohnVKB is read as stored.
                return VKB + LohnVKB;
            }
        }

        public double GesamtVKN
        {
            get
            {
                return VKN + LohnVKN;
            }
        }

        public RelayCommand IncrementMenge
        {
            get
            {
                // Created on first access and reused afterwards, so bindings always receive the
                // same command instance.
                return _incrementMenge ?? (_incrementMenge = new RelayCommand(IncrementMengeExecute));
            }
        }

        public void IncrementMengeExecute(object obj)
        {
            // Does nothing while IsBusy is set. Otherwise steps the quantity by exactly 1 through
            // the Menge setter, which refreshes the line sums and the parent totals.
            if (IsBusy)
                return;
            IsBusy = true;
            Menge++;
            IsBusy = false;
        }

        public RelayCommand DecrementMenge
        {
            get
            {
                return _decrementMenge ?? (_decrementMenge = new RelayCommand(DecrementMengeExecute));
            }
        }

        public void DecrementMengeExecute(object obj)
        {
            if (IsBusy)
                return;
            IsBusy = true;
            // Same as IncrementMengeExecute, but subtracts 1.
            Menge--;
            IsBusy = false;
        }
    }
}

/*
 * Wraps a Geschaeftsfall for binding. Each editable property reads and writes the wrapped object
 * directly, and raises a notification and sets the changed flag only when the new value differs.
 * The Geschaeftsfall setter swaps the wrapped object without any notification.
 */
using System;

namespace peltanix
{
    public class GeschaeftsfallModel : ModelBase
    {
        Geschaeftsfall _geschaeftsfall;

        public GeschaeftsfallModel(Geschaeftsfall geschaeftsfall)
        {
            _geschaeftsfall = geschaeftsfall;
        }

        public Geschaeftsfall Geschaeftsfall
        {
            get { return _geschaeftsfall; }
            set { _geschaeftsfall = value; }
        }

        /// <summary>
        /// Exposed read-only; the list page hands ExternId, not Id, to its callers.
        /// </summary>
        public string Id
        {
            get { return _geschaeftsfall.Id; }
        }

        public string ExternId
        {
            get
            {
                return _geschaeftsfall.ExternId;
            }

            set
            {
                // Comparing first keeps a binding that writes back the same value from marking the
                // model as changed.
                if (_geschaeftsfall.ExternId != value)
                {
                    _geschaeftsfall.ExternId = value;
                    OnPropertyChanged("ExternId");
                    SetChanged(true);
                }
            }
        }

        public string Bezeichnung
        {
            get
            {
                return _geschaeftsfall.Bezeichnung;
            }

            set
            {
                if (_geschaeftsfall.Bezeichnung != value)
                {
                    _geschaeftsfall.Bezeichnung = value;
                    OnPropertyChanged("Bezeichnung");
                    SetChanged(true);
                }
            }
        }

        public string Betreff
        {
            get
            {
                return _geschaeftsfall.Betreff;
            }

            set
            {
                if (_geschaeftsfall.Betreff != value)
                {
                    _geschaeftsfall.Betreff = value;
                    OnPropertyChanged("Betreff");
                    SetChanged(true);
                }
            }
        }

        public DateTime? Datum
        {
            get
            {
                return _geschaeftsfall.Datum;
            }

            set
            {
                // For the nullable date, != treats two nulls as equal, and a null against a value
                // as a change.
                if (_geschaeftsfall.Datum != value)
                {
                    _geschaeftsfall.Datum = value;
                    OnPropertyChanged("Datum");
                    SetChanged(true);
                }
            }
        }

        public string GueltigFuer
        {
            get
            {
                return _geschaeftsfall.GueltigFuer;
            }

            set
            {
                if (_geschaeftsfall.GueltigFuer != value)
                {
                    _geschaeftsfall.GueltigFuer = value;
                    OnPropertyChanged("GueltigFuer");
                    SetChanged(true);
                }
            }
        }
    }
}

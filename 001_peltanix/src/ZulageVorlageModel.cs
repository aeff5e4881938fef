/*
 * Wraps a ZulageVorlage so its fields can be bound and edited. Most setters write through to the
 * wrapped object and, only when the value differs, raise a property change and call SetChanged.
 * StundenMenge is held only here and feeds Menge: it overwrites Menge while Menge still equals the
 * previous hour amount. Selecting or deselecting also copies it into the wrapped Menge.
 */
using MvvmHelpers;
using System.Xml.Serialization;

namespace peltanix
{
    public class ZulageVorlageModel : ModelBase
    {
        ZulageVorlage _zulageVorlage;
        double _stundenMenge;
        bool _selected;
        /// <summary>
        /// Called with false and a caller tag, unlike the setters, which call SetChanged() without
        /// arguments after a real change.
        /// </summary>
        public ZulageVorlageModel(ZulageVorlage zulagevorlage)
        {
            _zulageVorlage = zulagevorlage;
            SetChanged(false, ".ctor");
        }

        public string Id
        {
            get
            {
                return _zulageVorlage.Id;
            }
            set
            {
                if (_zulageVorlage.Id != value)
                {
                    _zulageVorlage.Id = value;
                    OnPropertyChanged();
                    SetChanged();
                }
            }
        }

        public string TaetigkeitVorlageId
        {
            get
            {
                return _zulageVorlage.TaetigkeitVorlageId;
            }
            set
            {
                if (_zulageVorlage.TaetigkeitVorlageId != value)
                {
                    _zulageVorlage.TaetigkeitVorlageId = value;
                    OnPropertyChanged();
                    SetChanged();
                }
            }
        }

        public string Typ
        {
            get
            {
                return _zulageVorlage.Typ;
            }
            set
            {
                if (_zulageVorlage.Typ != value)
                {
                    _zulageVorlage.Typ = value;
                    OnPropertyChanged();
                    SetChanged();
                }
            }
        }

        public string Berechnungstyp
        {
            get
            {
                return _zulageVorlage.Berechnungstyp;
            }
            set
            {
                if (_zulageVorlage.Berechnungstyp != value)
                {
                    _zulageVorlage.Berechnungstyp = value;
                    OnPropertyChanged();
                    SetChanged();
                }
            }
        }

        public double Menge
        {
            get
            {
                return _zulageVorlage.Menge;
            }
            set
            {
                if (_zulageVorlage.Menge != value)
                {
                    _zulageVorlage.Menge = value;
                    OnPropertyChanged();
                    SetChanged();
                }
            }
        }

        public double StundenMenge
        {
            get
            {
                return _stundenMenge;
            }
            set
            {
                // Menge follows the hour amount only while the two still match. Example: with both
                // at 0, setting 3.5 makes Menge 3.5; after Menge is set to 2 by hand, setting
                // StundenMenge to 4 leaves Menge at 2.
                if(this.Menge == _stundenMenge)
                    this.Menge = value;

                _stundenMenge = value;
                
                // Both notifications fire on every assignment, even when nothing changed.
                OnPropertyChanged(nameof(StundenMenge));
                OnPropertyChanged(nameof(Menge));
            }
        }

        public string Bezeichnung
        {
            get
            {
                return _zulageVorlage.Bezeichnung;
            }
            set
            {
                if (_zulageVorlage.Bezeichnung != value)
                {
                    _zulageVorlage.Bezeichnung = value;
                    OnPropertyChanged();
                    SetChanged();
                }
            }
        }

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                if(_selected != value)
                {
                    // On any change of the flag, select or deselect, Menge is reset to the hour
                    // amount. It is written straight into the wrapped object, so the Menge
                    // setter's SetChanged call is skipped.
                    _zulageVorlage.Menge = _stundenMenge;
                    _selected = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(Menge));
                }
            }
        }
    }
}

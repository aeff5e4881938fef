/*
 * Wraps a BelegDokument for binding. Most properties read and write the wrapped object directly
 * and, on a real change, raise a property notification and call SetChanged. Name is the exception:
 * it lives only in this view model and never reaches the BelegDokument. ImageSource and
 * ThumbnailSource derive local file paths through StorageHelper, and Description formats the
 * capture date or falls back to the file name.
 */
using peltanix.Helpers;
using System;

namespace peltanix
{
    public class BelegDokumentViewModel : ViewModelBase
    {
        private BelegDokument _belegDokument;
        private BelegViewModel _parent;

        private string name;

        public BelegDokumentViewModel(BelegDokument belegDokument, BelegViewModel parent)
        {
            _belegDokument = belegDokument;
            _parent = parent;
            // Called with false so a freshly wrapped document starts as unchanged. The setters
            // below call SetChanged() without an argument on each real change.
            SetChanged(false);
        }

        public BelegViewModel Parent { get { return _parent; } }

        public BelegDokument BelegDokument
        {
            get
            {
                return _belegDokument;
            }
            set
            {
                // Replacing the wrapped object raises only this property's notification. Dependent
                // properties such as Id or Filename are not notified, and SetChanged is not
                // called.
                if (_belegDokument != value)
                {
                    _belegDokument = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Id
        {
            get { return _belegDokument.Id; }
            set
            {
                if (_belegDokument.Id != value)
                {
                    _belegDokument.Id = value;
                    OnPropertyChanged();
                    SetChanged();
                }
            }
        }

        public string BelegId
        {
            get { return _belegDokument.BelegId; }
            set
            {
                if (_belegDokument.BelegId != value)
                {
                    _belegDokument.BelegId = value;
                    OnPropertyChanged();
                    SetChanged();
                }
            }
        }

        /// <summary>
        /// Backed by the private field, not by _belegDokument. It starts null and is not part of
        /// the stored document.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged();
                    SetChanged();
                }
            }
        }

        public string ImageSource
        {
            get
            {
                // Always returns the preview path, whatever the file type.
                return StorageHelper.GetFullLocalBelegDokumentPreviewPath(this.BelegDokument);
            }
        }

        public string ThumbnailSource
        {
            get
            {
                // A thumbnail path is given only when Filename is recognised as an image. Other
                // files get an empty string.
                if (StorageHelper.IsImageFile(Filename))
                {
                    return StorageHelper.GetFullLocalBelegDokumentThumbnailPath(this.BelegDokument);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string Bezeichnung
        {
            get { return _belegDokument.Bezeichnung; }
            set
            {
                if (_belegDokument.Bezeichnung != value)
                {
                    _belegDokument.Bezeichnung = value;
                    OnPropertyChanged();
                    SetChanged();
                }
            }
        }

        public DateTime? AufnahmeDatum
        {
            // Read-only here, since the capture date comes only from the wrapped document.
            get { return _belegDokument.Aufnahmedatum; }
        }

        public string Filename
        {
            get { return _belegDokument.Filename; }
            set
            {
                if (_belegDokument.Filename != value)
                {
                    _belegDokument.Filename = value;
                    OnPropertyChanged();
                    SetChanged();
                }
            }
        }

        public string Type
        {
            get { return _belegDokument.Type; }
            set
            {
                if (_belegDokument.Type != value)
                {
                    _belegDokument.Type = value;
                    OnPropertyChanged();
                    SetChanged();
                }
            }
        }

        public string Status
        {
            get { return _belegDokument.Status; }
            set
            {
                if (_belegDokument.Status != value)
                {
                    _belegDokument.Status = value;
                    OnPropertyChanged();
                    SetChanged();
                }
            }
        }

        public string Description
        {
            get
            {
                if (AufnahmeDatum != null)
                {
                    // Weekday and month names follow the current culture. Two spaces separate the
                    // date from the hour, which has no leading zero, so five past nine shows as
                    // "9:05".
                    var ds = AufnahmeDatum.Value.ToString("dddd, dd. MMMM yyyy  H:mm");
                    return ds;
                }

                // Without a capture date the file name is shown instead, which may itself be null.
                return Filename;

            }
        }
    }
}

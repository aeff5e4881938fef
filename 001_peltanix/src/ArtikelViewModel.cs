/*
 * Wraps one Artikel for the search list with a Selected flag and a Menge, both held only in this
 * view model and announced on change.
 */
using Microsoft.AppCenter.Analytics;
using System;
using Xamarin.Forms;

namespace peltanix
{
    public class ArtikelViewModel : ViewModelBase
    {
        Artikel _artikel;
        bool _selected;
        /// <summary>
        /// Starts at 1, so a selected article is added with quantity 1 unless it is changed.
        /// </summary>
        double _menge = 1;

        public ArtikelViewModel(Artikel artikel)
        {
            _artikel = artikel;
        }

        public Artikel Artikel
        {
            get { return _artikel; }
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    OnPropertyChanged();
                }
            }
        }


        public Double Menge
        {
            get { return _menge; }
            set
            {
                if (_menge != value)
                {
                    _menge = value;
                    OnPropertyChanged();
                }
            }
        }


    }
}

/*
 * Edits a Beleg's appointment. The start, the end and the all-day flag are held in local fields
 * bound to the page, and SaveExecute writes them to the Beleg only after checking that the end is
 * not before the start. The clear commands instead write to the Beleg at once and pop the page.
 * Initialize fills the fields from the Beleg, or from defaults, before the page is pushed.
 */
using System;

using Xamarin.Forms;
using peltanix.Views;

namespace peltanix
{
    public class EditDatumViewModel : ViewModelBase
    {
        INavigation _navi;
        ICloudService _cloudService;
        BelegViewModel _beleg;
        DatumPage _page;

        DateTime _startDate;
        TimeSpan _startTime;
        DateTime _endDate;
        TimeSpan _endTime;
        bool _ganzerTag;

        public EditDatumViewModel(INavigation Navi, BelegViewModel beleg)
        {
            Title = "Termin bearbeiten";
            _cloudService = ServiceLocator.Instance.Resolve<ICloudService>();
            _navi = Navi;
            _beleg = beleg;

            Initialize();

            _page = new DatumPage();
            _page.BindingContext = this;
            _navi.PushAsync(_page);
        }

        /// <summary>
        /// The start comes from Termindatum, or else from the current time passed through
        /// TimeHelper.IncrementTime. When TermindatumEnde is missing, the end is derived from the
        /// start, so the start must be set first.
        /// </summary>
        void Initialize()
        {
            if (_beleg.Termindatum != null && _beleg.Termindatum.HasValue)
            {

                if (_beleg.Termindatum != null && _beleg.Termindatum.HasValue)
                {
                    StartDate = _beleg.Termindatum.Value.Date;
                    StartTime = _beleg.Termindatum.Value.TimeOfDay;
                }             
            }
            else
            {
                DateTime temp = TimeHelper.IncrementTime(DateTime.Now);
                StartDate = temp.Date;
                StartTime = temp.TimeOfDay;
            }


            if (_beleg.TermindatumEnde != null && _beleg.TermindatumEnde.HasValue)
            {
                EndDate = _beleg.TermindatumEnde.Value.Date;
                EndTime = _beleg.TermindatumEnde.Value.TimeOfDay;
            }
            else
            {
                DateTime temp = StartDate + StartTime;
                EndDate = temp.Date;
                // The default end is two hours after the start. Near midnight the TimeSpan can
                // pass 24 hours; adding it back to the date in SaveExecute rolls over to the next
                // day.
                EndTime = temp.TimeOfDay.Add(TimeSpan.FromHours(2));
            }

            GanzerTag = _beleg.GanzerTag;
        }

        /// <summary>
        /// Each of these setters raises its own notification only when the value actually differs.
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }

            set
            {
                if (_startDate != value)
                {
                    _startDate = value;
                    OnPropertyChanged("StartDate");
                }
            }
        }

        public TimeSpan StartTime
        {
            get
            {
                return _startTime;
            }

            set
            {
                if (_startTime != value)
                {
                    _startTime = value;
                    OnPropertyChanged("StartTime");
                }
            }
        }

        public DateTime EndDate
        {
            get
            {
                return _endDate;
            }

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
            get
            {
                return _endTime;
            }

            set
            {
                if (_endTime != value)
                {
                    _endTime = value;
                    OnPropertyChanged("EndTime");
                }
            }
        }

        public bool GanzerTag
        {
            get
            {
                return _ganzerTag;
            }

            set
            {
                if (_ganzerTag != value)
                {
                    _ganzerTag = value;
                    OnPropertyChanged("GanzerTag");
                }
            }
        }

        RelayCommand _save;
        public RelayCommand Save
        {
            get
            {
                return _save ?? (_save = new RelayCommand(SaveExecute));
            }
        }

        /// <summary>
        /// Date and time are recombined by adding the TimeSpan to the date. For example, an EndDate
        /// at midnight plus an EndTime of 25:00 gives 01:00 on the next day. With a StartTime of
        /// 09:00 and an EndTime of 08:30 on the same date, end &lt; start, so the error alert is
        /// shown and the page stays open with nothing written.
        /// </summary>
        public async void SaveExecute(object obj)
        {
            DateTime start = new DateTime();
            start = StartDate;
            start += StartTime;

            DateTime end = DateTime.MinValue;
            end = EndDate;
            end += EndTime;

            if (end < start)
            {
                var errorDlg = new DisplayAlertMessage
                {
                    Title = "Fehler",
                    Message = "Das Terminende kann nicht vor dem Beginn liegen, bitte korrigieren Sie Ihre Eingabe!"
                };
                MessagingCenter.Send(Xamarin.Forms.Application.Current, "ShowAlert", errorDlg);
            }
            else
            {
                // Only this branch changes the Beleg, and it does so before the page is popped.
                _beleg.Termindatum = start;
                if (end != DateTime.MinValue)
                    _beleg.TermindatumEnde = end;
                _beleg.GanzerTag = GanzerTag;
                await _navi.PopAsync();
            }
        }

        RelayCommand _clearStartDate;
        public RelayCommand ClearStartDate
        {
            get
            {
                return _clearStartDate ?? (_clearStartDate = new RelayCommand(ClearStartDateExecute));
            }
        }

        /// <summary>
        /// Removes the whole appointment, including the end and the all-day flag, and leaves the
        /// page; the local fields are dropped.
        /// </summary>
        public async void ClearStartDateExecute(object obj)
        {
            _beleg.Termindatum = null;
            _beleg.TermindatumEnde = null;
            _beleg.GanzerTag = false;
            await _navi.PopAsync();
        }

        RelayCommand _clearEndDate;
        public RelayCommand ClearEndDate
        {
            get
            {
                return _clearEndDate ?? (_clearEndDate = new RelayCommand(ClearEndDateExecute));
            }
        }

        /// <summary>
        /// Keeps Termindatum and drops only the end, also clearing the all-day flag.
        /// </summary>
        public async void ClearEndDateExecute(object obj)
        {
            _beleg.TermindatumEnde = null;
            _beleg.GanzerTag = false;
            await _navi.PopAsync();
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
        /// Switching on sets both times to zero, so the end check in SaveExecute compares bare
        /// dates. Switching off leaves the times at zero.
        /// </summary>
        public void ToggleGanzerTagExecute(object obj)
        {
            GanzerTag = !GanzerTag;

            if (GanzerTag)
            {
                StartTime = TimeSpan.FromMilliseconds(0);
                EndTime = TimeSpan.FromMilliseconds(0);
            }
        }
    }
}

/*
 * Drives the time-tracking list. The constructor picks a desktop/tablet or phone page, binds it to
 * this object and pushes it. Each appearance then reloads every work-time entry from the cloud
 * service into Arbeitszeiten. While the page is shown, a one-second timer refreshes the elapsed
 * time of entries that have a start but no end. GroupedByMitarbeiter is rebuilt from Arbeitszeiten
 * on every read, so it has to be re-announced after each load. The add, edit and delete commands
 * check the employee list and the entry's Beleg before opening the editor or asking for
 * confirmation, and they share IsBusy with loading.
 */
using peltanix.Views;
using peltanix.Views.Handy;
using MvvmHelpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace peltanix
{
    public class ZeiterfassungViewModel : ViewModelBase
    {
        Xamarin.Forms.INavigation _navi;
        ICloudService _cloudService;

        ArbeitszeitViewModel _selectedArbeitszeit;
        ObservableCollection<ArbeitszeitViewModel> _arbeitszeiten;
        /// <summary>
        /// Generation counter for the refresh timer: a timer callback keeps running only while the
        /// value it captured still equals this field.
        /// </summary>
        int _timerLauf;

        /// <summary>
        /// Builds and shows the page but loads no data; entries arrive when the page's appearance
        /// calls OnAppearing and so InitializeAsync.
        /// </summary>
        public ZeiterfassungViewModel(INavigation Navi)
        {
            _cloudService = ServiceLocator.Instance.Resolve<ICloudService>();
            _navi = Navi;
            Arbeitszeiten = new System.Collections.ObjectModel.ObservableCollection<ArbeitszeitViewModel>();


            Page page;
            // Desktop and tablet get the wide page; every other idiom, phones included, gets the
            // Handy page.
            if (Device.Idiom == TargetIdiom.Desktop || Device.Idiom == TargetIdiom.Tablet)
                page = new ZeiterfassungMitarbeiterPage();
            else
                page = new ZeiterfassungMitarbeiterPageHandy();

            page.BindingContext = this;
            // Not awaited, so the constructor returns before navigation has finished.
            _navi.PushAsync(page);
        }

        public async Task InitializeAsync()
        {
            // A second call while a load or a guarded command is running returns at once, and that
            // reload is dropped rather than queued.
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                // Clearing the selection and swapping in an empty collection makes the old list
                // vanish before the cloud call returns.
                SelectedArbeitszeit = null;
                Arbeitszeiten = new ObservableCollection<ArbeitszeitViewModel>();

                // Entries are listed by Bezeichnung, and entries with the same Bezeichnung by
                // start time.
                var zeiten = (await _cloudService.GetArbeitszeitenAsync()).OrderBy(z => z.Bezeichnung).ThenBy(y => y.Von).ToList();
                foreach (var x in zeiten)
                {
                    var avm = new ArbeitszeitViewModel(x, null);
                    // Zulagen are loaded one entry at a time before the entry is added, so the
                    // list fills in order and a failure stops the rest.
                    await avm.LoadZulagenAsync();
                    Arbeitszeiten.Add(avm);
                }

                // Each reload starts a new one-second timer and ends the one before; leaving the
                // page ends it too, and the next appearance reloads and starts it again.
                var lauf = ++_timerLauf;
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    if (Arbeitszeiten != null)
                    {
                        foreach (var arbeitszeit in Arbeitszeiten.Where(a => !a.Bis.HasValue))
                        {
                            if (arbeitszeit.Von != null)
                            {
                                // Entries whose start still lies in the future keep their old
                                // Timer value. Example: Von 08:00 and now 10:30:15 gives Timer
                                // 02:30:15.
                                if(arbeitszeit.Von < DateTime.Now)
                                    arbeitszeit.Timer = DateTime.Now - arbeitszeit.Von.Value;
                            }
                        }
                    }
                    return lauf == _timerLauf; // runs again, or false to stop
                });

                // GroupedByMitarbeiter is a computed snapshot without its own change event, so
                // bindings only see the loaded groups after this notification.
                OnPropertyChanged(nameof(Arbeitszeiten));
                OnPropertyChanged(nameof(GroupedByMitarbeiter));
            }
            catch (Exception e)
            {
                // Any failure during loading, including in a single entry's Zulagen, is reported
                // as an unknown error; the finally block still releases IsBusy.
                NavigationHelper.ShowExceptionMessage(Helpers.ErrorCodes.ErrorCode.CM_ERROR_UNKNOWNERROR, e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Runs as async void, which is why InitializeAsync catches its own exceptions.
        /// </summary>
        public override async void OnAppearing()
        {
            base.OnAppearing();
            await InitializeAsync();
        }

        public override void OnDisappearing()
        {
            _timerLauf++;
            base.OnDisappearing();
        }

        public ArbeitszeitViewModel SelectedArbeitszeit
        {
            get
            {
                return _selectedArbeitszeit;
            }
            set
            {
                if (_selectedArbeitszeit != value)
                {
                    _selectedArbeitszeit = value;
                    OnPropertyChanged(nameof(SelectedArbeitszeit));
                }
            }
        }

        public ObservableCollection<ArbeitszeitViewModel> Arbeitszeiten
        {
            get
            {
                return _arbeitszeiten;
            }
            set
            {
                if (_arbeitszeiten != value)
                {
                    _arbeitszeiten = value;
                    OnPropertyChanged(nameof(Arbeitszeiten));
                }
            }
        }

        /// <summary>
        /// Sorts by employee name, then newest start first, and groups by name plus start date.
        /// Each header shows the weekday and date in the current culture, followed by that day's
        /// hours. Entries with Stunden of 99 or more stay in the group but are left out of the sum.
        /// Example: 2.5 and 1.25 hours give the suffix " - 3.75 Stunde(n)". A zero sum falls into
        /// the "#.##" section and adds nothing, and a negative sum uses the middle section, which
        /// prints no minus sign.
        /// </summary>
        public ObservableCollection<Grouping<string, ArbeitszeitViewModel>> GroupedByMitarbeiter
        {
            get
            {
                return new ObservableCollection<Grouping<string, ArbeitszeitViewModel>>(this.Arbeitszeiten.OrderBy(a => a.MitarbeiterName).ThenByDescending(a => a.Von.Value).GroupBy((arbeitszeit) => new { arbeitszeit.MitarbeiterName, arbeitszeit.Von.Value.Date }).Select((arbeitszeitenGroup) => new Grouping<string, ArbeitszeitViewModel>("🗓 " + arbeitszeitenGroup.Key.MitarbeiterName + " - " + arbeitszeitenGroup.Key.Date.ToString("dddd, dd.MM.yyyy") + ((arbeitszeitenGroup.Where(b => b.Stunden < 99).Sum(a => a.Stunden)).ToString(" \\- #.00 Stunde(n); \\- #.00 Stunden(n);#.##")), arbeitszeitenGroup)));
            }
        }

        RelayCommand _addArbeitszeitCommand;
        /// <summary>
        /// Each command is created on first read and cached, so every binding gets the same
        /// instance.
        /// </summary>
        public RelayCommand AddArbeitszeitCommand
        {
            get
            {
                return _addArbeitszeitCommand ?? (_addArbeitszeitCommand = new RelayCommand(AddArbeitszeitExecute));
            }
        }

        /// <summary>
        /// Opens the editor for a new entry with true as the last argument;
        /// StarteBeendeArbeitExecute does the same with false. Without any employee, only a message
        /// is shown.
        /// </summary>
        public async void AddArbeitszeitExecute(object obj)
        {
            if (_cloudService.Mitarbeiter.Count() == 0)
            {
                NavigationHelper.ShowKeinMitarbeiterVerfügbarMessage();
            }
            else
            {
                await EditCreateArbeitszeitViewModel.CreateAsync(_navi, null, null, true);
            }
        }

        RelayCommand _addPartie;
        public RelayCommand AddPartie
        {
            get
            {
                return _addPartie ?? (_addPartie = new RelayCommand(AddPartieExecute));
            }
        }

        public async void AddPartieExecute(object obj)
        {
            // Unlike the add command, this one is guarded by IsBusy, so a second tap while the
            // editor is opening is ignored.
            if (IsBusy)
                return;
            IsBusy = true;
            if (_cloudService.Mitarbeiter.Count() == 0)
            {
                NavigationHelper.ShowKeinMitarbeiterVerfügbarMessage();
            }
            else
            {
                await CreatePartieZeitViewModel.CreateAsync(_navi, null);
            }
            IsBusy = false;
        }

        RelayCommand _starteBeendeArbeit;
        public RelayCommand StarteBeendeArbeit
        {
            get
            {
                return _starteBeendeArbeit ?? (_starteBeendeArbeit = new RelayCommand(StarteBeendeArbeitExecute));
            }
        }

        public async void StarteBeendeArbeitExecute(object obj)
        {
            if (_cloudService.Mitarbeiter.Count() == 0)
            {
                NavigationHelper.ShowKeinMitarbeiterVerfügbarMessage();
            }
            else
                await EditCreateArbeitszeitViewModel.CreateAsync(_navi, null, null, false);
        }

        RelayCommand _deleteArbeitszeit;
        public RelayCommand DeleteArbeitszeit
        {
            get
            {
                return _deleteArbeitszeit ?? (_deleteArbeitszeit = new RelayCommand(DeleteArbeitszeitExecute, CanDeleteArbeitszeit));
            }
        }

        /// <summary>
        /// Checks run in order: imported entries are refused; then an entry whose Beleg is closed
        /// is refused unless it is marked NichtVerrechenbar; then a running entry tied to a Beleg
        /// is refused. Only after all three does the confirmation dialog appear. Every early exit
        /// releases IsBusy itself.
        /// </summary>
        public async void DeleteArbeitszeitExecute(object obj)
        {
            if (IsBusy)
                return;
            IsBusy = true;
            var arbeitszeitViewModel = obj as ArbeitszeitViewModel;

            if (arbeitszeitViewModel.Imported)
            {
                NavigationHelper.ShowArbeitszeitImportedMessage();
                IsBusy = false;
                return;
            }

            if (!string.IsNullOrEmpty(arbeitszeitViewModel.BelegId))
            {
                var beleg = await _cloudService.GetBelegById(arbeitszeitViewModel.BelegId);
                // A BelegId that resolves to no Beleg does not block the deletion.
                if (beleg != null)
                    if (beleg.Abgeschlossen && !arbeitszeitViewModel.NichtVerrechenbar)
                    {
                        NavigationHelper.ShowArbeitszeitAbgeschlossenMessage();
                        IsBusy = false;
                        return;
                    }
            }

            if (!arbeitszeitViewModel.Bis.HasValue && !string.IsNullOrEmpty(arbeitszeitViewModel.BelegId))
            {
                var alertMsg7 = new DisplayAlertMessage();
                alertMsg7.Title = "Laufende Arbeitszeit kann nicht gelöscht werden!";
                alertMsg7.Message = "Laufende Arbeitszeiten aus einem Beleg können in der Zeiterfassung nicht gelöscht werden.\n\nLöschen Sie die Zeit bitte direkt im entsprechenden Beleg!";
                MessagingCenter.Send(Application.Current, "ShowAlert", alertMsg7);
                IsBusy = false;
                return;
            }

            var alertMsg = new DisplayAlertMessage();
            alertMsg.Title = "Löschen";
            alertMsg.Message = "Möchten Sie diese Arbeitszeit wirklich löschen?";
            alertMsg.Accept = "Löschen";
            alertMsg.Cancel = "Nicht löschen";
            // The deletion and the reload happen only when OnCompleted reports acceptance;
            // declining changes nothing.
            alertMsg.OnCompleted += async (accept) =>
            {
                if (accept)
                {
                    await _cloudService.DeleteArbeitszeitAsync(arbeitszeitViewModel.Arbeitszeit);
                    await InitializeAsync();
                }
            };
            MessagingCenter.Send(Application.Current, "ShowAlert", alertMsg);
            // Released right after sending the alert, not after the answer, so the reload in the
            // handler is not blocked by the busy check in InitializeAsync.
            IsBusy = false;
        }

        /// <summary>
        /// Enables the command only for an ArbeitszeitViewModel parameter; the execute method
        /// itself casts without a null check.
        /// </summary>
        bool CanDeleteArbeitszeit(object obj)
        {
            return (obj is ArbeitszeitViewModel);
        }

        RelayCommand _editArbeitszeit;
        public RelayCommand EditArbeitszeit
        {
            get
            {
                return _editArbeitszeit ?? (_editArbeitszeit = new RelayCommand(EditArbeitszeitExecute, CanEditArbeitszeit));
            }
        }

        /// <summary>
        /// Applies the same import, Beleg and running-entry checks as deletion, then also requires
        /// at least one employee before opening the editor.
        /// </summary>
        public async void EditArbeitszeitExecute(object obj)
        {
            if (IsBusy)
                return;
            IsBusy = true;
            var arbeitszeitViewModel = obj as ArbeitszeitViewModel;

            if (arbeitszeitViewModel.Imported)
            {
                NavigationHelper.ShowArbeitszeitImportedMessage();
                IsBusy = false;
                return;
            }

            if (!string.IsNullOrEmpty(arbeitszeitViewModel.BelegId))
            {
                var beleg = await _cloudService.GetBelegById(arbeitszeitViewModel.BelegId);
                if (beleg != null)
                {
                    if (beleg.Abgeschlossen && !arbeitszeitViewModel.NichtVerrechenbar)
                    {
                        NavigationHelper.ShowArbeitszeitAbgeschlossenMessage();
                        IsBusy = false;
                        return;
                    }
                }
            }

            if(!arbeitszeitViewModel.Bis.HasValue && !string.IsNullOrEmpty(arbeitszeitViewModel.BelegId))
            {
                var alertMsg7 = new DisplayAlertMessage();
                alertMsg7.Title = "Laufende Arbeitszeit kann nicht bearbeitet werden!";
                alertMsg7.Message = "Laufende Arbeitszeiten aus einem Beleg können in der Zeiterfassung nicht bearbeitet werden.\n\nBearbeiten Sie die Zeit bitte direkt im entsprechenden Beleg!";
                MessagingCenter.Send(Application.Current, "ShowAlert", alertMsg7);
                IsBusy = false;
                return;
            }

            if(_cloudService.Mitarbeiter.Count == 0)
            {
                NavigationHelper.ShowKeinMitarbeiterVerfügbarMessage();
                IsBusy = false;
                return;
            }
            // Finished entries open the editor with true, running ones with false, matching the
            // flags used by AddArbeitszeitExecute and StarteBeendeArbeitExecute.
            if (arbeitszeitViewModel.Bis.HasValue)
            {
                await EditCreateArbeitszeitViewModel.CreateAsync(_navi, arbeitszeitViewModel, null, true);
            }
            else
            {
                await EditCreateArbeitszeitViewModel.CreateAsync(_navi, arbeitszeitViewModel, null, false);
            }


            IsBusy = false;
        }

        bool CanEditArbeitszeit(object obj)
        {
            return (obj is ArbeitszeitViewModel);
        }
    }
}

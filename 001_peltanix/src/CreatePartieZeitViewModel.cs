/*
 * Records one work-time entry per employee, optionally attached to a BelegViewModel. CreateAsync
 * builds the view model and its device-specific page. InitializeAsync then fills the activity
 * picker, adds a first entry with no employee, selects it and pushes the page. Employees added
 * later take their values from the first entry, and EingabenUebertragen copies the selected entry
 * onto all others. Saving stores each entry, hands successfully saved ones to the Beleg and pops
 * the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace peltanix
{
    public class CreatePartieZeitViewModel : ViewModelBase
    {
        private INavigation _navi;
        private ICloudService _cloudService;
        private BelegViewModel _beleg;
        private Page _page;
        private Picker _taetigkeitPicker;

        private ObservableCollection<ZeiteintragViewModel> _zeiten;
        private ZeiteintragViewModel _selectedZeiteintrag;
        private Command _save;
        private RelayCommand _selectMitarbeiter;
        private RelayCommand _eingabenUebertragen;


        /// <summary>
        /// Private so that callers go through CreateAsync, which runs the awaited setup that a
        /// constructor cannot perform.
        /// </summary>
        private CreatePartieZeitViewModel(INavigation Navi, BelegViewModel beleg = null)
        {
            _cloudService = ServiceLocator.Instance.Resolve<ICloudService>();
            _navi = Navi;
            _beleg = beleg;
            Zeiten = new ObservableCollection<ZeiteintragViewModel>();


            // Desktop and tablet get the wide page and every other idiom the phone page; both
            // expose a taetigkeitPicker, which is kept for InitializeAsync.
            if (Device.Idiom == TargetIdiom.Desktop || Device.Idiom == TargetIdiom.Tablet)
            {
                Views.CreatePartieZeitPage newPage = new Views.CreatePartieZeitPage();
                _taetigkeitPicker = newPage.taetigkeitPicker;
                _page = newPage;
            }
            else
            {
                Views.Handy.CreatePartieZeitPageHandy newPage = new Views.Handy.CreatePartieZeitPageHandy();
                _taetigkeitPicker = newPage.taetigkeitPicker;
                _page = newPage;
            }


            _page.Title = "Partiezeit erfassen";
            _page.BindingContext = this;
        }

        private async Task<CreatePartieZeitViewModel> InitializeAsync()
        {
            // Items are added in the order of _cloudService.Taetigkeiten, so a picker index equals
            // an index into that list, which AddMitarbeiter relies on.
            foreach (TaetigkeitVorlage t in _cloudService.Taetigkeiten)
            {
                _taetigkeitPicker.Items.Add(t.Bezeichnung);
            }
            await AddMitarbeiter(null);

            // AddMitarbeiter(null) always adds an entry to the still empty list, so Zeiten[0]
            // exists here.
            SelectedZeiteintrag = Zeiten[0];
            await _navi.PushAsync(_page);
            return this;
        }

        public static Task<CreatePartieZeitViewModel> CreateAsync(INavigation Navi, BelegViewModel beleg = null)
        {
            var ret = new CreatePartieZeitViewModel(Navi, beleg);
            return ret.InitializeAsync();
        }

        public override bool OnBackButtonPressed()
        {
            // Returning true tells the caller that the back press was handled, and the page then
            // closes only if the user accepts the discard prompt. With nothing changed, false lets
            // the default back handling run.
            if (HasChanged || Zeiten.Where(z => z.HasChanged).Count() > 0)
            {
                DisplayAlertMessage alert = new DisplayAlertMessage();
                alert.Title = "Änderungen verwerfen?";
                alert.Message = "Möchten Sie die Änderungen verwerfen?";
                alert.Accept = "Verwerfen";
                alert.Cancel = "Abbrechen";
                alert.OnCompleted += (bool accept) =>
                {
                    if (accept)
                        _navi.PopAsync();
                };
                MessagingCenter.Send<Xamarin.Forms.Application, DisplayAlertMessage>(Xamarin.Forms.Application.Current, "ShowAlert", alert);
                return true;
            }

            return false;
        }

        public async Task AddMitarbeiter(string MitarbeiterId)
        {


            // An employee already present is ignored, so each MitarbeiterId, including null for
            // the initial entry, appears at most once.
            if (Zeiten.Where(z => z.MitarbeiterId == MitarbeiterId).ToList().Count == 0)
            {
                ZeiteintragViewModel zeit = await ZeiteintragViewModel.CreateAsync(_navi, MitarbeiterId, _beleg);
                ZeiteintragViewModel newzeit = zeit;
                if (Zeiten.Count >= 1)
                {
                    // New entries copy the first entry, not the selected one. Only the very first
                    // entry takes its activity index from TaetigkeitVorlageId, and that index is
                    // -1 if no activity matches.
                    await CopyZeit(Zeiten[0], newzeit);
                }
                else
                {
                    newzeit.SelectedTaetigkeitIndex = _cloudService.Taetigkeiten.FindIndex(t => t.Id == newzeit.TaetigkeitVorlageId);
                }
                Zeiten.Add(newzeit);
            }
        }

        public void RemoveMitarbeiter(string MitarbeiterId)
        {

            var remove = Zeiten.Where(z => z.MitarbeiterId == MitarbeiterId).ToList();
            // Removes nothing unless exactly one entry matches.
            if (remove.Count == 1)
            {
                Zeiten.Remove(remove[0]);
            }
        }

        private async Task CopyZeit(ZeiteintragViewModel source, ZeiteintragViewModel destination)
        {
            destination.StartDate = source.StartDate;
            destination.StartTime = source.StartTime;
            destination.EndDate = source.EndDate;
            destination.EndTime = source.EndTime;
            destination.Stunden = source.Stunden;
            destination.GanzerTag = source.GanzerTag;
            await destination.SetSelectedTaetigkeitIndexAsync(source.SelectedTaetigkeitIndex);
            destination.GeschaeftsfallId = source.GeschaeftsfallId;
            destination.Notiz = source.Notiz;
            int index = 0;
            // Allowance templates are matched by position, so destination needs at least as many
            // ZulageVorlagen as source, in the same order.
            foreach (ZulageVorlageModel zulageSource in source.ZulageVorlagen)
            {
                destination.ZulageVorlagen[index].Selected = zulageSource.Selected;
                destination.ZulageVorlagen[index].Menge = zulageSource.Menge;
                index++;
            }
        }

        public ObservableCollection<ZeiteintragViewModel> Zeiten
        {
            get
            {
                return _zeiten;
            }
            set
            {
                if (_zeiten != value)
                {
                    _zeiten = value;
                    OnPropertyChanged("Zeiten");
                }
            }
        }

        public ZeiteintragViewModel SelectedZeiteintrag
        {
            get
            {
                return _selectedZeiteintrag;
            }
            set
            {
                if (_selectedZeiteintrag != value)
                {
                    _selectedZeiteintrag = value;
                    OnPropertyChanged("SelectedZeiteintrag");
                }
            }
        }

        public Command Save
        {
            get
            {
                return _save ?? (_save = new Command(async () => await SaveExecute()));
            }
        }

        public async Task SaveExecute()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            foreach (ZeiteintragViewModel zeit in Zeiten)
            {
                // Only entries whose own save returns true are attached to the Beleg; the others
                // are passed over, and the page closes anyway.
                if (await zeit.SaveExecute() == true)
                {
                    if (_beleg != null)
                        await _beleg.AddArbeitszeitAsync(zeit.Arbeitszeit);
                }
            }
            await _navi.PopAsync();
            IsBusy = false;
        }

        public RelayCommand SelectMitarbeiter
        {
            get
            {
                return _selectMitarbeiter ?? (_selectMitarbeiter = new RelayCommand(SelectMitarbeiterExecute));
            }
        }

        public void SelectMitarbeiterExecute(object obj)
        {
            // Passes this view model to the employee list as its last argument; the new instance
            // is not stored here.
            new MitarbeiterListeViewModel(_navi, null, null, this);
        }

        public RelayCommand EingabenUebertragen
        {
            get
            {
                return _eingabenUebertragen ?? (_eingabenUebertragen = new RelayCommand(EingabenUebertragenExecute));
            }
        }

        public void EingabenUebertragenExecute(object obj)
        {
            if (IsBusy)
                return;
            IsBusy = true;



            DisplayAlertMessage alert = new DisplayAlertMessage();
            alert.Title = "Eingaben übertragen?";
            alert.Message = "Möchten Sie die Eingaben dieses Mitarbeiter auf alle anderen Mitarbeiter übertragen?";
            alert.Accept = "Übertragen";
            alert.Cancel = "Abbrechen";
            // The copy runs only in this callback, after the user accepts, and goes from the
            // selected entry to every other entry.
            alert.OnCompleted += async (bool accept) =>
            {
                if (accept)
                {
                    foreach (ZeiteintragViewModel zeit in Zeiten.Where(zeit => zeit != _selectedZeiteintrag))
                    {
                        await CopyZeit(_selectedZeiteintrag, zeit);
                    }
                }
            };
            MessagingCenter.Send<Xamarin.Forms.Application, DisplayAlertMessage>(Xamarin.Forms.Application.Current, "ShowAlert", alert);

            // Sending the alert does not wait for the answer, so IsBusy is cleared before the
            // callback runs.
            IsBusy = false;
        }
    }
}

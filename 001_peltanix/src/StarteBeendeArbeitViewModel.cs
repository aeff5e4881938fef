/*
 * Starts or ends work on a Beleg on a page with date and time pickers. CreateAsync runs the
 * private constructor, which fills the pickers from the cloud service's cached employees and
 * activities and preselects the user's employee and the last-used activity. It then pushes the
 * page, modally for a closing (Abschluss) and normally otherwise. StarteBeende either adds one
 * open work time or closes every open one at the picked time and saves the Beleg. DecTime, IncTime
 * and Now only move the picked time.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using peltanix.Helpers;

using System.Threading.Tasks;

using peltanix.Views;

namespace peltanix
{
	public class StarteBeendeArbeitViewModel : ViewModelBase
	{
		INavigation _navi;
		ICloudService _cloudService;
		MainViewModel _vm;

		StarteBeendeArbeit _page;

		BelegViewModel _beleg;

		/// <summary>
		/// Decides both the push and the matching pop, so modal and normal navigation stay paired.
		/// </summary>
		public bool IsAbschluss;

		private StarteBeendeArbeitViewModel(INavigation navi, MainViewModel vm, BelegViewModel beleg, bool isAbschluss)
		{
			_cloudService = ServiceLocator.Instance.Resolve<ICloudService>();
			_navi = navi;
			_vm = vm;

			_beleg = beleg;

			IsAbschluss = isAbschluss;

			_page = new StarteBeendeArbeit();
			// The pickers themselves, not bound properties, hold the chosen moment; StarteBeende
			// and the step commands read them back.
			var now = TimeHelper.RoundTime(DateTime.Now);
			_page.datePicker.Date = now.Date;
			_page.timePicker.Time = now.TimeOfDay;
			_page.BindingContext = this;

			// While work is running only an end time is needed, so both pickers are hidden and
			// left empty.
			if (beleg.InArbeit) {
				_page.taetigkeitPicker.IsVisible = false;
				_page.mitarbeiterPicker.IsVisible = false;
			}
			else {
				foreach (var mitarbeiter in _cloudService.Mitarbeiter) {
					_page.mitarbeiterPicker.Items.Add(mitarbeiter.Bezeichnung);
				}

				foreach (var taetigkeit in _cloudService.Taetigkeiten) {
					_page.taetigkeitPicker.Items.Add(taetigkeit.Bezeichnung);
				}

				// Picker items are added in list order, so a picker index maps straight back into
				// _cloudService.Mitarbeiter. If the user's MitarbeiterId is not found,
				// FirstOrDefault gives null and IndexOf gives -1, so nothing is preselected.
				SelectedMitarbeiterIndex = _cloudService.Mitarbeiter.IndexOf(_cloudService.Mitarbeiter.Where(m => m.Id == _vm.Benutzer.MitarbeiterId).FirstOrDefault());
			}

			if (Settings.HasLastTaetigkeit && !beleg.InArbeit) {
				SelectedTaetigkeitIndex = _cloudService.Taetigkeiten.IndexOf(_cloudService.Taetigkeiten.Where(t => t.Id == Settings.LastTaetigkeit).FirstOrDefault());
			}
			else {
				SelectedTaetigkeitIndex = -1;
			}

		}

		private async Task<StarteBeendeArbeitViewModel> InitializeAsync()
		{
			if (IsAbschluss)
				await _navi.PushModalAsync(_page);
			else
				await _navi.PushAsync(_page);

			return this;
		}

		/// <summary>
		/// A factory is used because a constructor cannot await the push; callers get the instance
		/// once the page is on the stack.
		/// </summary>
		public static Task<StarteBeendeArbeitViewModel> CreateAsync(INavigation Navi, MainViewModel vm, BelegViewModel beleg, bool isAbschluss = false)
		{
			var ret = new StarteBeendeArbeitViewModel(Navi, vm, beleg, isAbschluss);
			return ret.InitializeAsync();
		}

		public BelegViewModel Beleg
		{
			get {
				return _beleg;
			}
		}

		private int _selectedMitarbeiterIndex;
		public int SelectedMitarbeiterIndex
		{
			get {
				return _selectedMitarbeiterIndex;
			}
			set {
				_selectedMitarbeiterIndex = value;
				OnPropertyChanged("SelectedMitarbeiterIndex");
			}
		}

		private int _selectedTaetigkeitIndex;

		public int SelectedTaetigkeitIndex
		{
			get {
				return _selectedTaetigkeitIndex;
			}
			set {
				_selectedTaetigkeitIndex = value;
				OnPropertyChanged("SelectedTaetigkeitIndex");
			}
		}

		Command _starteBeende;

		public Command StarteBeende
		{
			get
			{
				return _starteBeende ?? (_starteBeende = new Command(async () => await StarteBeendeExecute()));
			}
		}

		public async Task StarteBeendeExecute()
		{
			if (IsBusy)
				return;
			IsBusy = true;

			if (!_beleg.InArbeit) {
				// Without an activity, a message is shown and the page stays open.
				if (SelectedTaetigkeitIndex < 0) {
					NavigationHelper.ShowKeineTaetigkeitMessage();
				}
				else {
					if (SelectedMitarbeiterIndex < 0) {
						NavigationHelper.ShowKeinMitarbeiterMessage();
					}
					else {
						var az = new Arbeitszeit();
						var von = _page.datePicker.Date;
						von += _page.timePicker.Time;
						// Combines the picked day with the picked time of day and drops the
						// seconds. Example: 08:15:42 becomes 08:15:00 on the picked day.
						von = von.AddSeconds(-1 * _page.timePicker.Time.Seconds);
						az.Von = von;
						// The index picks the template, and its NichtVerrechenbar flag is copied
						// onto the new entry.
						az.TaetigkeitVorlageId = _cloudService.Taetigkeiten[SelectedTaetigkeitIndex].Id;
						var t = _cloudService.Taetigkeiten.Where((a) => a.Id == az.TaetigkeitVorlageId).FirstOrDefault();
						az.NichtVerrechenbar = t.NichtVerrechenbar;
						az.MitarbeiterId = _cloudService.Mitarbeiter[SelectedMitarbeiterIndex].Id;
						var m = _cloudService.Mitarbeiter.Where((a) => a.Id == az.MitarbeiterId).FirstOrDefault();
						await _beleg.AddArbeitszeitAsync(new ArbeitszeitViewModel(az, _beleg, m));
						_beleg.InArbeit = true;
						// Stored so the next start preselects this activity.
						Settings.LastTaetigkeit = az.TaetigkeitVorlageId;
					}
					if (IsAbschluss)
						await _navi.PopModalAsync();
					else
						await _navi.PopAsync();
				}
			}
			else {
				var datum = _page.datePicker.Date;
				datum += _page.timePicker.Time;
				foreach (var az in _beleg.Arbeitszeiten) {
					if (!az.Bis.HasValue) {

						// Compares time of day only, after adding Von's seconds to the picked
						// time. Example: Von 08:00:30 and picked 07:59 gives 07:59:30, which is
						// earlier, so a message is shown and the loop stops, while entries closed
						// before that stay saved.
						if (datum.AddSeconds(az.Von.Value.Second).TimeOfDay < (az.Von.Value.TimeOfDay)) {
							NavigationHelper.ShowBeginnEndeFehlerMessage();
							break;
						}

						// Each open entry ends on its own start date at the picked time of day.
						az.Bis = az.Von.Value.Date + datum.TimeOfDay;
						await _cloudService.SaveArbeitszeitAsync(az.Arbeitszeit);
					}
				}
				// Only when no open entry remains is InArbeit cleared, the Beleg saved and the
				// page closed; after an error message the page stays open for another try.
				if (_beleg.Arbeitszeiten.Count == 0 || _beleg.Arbeitszeiten.Where((a) => !a.Bis.HasValue).ToList().Count == 0) {
					_beleg.InArbeit = false;
					await _beleg.SaveBelegExecute();
					if (IsAbschluss)
						await _navi.PopModalAsync();
					else
						await _navi.PopAsync();
				}
			}

			IsBusy = false;
		}

		RelayCommand _decTime;

		public RelayCommand DecTime
		{
			get
			{
				return _decTime ?? (_decTime = new RelayCommand(DecTimeExecute));
			}
		}

		public void DecTimeExecute(object obj)
		{
			if (IsBusy)
				return;
			IsBusy = true;

			// Rebuilds the full date-time from both pickers, steps it through TimeHelper and
			// writes both parts back, so any change of day reaches the date picker.
			var time = _page.datePicker.Date;
			time += _page.timePicker.Time;
			time = TimeHelper.DecrementTime(time);

			_page.datePicker.Date = time.Date;
			_page.timePicker.Time = time.TimeOfDay;

			IsBusy = false;
		}

		RelayCommand _incTime;

		public RelayCommand IncTime
		{
			get
			{
				return _incTime ?? (_incTime = new RelayCommand(IncTimeExecute));
			}
		}

		public void IncTimeExecute(object obj)
		{
			if (IsBusy)
				return;
			IsBusy = true;

			var time = _page.datePicker.Date;
			time += _page.timePicker.Time;
			time = TimeHelper.IncrementTime(time);

			_page.datePicker.Date = time.Date;
			_page.timePicker.Time = time.TimeOfDay;

			IsBusy = false;
		}

		RelayCommand _now;

		public RelayCommand Now
		{
			get
			{
				return _now ?? (_now = new RelayCommand(NowExecute));
			}
		}

		public void NowExecute(object obj)
		{
			if (IsBusy)
				return;
			IsBusy = true;

			// Unlike the constructor, this uses the current time without rounding.
			_page.datePicker.Date = DateTime.Now;
			_page.timePicker.Time = DateTime.Now.TimeOfDay;

			IsBusy = false;
		}




	}
}

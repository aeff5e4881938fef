/*
 * Shows a searchable, multi-select list of employees loaded from the cloud service and writes the
 * choice back to whichever caller view model was passed in. The constructor builds and pushes its
 * own page, and OnAppearing loads the employees once and pre-ticks those the caller already holds.
 * Mitarbeiter is a filtered copy of the full list, rebuilt from the search text on every read,
 * while the Selected flags live on the shared MitarbeiterModel items. Save stores the ticked
 * employees in a static list for SetLastMitarbeiter to reuse later. It then either adds work times
 * to the Beleg or hands the choice to the editor, and pops the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.ObjectModel;

using peltanix.Views;

namespace peltanix
{
	public class MitarbeiterListeViewModel : ViewModelBase
	{
		INavigation _navi;
		ICloudService _cloudService;
		/// <summary>
		/// Optional targets for the selection: Save uses _beleg when it has work times and only
		/// otherwise falls back to the other two.
		/// </summary>
		BelegViewModel _beleg;
		EditCreateArbeitszeitViewModel _editcreateArbeitszeit;
		CreatePartieZeitViewModel _createPartieZeit;

		MitarbeiterListe _page;

		/// <summary>
		/// Full, unfiltered list that holds the real items; the bound Mitarbeiter property only
		/// ever returns filtered copies of it.
		/// </summary>
		ObservableCollection<MitarbeiterModel> _mitarbeiter;
		MitarbeiterModel _selectedMitarbeiter;

		/// <summary>
		/// Static, so the last saved choice outlives this instance and is offered again the next
		/// time the list opens; each Save replaces it.
		/// </summary>
		static List<MitarbeiterModel> _lastMitarbeiter = new List<MitarbeiterModel>();

		string _searchText = string.Empty;

		public MitarbeiterListeViewModel (INavigation Navi, BelegViewModel Beleg = null, EditCreateArbeitszeitViewModel editcreateArbeitszeit = null, CreatePartieZeitViewModel createPartieZeit = null)
		{
			Title = "Mitarbeiter";
			_cloudService = ServiceLocator.Instance.Resolve<ICloudService>();
			_navi = Navi;

			_beleg = Beleg;
			_editcreateArbeitszeit = editcreateArbeitszeit;
			_createPartieZeit = createPartieZeit;

			_mitarbeiter = new ObservableCollection<MitarbeiterModel>();
			_page = new MitarbeiterListe();
			_page.BindingContext = this;

			// Creating the view model is enough to show the page; the push is not awaited, so it
			// may still be in progress when the constructor returns.
			_navi.PushAsync(_page);

		}

		public async override void OnAppearing()
		{
			// HasAppeared makes the load run once per instance, so coming back to the page does
			// not add every employee a second time.
			if (IsBusy || HasAppeared)
				return;
			HasAppeared = true;

			IsBusy = true;

			var ml = await _cloudService.GetMitarbeiterAsync();
			foreach (var m in ml) {
				_mitarbeiter.Add(new MitarbeiterModel(m));
			}

			if (_editcreateArbeitszeit != null) {
				foreach (var twe in _editcreateArbeitszeit.Mitarbeiter) {
					// First requires each employee already chosen in the editor to be among the
					// loaded ones; if one is not, it throws InvalidOperationException.
					_mitarbeiter.Where((n) => n.Id == twe.Id).First().Selected = true;
				}
			}

			if (_createPartieZeit != null) {
				foreach (ZeiteintragViewModel t in _createPartieZeit.Zeiten) {
					_mitarbeiter.Where((n) => n.Id == t.MitarbeiterId).First().Selected = true;
				}

			}

			// Mitarbeiter is computed, so bindings only see the loaded items after this
			// notification.
			OnPropertyChanged("Mitarbeiter");

			IsBusy = false;
		}

		public ObservableCollection<MitarbeiterModel> Mitarbeiter
		{
			get {
				// Each read builds a new collection from the items whose Bezeichnung contains the
				// search text, ignoring case. Example: search "MA" keeps "Maier" and "Hofmann",
				// and an empty search text keeps everyone because Contains("") is true.
				var collection = new ObservableCollection<MitarbeiterModel>();
				if (_mitarbeiter != null) {
					var filtered = _mitarbeiter.Where(x => x.Bezeichnung.ToLower().Contains(_searchText.ToLower()));
					if (filtered != null && filtered.Any())
						collection = new ObservableCollection<MitarbeiterModel>(filtered);
				}
				return collection;
			}
		}

		public MitarbeiterModel SelectedMitarbeiter
		{
			get {
				return _selectedMitarbeiter;
			}
			set {
				if (_selectedMitarbeiter != value) {
					_selectedMitarbeiter = value;
					OnPropertyChanged("SelectedMitarbeiter");
				}
			}
		}

		public string SearchText
		{
			get
			{
				return _searchText;
			}
			set
			{
				if (_searchText != value)
				{
					// Null is stored as an empty string so the ToLower call in the filter cannot
					// throw; Search then re-raises Mitarbeiter to refresh the shown list.
					_searchText = value ?? string.Empty;
					OnPropertyChanged("SearchText");
					Search.Execute(null);
				}
			}
		}

		RelayCommand _search;
		public RelayCommand Search
		{
			get
			{
				return _search ?? (_search = new RelayCommand(SearchExecute));
			}
		}

		public void SearchExecute(object obj)
		{
			OnPropertyChanged("Mitarbeiter");
		}

		RelayCommand _setLastMitarbeiter;

		public RelayCommand SetLastMitarbeiter
		{
			get
			{
				return _setLastMitarbeiter ?? (_setLastMitarbeiter = new RelayCommand(SetLastMitarbeiterExecute, CanSetLastMitarbeiter));
			}
		}

		public void SetLastMitarbeiterExecute(object obj)
		{
			// Only visible (filtered) employees are touched: each is ticked exactly when its Id is
			// in the last saved choice and unticked otherwise.
			foreach (var m in Mitarbeiter) {
				m.Selected = _lastMitarbeiter.Any((x) => x.Id == m.Id);
			}
		}

		public bool CanSetLastMitarbeiter(object obj)
		{
			return _lastMitarbeiter.Any();
		}

		RelayCommand _toggleSelected;
		public RelayCommand ToggleSelected
		{
			get
			{
				return _toggleSelected ?? (_toggleSelected = new RelayCommand(ToggleSelectedExecute));
			}
		}

		public void ToggleSelectedExecute(object obj)
		{
			// Requires a highlighted row; with SelectedMitarbeiter null this throws
			// NullReferenceException.
			SelectedMitarbeiter.Selected = !SelectedMitarbeiter.Selected;
		}


		Command _save;
		public Command Save
		{
			get
			{
				// CanSave is re-queried because every notification from this view model calls
				// ChangeCanExecute.
				return _save ?? (_save = new Command(async () => await SaveExecute(), CanSave));
			}
		}

		public async Task SaveExecute()
		{
			if (IsBusy)
				return;
			IsBusy = true;

			// Taken from the full list, so ticked employees hidden by the current search are kept
			// too.
			_lastMitarbeiter = _mitarbeiter.Where((x) => x.Selected).ToList();

			// Beleg mode: each ticked employee gets a copy of the Beleg's last work time (Von,
			// Bis, Stunden, activity). Example: last entry 07:00 with no end and two ticked
			// employees gives two new open entries, and InArbeit is set.
			if (_beleg != null && _beleg.Arbeitszeiten != null && _beleg.Arbeitszeiten.Count > 0) {
				var letzteArbeitszeit = _beleg.Arbeitszeiten.Last();
				var mitarbeiter = _mitarbeiter.Where(m => m.Selected).Select(n => n.Mitarbeiter).ToList();

				foreach (var m in mitarbeiter) {
					var az = new Arbeitszeit();
					az.Von = letzteArbeitszeit.Arbeitszeit.Von;
					az.Bis = letzteArbeitszeit.Arbeitszeit.Bis;
					az.Stunden = letzteArbeitszeit.Arbeitszeit.Stunden;
					az.TaetigkeitVorlageId = letzteArbeitszeit.TaetigkeitVorlageId;

					// One awaited cloud lookup of the activity template per employee, used to copy
					// its NichtVerrechenbar flag.
					var t =  await _cloudService.GetTaetigkeitVorlageByIdAsync(az.TaetigkeitVorlageId);
					az.NichtVerrechenbar = t.NichtVerrechenbar;

					await _beleg.AddArbeitszeitAsync(new ArbeitszeitViewModel(az, _beleg, m));
					if (!az.Bis.HasValue)
						_beleg.InArbeit = true;
				}
			}
			else {
				if (_editcreateArbeitszeit != null) {
					_editcreateArbeitszeit.Mitarbeiter = new ObservableCollection<MitarbeiterModel>(_mitarbeiter.Where(m => m.Selected).ToList());
				}

				if (_createPartieZeit != null) {
					// Partie mode needs at least one ticked employee; otherwise an alert goes out
					// through the "ShowAlert" message, IsBusy is reset and the page stays open.
					if (_mitarbeiter.Where(m => m.Selected).Count() == 0) {
						var msg = new DisplayAlertMessage();
						msg.Title = "Es muss mindestens ein Mitarbeiter ausgewählt werden";
						msg.Message = "In der Partieerfassung muss mindestens ein Mitarbeiter ausgewählt werden.";
						MessagingCenter.Send<Application, DisplayAlertMessage>(Xamarin.Forms.Application.Current, "ShowAlert", msg);
						IsBusy = false;
						return;
					}
					// Runs over the whole list, so employees hidden by the search count too.
					foreach (var m in _mitarbeiter) {
						if (m.Selected)
							await _createPartieZeit.AddMitarbeiter(m.Id);
						else
							_createPartieZeit.RemoveMitarbeiter(m.Id);
					}
				}
			}

			IsBusy = false;
			await _navi.PopAsync();
		}

		public bool CanSave()
		{
			// Save is allowed when any employee is ticked, and also whenever a row is highlighted,
			// even if none is ticked.
			if (SelectedMitarbeiter == null) {
				return _mitarbeiter.Any((x) => x.Selected);
			}
			else
				return true;
		}

		public override void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			base.OnPropertyChanged(propertyName);
			Save.ChangeCanExecute();
		}

	}


	/// <summary>
	/// Wraps a Mitarbeiter record for binding and adds a Selected flag that exists only on the
	/// wrapper.
	/// </summary>
	public class MitarbeiterModel : ModelBase
	{
		private Mitarbeiter _mitarbeiter;
		private bool _selected;

		public MitarbeiterModel(Mitarbeiter mitarbeiter)
		{
			_mitarbeiter = mitarbeiter;
		}

		public Mitarbeiter Mitarbeiter
		{
			get {
				return _mitarbeiter;
			}
			set {
				_mitarbeiter = value;
			}
		}

		public string Id
		{
			get {
				// Like every getter here, reads from the wrapped record, so a null record throws
				// on access.
				return _mitarbeiter.Id;
			}
		}

		public string ExternId
		{
			get {
				return _mitarbeiter.ExternId;
			}
			set {
				// Setters write into the wrapped record, raise the change notification and flag
				// the property through SetChanged; an unchanged value does nothing.
				if (_mitarbeiter.ExternId != value) {
					_mitarbeiter.ExternId = value;
					OnPropertyChanged("ExternId");
					SetChanged(true, "ExternId");
				}
			}
		}

		public string Bezeichnung
		{
			get {
				return _mitarbeiter.Bezeichnung;
			}
			set {
				if (_mitarbeiter.Bezeichnung != value) {
					_mitarbeiter.Bezeichnung = value;
					OnPropertyChanged("Bezeichnung");
					SetChanged(true, "Bezeichnung");
				}
			}
		}

		public double VKB
		{
			get {
				return _mitarbeiter.VKB;
			}
			set {
				if (_mitarbeiter.VKB != value) {
					_mitarbeiter.VKB = value;
					OnPropertyChanged("VKB");
					SetChanged(true, "VKB");
				}
			}
		}

		public double VKN
		{
			get {
				return _mitarbeiter.VKN;
			}
			set {
				if (_mitarbeiter.VKN != value) {
					_mitarbeiter.VKN = value;
					OnPropertyChanged("VKN");
					SetChanged(true, "VKN");
				}
			}
		}

		public double Faktor1
		{
			get {
				return _mitarbeiter.Faktor1;
			}
			set {
				if (_mitarbeiter.Faktor1 != value) {
					_mitarbeiter.Faktor1 = value;
					OnPropertyChanged("Faktor1");
					SetChanged(true, "Faktor1");
				}
			}
		}

		public double EP
		{
			get {
				return _mitarbeiter.EP;
			}
			set {
				if (_mitarbeiter.EP != value) {
					_mitarbeiter.EP = value;
					OnPropertyChanged("EP");
					SetChanged(true, "EP");
				}
			}
		}

		public bool Selected
		{
			get {
				return _selected;
			}
			set {
				if (_selected != value) {
					_selected = value;
					OnPropertyChanged("Selected");
					// Selected is flagged through SetChanged like the record fields, although it
					// is not stored in the record.
					SetChanged(true, "Selected");
				}
			}
		}
	}

}

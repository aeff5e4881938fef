/*
 * Opens a page for creating, copying or editing a Beleg, and edits go straight into a
 * BelegViewModel. The constructor picks the mode, fills the record or takes a snapshot of it,
 * clears the changed flag and pushes the page, so constructing the object is what shows the
 * screen. The selection commands hand the same BelegViewModel, or this object, to list and date
 * pages that write into it. Backing out with changes asks for confirmation and, when editing,
 * restores the snapshot. SaveExecute either adds a new record to the parent's list and opens it,
 * or saves the existing record and pops the page.
 */
using System;
using Xamarin.Forms;

using peltanix.Helpers;
using peltanix.Views;
using Microsoft.AppCenter.Analytics;

namespace peltanix
{
    public class EditCreateBelegViewModel : ViewModelBase
    {
        INavigation _navi;
        ICloudService cloudService;

        EditCreateBeleg _page;
        MainViewModel _vm;

        /// <summary>
        /// Snapshot of the header and address fields, taken only in edit mode. It stays null when
        /// creating or copying, and OnBackButtonPressed uses that to skip the restore.
        /// </summary>
        Beleg _undoBeleg;
        BelegViewModel _beleg;
        /// <summary>
        /// True for new and copied records; it lets the customer pickers ignore the address lock.
        /// </summary>
        bool isCreate;

        public EditCreateBelegViewModel(INavigation Navi, MainViewModel parent, BelegViewModel beleg = null, string Belegart = "", bool copy = false)
        {
            cloudService = ServiceLocator.Instance.Resolve<ICloudService>();
            _navi = Navi;
            _beleg = beleg;
            _vm = parent;

            // The single | evaluates both operands, and either one gives create mode. If copy is
            // true but beleg is null, the copy branch below is skipped and the record is built
            // from Belegart instead.
            if (_beleg == null | copy)
            {
                isCreate = true;

                var record = new Beleg();

                // Copy mode: only the fields listed here move into a fresh Beleg, with " (Kopie)"
                // appended to the subject and the title. The source is only read.
                if (copy && beleg != null)
                {
                    Title = _beleg.Betreff + " (Kopie)";
                    record.Belegart = _beleg.Belegart;
                    record.Belegtyp = _beleg.Belegtyp;
                    record.KeinePreise = _beleg.KeinePreise;
                    record.Betreff = _beleg.Betreff + " (Kopie)";
                    record.GeschaeftsfallId = _beleg.GeschaeftsfallId;
                    record.Bearbeiter = _beleg.Bearbeiter;
                    record.BemerkungIntern = _beleg.BemerkungIntern;
                    record.BemerkungMonteur = _beleg.BemerkungMonteur;
                    record.BemerkungMonteurOffen = _beleg.BemerkungMonteurOffen;
                    record.Termindatum = _beleg.Termindatum;
                    record.KundeId = _beleg.KundeId;
                    record.ReTitel = _beleg.ReTitel;
                    record.ReName1 = _beleg.ReName1;
                    record.ReName2 = _beleg.ReName2;
                    record.ReName3 = _beleg.ReName3;
                    record.ReName4 = _beleg.ReName4;
                    record.ReAdr1 = _beleg.ReAdr1;
                    record.ReAdr2 = _beleg.ReAdr2;
                    record.RePLZ = _beleg.RePLZ;
                    record.ReOrt = _beleg.ReOrt;
                    record.ReTel = _beleg.ReTel;
                    record.ReMail = _beleg.ReMail;
                    record.LiefTitel = _beleg.LiefTitel;
                    record.LiefName1 = _beleg.LiefName1;
                    record.LiefName2 = _beleg.LiefName2;
                    record.LiefName3 = _beleg.LiefName3;
                    record.LiefName4 = _beleg.LiefName4;
                    record.LiefAdr1 = _beleg.LiefAdr1;
                    record.LiefAdr2 = _beleg.LiefAdr2;
                    record.LiefPLZ = _beleg.LiefPLZ;
                    record.LiefOrt = _beleg.LiefOrt;
                    record.LiefTel = _beleg.LiefTel;
                    record.LiefMail = _beleg.LiefMail;
                }
                else
                {
                    // New mode looks up the type by its Bezeichnung. If nothing matches, the
                    // title, the type fields, the price flag and the appointment keep the Beleg
                    // defaults, and only the Bearbeiter below is set.
                    var belegtyp = BelegtypHelper.GetBelegtypByBezeichnung(Belegart);

                    if (belegtyp != null)
                    {
                        Title = "Neu: " + belegtyp.Bezeichnung;
                        record.Belegart = belegtyp.Typ;
                        record.Belegtyp = belegtyp.Bezeichnung;
                        record.KeinePreise = !belegtyp.MitPreisen;
                        // This is the same default start that EditDatumViewModel uses when a Beleg
                        // has no Termindatum.
                        record.Termindatum = TimeHelper.IncrementTime(DateTime.Now);
                    }

                    record.Bearbeiter = Settings.LastSachbearbeiter;
                }

                // This applies to both new and copied records, so a copy takes this flag from
                // Settings, not from its source.
                record.KeinePreiseNurGesamtsumme = Settings.KeinePreiseNurGesamtsumme;
                // The new record gets its own BelegViewModel and replaces the copy source in
                // _beleg, so from here on edits touch only the new record. BenutzerId is then set
                // to the parent's current user.
                _beleg = new BelegViewModel(_navi, record, _vm);

                _beleg.Beleg.BenutzerId = _vm.Benutzer.Id;
            }
            else
            {
                Title = _beleg.Betreff + " bearbeiten";

                // Edit mode changes the open BelegViewModel in place, so these values are kept to
                // be written back if the user discards the changes.
                _undoBeleg = new Beleg();
                _undoBeleg.Betreff = _beleg.Betreff;
                _undoBeleg.GeschaeftsfallId = _beleg.GeschaeftsfallId;
                _undoBeleg.Bearbeiter = _beleg.Bearbeiter;
                _undoBeleg.BemerkungIntern = _beleg.BemerkungIntern;
                _undoBeleg.Termindatum = _beleg.Termindatum;
                _undoBeleg.KundeId = _beleg.KundeId;

                _undoBeleg.ReTitel = _beleg.ReTitel;
                _undoBeleg.ReName1 = _beleg.ReName1;
                _undoBeleg.ReName2 = _beleg.ReName2;
                _undoBeleg.ReName3 = _beleg.ReName3;
                _undoBeleg.ReName4 = _beleg.ReName4;
                _undoBeleg.ReAdr1 = _beleg.ReAdr1;
                _undoBeleg.ReAdr2 = _beleg.ReAdr2;
                _undoBeleg.RePLZ = _beleg.RePLZ;
                _undoBeleg.ReOrt = _beleg.ReOrt;
                _undoBeleg.ReTel = _beleg.ReTel;
                _undoBeleg.ReMail = _beleg.ReMail;

                _undoBeleg.LiefTitel = _beleg.LiefTitel;
                _undoBeleg.LiefName1 = _beleg.LiefName1;
                _undoBeleg.LiefName2 = _beleg.LiefName2;
                _undoBeleg.LiefName3 = _beleg.LiefName3;
                _undoBeleg.LiefName4 = _beleg.LiefName4;
                _undoBeleg.LiefAdr1 = _beleg.LiefAdr1;
                _undoBeleg.LiefAdr2 = _beleg.LiefAdr2;
                _undoBeleg.LiefPLZ = _beleg.LiefPLZ;
                _undoBeleg.LiefOrt = _beleg.LiefOrt;
                _undoBeleg.LiefTel = _beleg.LiefTel;
                _undoBeleg.LiefMail = _beleg.LiefMail;
            }

            // The flag is cleared after the setup above, so these assignments don't count as user
            // edits and the back button prompts only after real changes.
            Beleg.SetChanged(false);

            _page = new EditCreateBeleg();
            _page.BindingContext = this;
            _navi.PushAsync(_page);
        }

        public BelegViewModel Beleg
        {
            get
            {
                return _beleg;
            }

            set
            {
                if (_beleg != value)
                {
                    _beleg = value;
                    OnPropertyChanged("Beleg");
                }
            }
        }

        /// <summary>
        /// The setting is read on every access, but no change notification is raised when it
        /// changes.
        /// </summary>
        public bool CanEditAdresse
        {
            get
            {
                return !Settings.KeineAdresseAendern;
            }
        }

        /// <summary>
        /// Returning true consumes the back press while the confirmation is shown, and the page is
        /// then left only through the PopAsync in the accept handler. With no changes it returns
        /// false, and normal back navigation proceeds.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            if (Beleg.HasChanged)
            {
                DisplayAlertMessage msg = new DisplayAlertMessage();
                msg.Title = "Änderungen verwerfen?";
                msg.Message = "Möchten Sie die Änderungen verwerfen?";
                msg.Accept = "Verwerfen";
                msg.Cancel = "Abbrechen";

                // Runs once the alert closes. Abbrechen passes false and leaves both the edits and
                // the page in place.
                msg.OnCompleted += accept =>
                {
                    if (accept)
                    {
                        // Only edit mode has a snapshot. New and copied records are simply dropped
                        // by popping, because SaveExecute adds them to the parent list only after
                        // saving.
                        if (_undoBeleg != null)
                        {
                            Beleg.Betreff = _undoBeleg.Betreff;
                            Beleg.BemerkungIntern = _undoBeleg.BemerkungIntern;
                            Beleg.GeschaeftsfallId = _undoBeleg.GeschaeftsfallId;
                            Beleg.Bearbeiter = _undoBeleg.Bearbeiter;
                            Beleg.Termindatum = _undoBeleg.Termindatum;
                            Beleg.KundeId = _undoBeleg.KundeId;
                            Beleg.ReTitel = _undoBeleg.ReTitel;
                            Beleg.ReName1 = _undoBeleg.ReName1;
                            Beleg.ReName2 = _undoBeleg.ReName2;
                            Beleg.ReName3 = _undoBeleg.ReName3;
                            Beleg.ReName4 = _undoBeleg.ReName4;
                            Beleg.ReAdr1 = _undoBeleg.ReAdr1;
                            Beleg.ReAdr2 = _undoBeleg.ReAdr2;
                            Beleg.RePLZ = _undoBeleg.RePLZ;
                            Beleg.ReOrt = _undoBeleg.ReOrt;
                            Beleg.ReTel = _undoBeleg.ReTel;
                            Beleg.ReMail = _undoBeleg.ReMail;
                            Beleg.LiefTitel = _undoBeleg.LiefTitel;
                            Beleg.LiefName1 = _undoBeleg.LiefName1;
                            Beleg.LiefName2 = _undoBeleg.LiefName2;
                            Beleg.LiefName3 = _undoBeleg.LiefName3;
                            Beleg.LiefName4 = _undoBeleg.LiefName4;
                            Beleg.LiefAdr1 = _undoBeleg.LiefAdr1;
                            Beleg.LiefAdr2 = _undoBeleg.LiefAdr2;
                            Beleg.LiefPLZ = _undoBeleg.LiefPLZ;
                            Beleg.LiefOrt = _undoBeleg.LiefOrt;
                            Beleg.LiefTel = _undoBeleg.LiefTel;
                            Beleg.LiefMail = _undoBeleg.LiefMail;
                        }

                        _navi.PopAsync();
                    }
                };

                MessagingCenter.Send(Xamarin.Forms.Application.Current, "ShowAlert", msg);

                return true;
            }
            else
            {
                return false;
            }
        }

        RelayCommand _selectGeschaeftsfall;
        public RelayCommand SelectGeschaeftsfall
        {
            get
            {
                return _selectGeschaeftsfall ?? (_selectGeschaeftsfall = new RelayCommand(SelectGeschaeftsfallExecute));
            }
        }

        public void SelectGeschaeftsfallExecute(object obj)
        {
            // The list page receives this object and sets Beleg.GeschaeftsfallId on it when the
            // user confirms a selection.
            new GeschaeftsfallListeViewModel(_navi, editcreateBeleg: this);
        }


        RelayCommand _selectKunde;
        public RelayCommand SelectKunde
        {
            get
            {
                return _selectKunde ?? (_selectKunde = new RelayCommand(SelectKundeExecute));
            }
        }

        public void SelectKundeExecute(object obj)
        {
            // The customer picker is blocked only when all three conditions hold: the address lock
            // is on, the record already existed, and its ExternId is not blank. Example: with
            // KeineAdresseAendern on, editing a Beleg whose ExternId is set does nothing, while a
            // new record, or one with a blank ExternId, still opens the list.
            if (IsBusy || (!CanEditAdresse && !isCreate && !string.IsNullOrWhiteSpace(Beleg.ExternId)))
                return;

            // IsBusy covers only the synchronous constructor call and is cleared before the user
            // picks anything.
            IsBusy = true;

            new KundenListeViewModel(_navi, _beleg, false);

            IsBusy = false;
        }

        RelayCommand _selectLieferKunde;
        public RelayCommand SelectLieferKunde
        {
            get
            {
                return _selectLieferKunde ?? (_selectLieferKunde = new RelayCommand(SelectLieferKundeExecute));
            }
        }

        /// <summary>
        /// Same guard and flow as SelectKundeExecute; the only difference is the true passed as the
        /// last argument.
        /// </summary>
        public void SelectLieferKundeExecute(object obj)
        {
            if (IsBusy || (!CanEditAdresse && !isCreate && !string.IsNullOrWhiteSpace(Beleg.ExternId)))
                return;

            IsBusy = true;

            new KundenListeViewModel(_navi, _beleg, true);

            IsBusy = false;
        }

        RelayCommand _editTermin;
        public RelayCommand EditTermin
        {
            get
            {
                return _editTermin ?? (_editTermin = new RelayCommand(EditTerminExecute));
            }
        }

        public void EditTerminExecute(object obj)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            // The date page gets the BelegViewModel itself and writes the appointment fields into
            // it when it saves.
            new EditDatumViewModel(_navi, _beleg);

            IsBusy = false;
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
        /// async void means the caller cannot await this, so IsBusy is the only guard against a
        /// second save while one is still running.
        /// </summary>
        public async void SaveExecute(object obj)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            // A null Id marks a record that hasn't been stored yet, which covers both new and
            // copied records.
            if (_beleg.Id == null)
            {
                // Remembered so that the next new Beleg starts with this Bearbeiter.
                Settings.LastSachbearbeiter = _beleg.Bearbeiter;

                // Sets the changed flag before SaveBelegExecute, undoing the constructor's
                // SetChanged(false) even when the user edited nothing.
                _beleg.SetChanged(true);

                await _beleg.SaveBelegExecute();

                // The record joins the parent list only after the save. The edit page is removed
                // from the stack rather than popped, and the parent's selection command then runs
                // for the new record.
                _vm.BelegListe.Add(_beleg);
                _navi.RemovePage(_page);
                _vm.SelectedBeleg = _beleg;
                _vm.SelectBelegExecute(null);
            }
            else
            {
                // When the Geschaeftsfall has changed, every Arbeitszeit of the record is moved to
                // the new one before saving. The comparison reads _undoBeleg, which the
                // constructor fills in edit mode.
                if (_beleg.GeschaeftsfallId != _undoBeleg.GeschaeftsfallId)
                {
                    foreach (var item in _beleg.Arbeitszeiten)
                    {
                        item.GeschaeftsfallId = _beleg.GeschaeftsfallId;
                    }
                }

                await _beleg.SaveBelegExecute();
                await _navi.PopAsync();
            }

            IsBusy = false;
        }
    }
}

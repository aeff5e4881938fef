/*
 * Drives the closing of a Beleg. The private constructor copies a setting and a mail address into
 * bound properties, chooses a tablet/desktop or phone signature page, binds that page to itself
 * and starts pushing it. CreateAsync then runs InitializeAsync, which opens the start/stop-work
 * flow when the Beleg is still InArbeit. The BelegFertigstellen command asks for confirmation
 * through a "ShowAlert" message. If the user accepts, it stores the signature image, marks the
 * Beleg closed, saves it, offers a sync and leaves the page.
 */
using peltanix.Controls;
using peltanix.Helpers;
using peltanix.Views;
using PCLStorage;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace peltanix
{
    public class BelegAbschlussViewModel : ViewModelBase
    {
        private INavigation _navi;
        private MainViewModel _vm;
        private BelegViewModel _beleg;
        private Page _page;
        private JalvevikSignaturePad _signaturePad;

        private string _notificationEmail;
        private bool _showKundenEmail;


        /// <summary>
        /// Private, so callers go through CreateAsync, which also runs InitializeAsync. The
        /// signature page push starts here, before InitializeAsync can open its own page.
        /// </summary>
        private BelegAbschlussViewModel(INavigation navi, MainViewModel vm, BelegViewModel beleg)
        {
            _navi = navi;
            _vm = vm;
            _beleg = beleg;

            // The customer email field is hidden when Settings.KeineMailKunde is set.
            ShowKundenEmail = !Settings.KeineMailKunde;

            if (String.IsNullOrEmpty(_beleg.LiefMail))
            {
                NotificationEmail = _beleg.ReMail;
            }
            else
            {
                NotificationEmail = _beleg.LiefMail;
            }

            // Desktop and tablet get the large signature layout and every other idiom gets the
            // phone layout; both pages expose a pad named jalvevikSignaturePad.
            if(Device.Idiom == TargetIdiom.Desktop || Device.Idiom == TargetIdiom.Tablet)
            {
                var page = new BelegSignaturePage();
                _signaturePad = page.jalvevikSignaturePad;
                _page = page;
            }
            else
            {
                var page = new Views.Handy.BelegSignaturePageHandy();
                _signaturePad = page.jalvevikSignaturePad;
                _page = page;
            }
            _page.BindingContext = this;
            _navi.PushAsync(_page);            
        }

        /// <summary>
        /// The start/stop-work flow runs, with true as its last argument, only when the Beleg is
        /// still marked InArbeit. Otherwise this returns at once.
        /// </summary>
        private async Task<BelegAbschlussViewModel> InitializeAsync()
        {
            if(_beleg.InArbeit == true)
            {
                await StarteBeendeArbeitViewModel.CreateAsync(_navi, _vm, _beleg, true);
            }
            return this;
        }

        public static Task<BelegAbschlussViewModel> CreateAsync(INavigation navi, MainViewModel vm, BelegViewModel beleg)
        {
            var viewModel = new BelegAbschlussViewModel(navi, vm, beleg);
            return viewModel.InitializeAsync();
        }

        public string NotificationEmail
        {
            get { return _notificationEmail; }
            set
            {
                if (_notificationEmail != value)
                {
                    _notificationEmail = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool DatenschutzAkzeptiert
        {
            // This reads and writes the nested Beleg object directly, so toggling changes the data
            // that SaveBelegExecute later stores.
            get { return _beleg.Beleg.DatenschutzAkzeptiert; }
            set
            {
                if(DatenschutzAkzeptiert != value)
                {
                    _beleg.Beleg.DatenschutzAkzeptiert = value;
                    OnPropertyChanged();
                }
            }
        }

        public string UnterschriftName
        {
            get
            {
                return _beleg.UnterschriftName;
            }
            set
            {
                if (_beleg.UnterschriftName != value)
                {
                    _beleg.UnterschriftName = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Titel
        {
            // Derived from Betreff. For example, "Wartung" becomes "Wartung abschließen".
            get { return _beleg.Betreff + " abschließen"; }
        }

        public bool ShowKundenEmail
        {
            get { return _showKundenEmail; }
            set
            {
                if (_showKundenEmail != value)
                {
                    _showKundenEmail = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool DsgvoCheckVisible
        {
            // The privacy checkbox is shown only when DsgvoText has non-whitespace content.
            get { return !string.IsNullOrWhiteSpace(Settings.DsgvoText); }
        }


        private RelayCommand _belegFertigstellen;
        public RelayCommand BelegFertigstellen
        {
            // Created on first access and cached, so bindings always get the same command
            // instance.
            get { return _belegFertigstellen ?? (_belegFertigstellen = new RelayCommand(BelegFertigstellenExecute)); }
        }

        /// <summary>
        /// IsBusy guards only the building and sending of the alert. It is cleared at the end of
        /// this method, while the user's answer is handled later in OnCompleted.
        /// </summary>
        public void BelegFertigstellenExecute(object obj)
        {
            if (IsBusy)
                return;
            IsBusy = true;

            var title = "Beleg abschließen";
            var message = "Möchten Sie diesen Beleg wirklich abschließen?\nDer Beleg kann danach nicht mehr verändert werden.";

            // A blank pad changes only the wording to a warning. Closing without a signature is
            // still allowed.
            if (_signaturePad.GetIsBlank())
            {
                title = "Keine Unterschrift!";
                message = "Der Beleg wurde nicht unterschrieben!\n\nMöchten Sie diesen Beleg trotzdem abschließen?\nDer Beleg kann danach nicht mehr verändert werden.";
            }

            var displayAlert = new DisplayAlertMessage
            {
                Title = title,
                Message = message,
                Accept = "Abschließen",
                Cancel = "Nicht abschließen"
            };

            // Everything in this handler runs only on accept. Cancelling leaves the Beleg
            // untouched.
            displayAlert.OnCompleted += async (accept) =>
            {
                if (accept)
                {
                    // A failure while writing the signature shows an error message but does not
                    // stop the closing. The Beleg is still marked closed and saved below.
                    try
                    {
                        var unterschrift = await _signaturePad.GetImageAsync();
                        if (unterschrift != null)
                        {
                            IFolder localStorage = FileSystem.Current.LocalStorage;
                            // OpenIfExists lets repeated closings reuse the existing Unterschrift
                            // folder instead of failing.
                            await localStorage.CreateFolderAsync("Unterschrift", CreationCollisionOption.OpenIfExists);
                            IFile file;
                            // UWP gets a gif file at the relative path. Other platforms get a png
                            // whose path is combined with localStorage.Path. ReplaceExisting
                            // overwrites an earlier signature for the same Id.
                            if (Device.RuntimePlatform == Device.UWP)
                            {
                                file = await localStorage.CreateFileAsync(StorageHelper.GetLocalBelegUnterschriftPath(_beleg.Id, "gif"), CreationCollisionOption.ReplaceExisting);
                            }
                            else
                            {
                                file = await localStorage.CreateFileAsync(System.IO.Path.Combine(localStorage.Path, StorageHelper.GetLocalBelegUnterschriftPath(_beleg.Id, "png")), CreationCollisionOption.ReplaceExisting);
                            }

                            using (var stream = await file.OpenAsync(FileAccess.ReadAndWrite))
                            {
                                // Rewinds the image stream so the copy starts from its first byte.
                                unterschrift.Position = 0;
                                await unterschrift.CopyToAsync(stream);
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        NavigationHelper.ShowExceptionMessage(ErrorCodes.ErrorCode.CM_ERROR_SIGNATURE, e, "BelegFertigstellenExecute");
                    }

                    _beleg.Abgeschlossen = true;
                    _beleg.InArbeit = false;
                    _beleg.AbschlussDatum = DateTime.Now;
                    _beleg.DrivingDirections = string.Empty;

                    // Appends the Id and a pipe. For example, an empty setting becomes "42|" and
                    // then "42|43|". Existing entries are not checked, so the same Id can appear
                    // twice.
                    Settings.BelegNotifications += _beleg.Id + "|";

                    if(!string.IsNullOrEmpty(NotificationEmail))
                    {
                        _beleg.NotificationEmail = NotificationEmail.Trim().Replace(' ', ';');
                    }

                    // Saving happens before the sync prompt, so a sync started below runs after
                    // the closed state is stored.
                    await _beleg.SaveBelegExecute();

                    bool sync = false;
                    // The sync question is asked only when connected; offline, sync stays false.
                    if (_vm.IsConnected)
                        sync = await _page.DisplayAlert("Jetzt synchronisieren?", "Möchten Sie jetzt gleich einen Sync starten?", "Synchronisieren", "Nicht synchronisieren");

                    // The signature page is removed from the stack, then PopAsync goes back one
                    // level. A chosen sync starts only after this navigation.
                    _navi.RemovePage(_page);
                    await _navi.PopAsync();

                    if (sync)
                        _vm.SyncExecute(null);
                }
            };
            MessagingCenter.Send(Xamarin.Forms.Application.Current, "ShowAlert", displayAlert);
            IsBusy = false;
        }

        private RelayCommand _toggleDsgvo;
        public RelayCommand ToggleDsgvo
        {
            get
            {
                // Flips acceptance through the property setter, so the change reaches the nested
                // Beleg and raises a notification.
                return _toggleDsgvo ?? (_toggleDsgvo = new RelayCommand(
                    (obj) => { DatenschutzAkzeptiert = !DatenschutzAkzeptiert; }
                ));
            }
        }
    }
}

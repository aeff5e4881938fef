/*
 * Runs a data sync with the cloud service on a modal page. SyncAsync creates a cancellation
 * source, upgrades to a master-data (Stamm) sync when none has ever completed, and pushes the
 * page. When online, it then passes the token and itself to the cloud service. CancelSync cancels
 * through that shared source, and QuitSyncAsync closes the page and broadcasts "SyncFinished".
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

using Xamarin.Forms;

using peltanix.Helpers;
using peltanix.Views;

namespace peltanix
{
	public class SyncViewModel : ViewModelBase
	{
		private INavigation _navi;
		ICloudService cloudService;
		/// <summary>
		/// Set only while a sync runs; it is cleared in finally and on cancel, which CanCancelSync
		/// relies on.
		/// </summary>
		CancellationTokenSource cts;

		public MainViewModel _vm;

		SyncPage _page;

		bool _stammsync;
		string _status;
		string _status2;


		public SyncViewModel(INavigation navi, MainViewModel vm, bool stammsync = false)
		{
			cloudService = ServiceLocator.Instance.Resolve<ICloudService>();
			_stammsync = stammsync;
			_navi = navi;
			_vm = vm;
		}

		public SyncPage Page
		{
			get {
				return _page;
			}
		}

		public string Status
		{
			get
			{
				return _status;
			}
			set
			{
				if (_status != value)
				{
					_status = value;
					OnPropertyChanged("Status");
				}
			}
		}

		public string Status2
		{
			get
			{
				return _status2;
			}
			set
			{
				if (_status2 != value)
				{
					_status2 = value;
					OnPropertyChanged("Status2");
				}
			}
		}

		public async Task SyncAsync()
		{
			if (IsBusy)
				return;
			IsBusy = true;

			cts = new CancellationTokenSource();
			CancellationToken cancelToken = cts.Token;

			cancelToken.ThrowIfCancellationRequested();

			// A stored flag saying master data was never synced turns any sync into a full one.
			_stammsync = _stammsync || !peltanix.Helpers.Settings.HasStammSynced;

			_page = new SyncPage();
			_page.BindingContext = this;

			await _navi.PushModalAsync(_page);

			// When offline, the alert is shown on the already pushed page and no sync starts.
			if (!_vm.IsConnected) {
				var err = peltanix.Helpers.ErrorCodes.ErrorCode.CM_ERROR_NONETWORK;
				await _page.DisplayAlert(peltanix.Helpers.ErrorCodes.GetErrorCodeTitle(err), peltanix.Helpers.ErrorCodes.GetErrorCodeDescription(err), "OK");
				return;
			}

			try
			{
				await cloudService.SyncAsync(cancelToken, this, _stammsync);
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				// Clears the source whether the sync succeeds or throws, so cancelling is no
				// longer offered; exceptions still reach the caller.
				cts = null;
			}

			Status = "[Daten werden verarbeitet ...]";

			IsBusy = false;

		}

		public async Task QuitSyncAsync()
		{
			// The page is popped before the message, so listeners react with the sync page already
			// off the stack.
			await _navi.PopModalAsync();
			MessagingCenter.Send<ViewModelBase>(this, "SyncFinished");
		}

		RelayCommand _cancelSync;
		public RelayCommand CancelSync
		{
			get
			{
				return _cancelSync ?? (_cancelSync = new RelayCommand(CancelSyncExecute, CanCancelSync));
			}
		}

		public void CancelSyncExecute(object obj)
		{
			if (cts != null)
			{
				Status = "[wird abgebrochen ...]";
				Status2 = string.Empty;
				cts.Cancel();
				cts = null;
			}
			IsBusy = false;
		}

		bool CanCancelSync(object obj)
		{
			// Cancelling is only offered while MainViewModel is refreshing, a source exists and a
			// master sync has completed before, so a first full sync cannot be cancelled through
			// this command.
			return _vm.IsRefreshing && cts != null && Settings.HasStammSynced;
		}
	}
}

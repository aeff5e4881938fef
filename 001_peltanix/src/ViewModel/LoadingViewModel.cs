/*
 * Runs a caller-supplied async job behind a modal loading page whose status texts bind to this
 * view model, and lets the user cancel that job. ShowLoadingPage creates a fresh
 * CancellationTokenSource for each run and passes its token, together with the view model itself,
 * to the job; CancelCommand cancels that source. The page is pushed here but not popped, so the
 * job or its caller closes it with QuitLoadingPage.
 */
using peltanix.Views;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace peltanix.ViewModel
{
    public class LoadingViewModel: ViewModelBase
    {
        private INavigation _navi;
        private CancellationTokenSource cancelSource;

        public LoadingViewModel(INavigation navi)
        {
            _navi = navi;
        }

        private string _loadTitle;
        public string LoadTitle
        {
            get { return _loadTitle; }
            set { SetProperty(ref _loadTitle, value, "LoadTitle"); }
        }

        private string _status;
        public string Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value, "Status"); }
        }

        private string _status2;
        public string Status2
        {
            get { return _status2; }
            set { SetProperty(ref _status2, value, "Status2"); }
        }

        private string _bottomText;
        public string BottomText
        {
            get { return _bottomText; }
            set { SetProperty(ref _bottomText, value, "BottomText"); }
        }

        public async Task ShowLoadingPage(Func<LoadingViewModel, CancellationToken, Task> workingTask)
        {
            // A second call while a run is active returns at once without running its job.
            if (IsBusy) return;
            IsBusy = true;
            cancelSource = new CancellationTokenSource();
            CancellationToken cancelToken = cancelSource.Token;
            cancelToken.ThrowIfCancellationRequested();
            LoadingPage lp = new LoadingPage();
            lp.BindingContext = this;
            await _navi.PushModalAsync(lp);
            try
            {
                await workingTask(this, cancelToken);
            }
            catch (Exception e)
            {
                // An exception after cancellation is swallowed as the expected end of a cancelled
                // job; other failures propagate to the caller, and finally still resets IsBusy.
                if (!cancelToken.IsCancellationRequested)
                    throw e;
            }
            finally
            {
                // With no source left, CanCancelExecute turns false after the run. A cancelled
                // run has already let go of both, so it leaves a run started after it alone.
                if (cancelSource != null && cancelSource.Token == cancelToken)
                {
                    cancelSource = null;
                    IsBusy = false;
                }
            }
        }

        public async Task QuitLoadingPage()
        {
            await _navi.PopModalAsync();
        }

        private RelayCommand _cancelCommand;
        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new RelayCommand(CancelExecute, CanCancelExecute));
            }
        }

        private bool CanCancelExecute(object obj)
        {
            return cancelSource != null;
        }

        public void CancelExecute(object obj)
        {
            if (cancelSource != null)
            {
                // Cancel only signals the token; the job has to observe it, and the page stays up
                // until QuitLoadingPage is called.
                Status = "[Abbruch...]";
                Status2 = string.Empty;
                cancelSource.Cancel();
                cancelSource = null;
            }
            // IsBusy is cleared even when no source is active, which lets a new ShowLoadingPage
            // run start before the cancelled job has finished.
            IsBusy = false;
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using peltanix.Droid;
using Server;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace peltanix.Tests
{
    /// <summary>
    /// Starts the program as Android would (MainActivity.OnCreate on the headless platform) against a
    /// freshly seeded backend replacement and Azurite, with its own app data folder.
    /// </summary>
    public abstract class RunningProgram : AppDataTest
    {
        public const string UserOid = "11111111-1111-1111-1111-111111111111";

        // Every test's backend listens on the same port (see PointTheAppAtThisMachine).
        private static readonly int BackendPort = FreePort();
        private static readonly int BlobPort = FreePort();
        private static Process _azurite;

        protected WebApplication Backend { get; private set; }
        protected BackendStore Store => Backend.Services.GetRequiredService<BackendStore>();
        protected App App { get; private set; }
        protected MainViewModel Main { get; private set; }

        // Set before any test touches the app: Constants.ApplicationURL and the service hosts are
        // read once per process.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void PointTheAppAtThisMachine()
        {
            var url = "http://127.0.0.1:" + BackendPort;
            Environment.SetEnvironmentVariable("PELTANIX_BACKEND_URL", url);
            Environment.SetEnvironmentVariable("PELTANIX_WEATHER_HOST", url);
            Environment.SetEnvironmentVariable("PELTANIX_MAPS_HOST", url);
            Environment.SetEnvironmentVariable("PELTANIX_BLOB_ENDPOINT", "http://127.0.0.1:" + BlobPort + "/devstoreaccount1");
            HeadlessPlatform.Start();
        }

        protected RunningProgram()
        {
            Environment.SetEnvironmentVariable("PELTANIX_USER_OID", UserOid);
            Environment.SetEnvironmentVariable("PELTANIX_IDIOM", "Tablet");
            Environment.SetEnvironmentVariable("PELTANIX_POSITION", "47.0707,15.4395");
            Environment.SetEnvironmentVariable("PELTANIX_OFFLINE", null);
            HeadlessPlatform.Reset();
        }

        /// <summary>
        /// Starts the backend (and Azurite once), then the app; returns once the first load is done
        /// (or once started holds).
        /// </summary>
        protected async Task StartAsync(string idiom = "Tablet", Func<bool> started = null)
        {
            await StartBackendAsync();
            await StartAppAsync(idiom, started);
        }

        /// <summary>
        /// Stops the app and starts it again on another device (a new app data folder) with the same backend.
        /// </summary>
        protected async Task StartOnNewDeviceAsync(string idiom = "Tablet")
        {
            StopApp();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(DataFolder, Guid.NewGuid().ToString("N"))).FullName);
            await StartAppAsync(idiom);
        }

        protected async Task StartAppAsync(string idiom, Func<bool> started = null)
        {
            Environment.SetEnvironmentVariable("PELTANIX_IDIOM", idiom);
            await OnMainLoop(() => new MainActivity().PerformCreate(null));
            App = (App)Application.Current;
            Main = (MainViewModel)(App.MainPage is NavigationPage navigation ? navigation.RootPage : App.MainPage).BindingContext;
            await WaitFor(started ?? (() => Main.IsRefreshed && !Main.IsBusy));
        }

        protected async Task StartBackendAsync()
        {
            StartAzurite();
            Backend = BackendServer.Build(new[] { "--urls", "http://127.0.0.1:" + BackendPort });
            await Backend.StartAsync();
        }

        protected static Task OnMainLoop(Action action) => HeadlessPlatform.InvokeAsync(action);

        protected static Task OnMainLoop(Func<Task> action) => HeadlessPlatform.InvokeAsync(action);

        protected static Task<T> OnMainLoop<T>(Func<Task<T>> action) => HeadlessPlatform.InvokeAsync(action);

        /// <summary>
        /// Waits until the condition, read on the main loop, holds.
        /// </summary>
        protected static async Task WaitFor(Func<bool> condition, int seconds = 30)
        {
            var watch = Stopwatch.StartNew();
            while (!await OnMainLoop(() => Task.FromResult(condition())))
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException("Condition not met in time; last questions: " + string.Join(" / ", HeadlessPlatform.Questions.Reverse().Take(3)));
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// Starts a sync (by default a tap on "Synchronisieren") and waits until it has finished.
        /// </summary>
        protected async Task SyncAsync(Action start = null)
        {
            var finished = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var listener = new object();
            MessagingCenter.Subscribe<ViewModelBase>(listener, "SyncFinished", sender => finished.TrySetResult(true));
            try
            {
                await OnMainLoop(start ?? (() => Main.Sync.Execute(null)));
                await finished.Task.WaitAsync(TimeSpan.FromSeconds(30));
            }
            finally
            {
                MessagingCenter.Unsubscribe<ViewModelBase>(listener, "SyncFinished");
            }
            await WaitFor(() => !Main.IsBusy);
        }

        /// <summary>
        /// The page on top of the navigation stack the view models push onto.
        /// </summary>
        protected Page TopPage()
        {
            var modal = App.MainPage.Navigation.ModalStack.LastOrDefault();
            if (modal != null) return modal;
            var navigation = App.MainPage is MasterDetailPage md ? (NavigationPage)md.Detail : (NavigationPage)App.MainPage;
            return navigation.CurrentPage;
        }

        public override void Dispose()
        {
            Backend?.StopAsync().GetAwaiter().GetResult();
            StopApp();
            base.Dispose();
            Assert.Empty(HeadlessPlatform.UnhandledExceptions);
        }

        private void StopApp()
        {
            if (Main != null)
            {
                // The next app must be the only one that answers these messages.
                MessagingCenter.Unsubscribe<Application, DisplayAlertMessage>(App, "ShowAlert");
                MessagingCenter.Unsubscribe<Application, DisplayAlertMessage>(App, "ShowActionSheet");
                MessagingCenter.Unsubscribe<ViewModelBase>(Main, "SyncFinished");
            }
        }

        private static void StartAzurite()
        {
            if (_azurite != null) return;
            var stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs"));
            var location = Path.Combine(Path.GetTempPath(), "peltanix-tests-azurite-" + BlobPort);
            _azurite = Process.Start(new ProcessStartInfo(Path.Combine(stubs, "node_modules/.bin/azurite-blob"),
                "--blobHost 127.0.0.1 --blobPort " + BlobPort + " --skipApiVersionCheck --silent --location " + location)
            { UseShellExecute = false, RedirectStandardOutput = true });
            AppDomain.CurrentDomain.ProcessExit += (s, e) => _azurite.Kill(true);
            var watch = Stopwatch.StartNew();
            while (true)
            {
                try { using (new TcpClient("127.0.0.1", BlobPort)) break; }
                catch (SocketException) when (watch.Elapsed.TotalSeconds < 30) { Task.Delay(100).Wait(); }
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}

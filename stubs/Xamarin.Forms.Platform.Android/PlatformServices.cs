// Stand-in for the Android platform services of Xamarin.Forms (what Forms.Init installs into Device): the
// main loop, named sizes, hashes, HTTP streams, isolated storage in the app data folder, and a screen of
// the chosen idiom. Nothing is drawn.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Device services for a headless Android run. Invokes and timers go to MainLoop, and hashes
    /// are lowercase hex MD5 of the UTF-8 input. Storage is a folder under local application data,
    /// and the screen comes from HeadlessDeviceInfo.
    /// </summary>
    internal sealed class HeadlessPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();

        public bool IsInvokeRequired => !MainLoop.IsMainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light in this stub, whereas the Android platform reads the theme from the
        /// device's night-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => MainLoop.StartTimer(interval, callback);

        public Ticker CreateTicker() => new LoopTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                var text = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    text.Append(b.ToString("x2"));
                return text.ToString();
            }
        }

        // Android's text sizes in scaled pixels.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage();

        /// <summary>
        /// Only prints the URI in this stub, whereas the Android platform starts an activity to
        /// view it.
        /// </summary>
        public void OpenUriAction(Uri uri) => HeadlessPlatform.Print("[OpenUri] " + uri);

        public void QuitApplication()
        {
            HeadlessPlatform.Print("[Quit]");
            MainLoop.Quit();
        }

        // Views have no native counterpart to measure.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(0, 0));
    }

    /// <summary>Animation ticks from a main-loop timer, about 60 a second.</summary>
    internal sealed class LoopTicker : Ticker
    {
        private int _run;

        protected override void EnableTimer()
        {
            var run = ++_run;
            MainLoop.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (run != _run)
                    return false;
                SendSignals(16);
                return true;
            });
        }

        protected override void DisableTimer() => _run++;
    }

    /// <summary>A tablet (800x1280 at 2x) or a phone (360x640 at 3x).</summary>
    internal sealed class HeadlessDeviceInfo : DeviceInfo
    {
        private readonly bool _phone;

        public HeadlessDeviceInfo(TargetIdiom idiom)
        {
            _phone = idiom == TargetIdiom.Phone;
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size ScaledScreenSize => _phone ? new Size(360, 640) : new Size(800, 1280);

        public override double ScalingFactor => _phone ? 3 : 2;

        public override Size PixelScreenSize => new Size(ScaledScreenSize.Width * ScalingFactor, ScaledScreenSize.Height * ScalingFactor);
    }

    /// <summary>No system styles on a headless device.</summary>
    internal sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application storage (Application.Properties) in the app data folder.</summary>
    internal sealed class FolderStorage : IIsolatedStorageFile
    {
        private static string Root => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ".isolated-storage");

        private static string Full(string path) => Path.Combine(Root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Root);
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}

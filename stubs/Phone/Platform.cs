// Part of the phone stand-in: the platform services that a phone's Xamarin.Forms renderer
// registers (UI thread, timers, ticker, named sizes, the app's file store and property store,
// screen info), without drawing anything.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    internal sealed class PlatformServices : IPlatformServices
    {
        private readonly UiThread ui;
        private readonly string storeFolder;

        public PlatformServices(UiThread ui, string storeFolder)
        {
            this.ui = ui;
            this.storeFolder = storeFolder;
        }

        public bool IsInvokeRequired => !ui.IsCurrent;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always light in this stub, whereas on a phone it follows the device's theme setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => ui.Post(_ => action(), null);
        public Ticker CreateTicker() => new PhoneTicker(ui);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: case NamedSize.Subtitle: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 28;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                return response.IsSuccessStatusCode ? new MemoryStream(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false)) : null;
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(storeFolder);

        /// <summary>
        /// This stub only prints the address; on a phone Device.OpenUri hands it to another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[phone] open " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => ui.Post(__ =>
            {
                if (!callback()) timer.Dispose();
            }, null), null, interval, interval);
        }

        /// <summary>
        /// This stub only prints; on a phone the app closes.
        /// </summary>
        public void QuitApplication() => Console.WriteLine("[phone] quit");

        /// <summary>
        /// Every view measures 100 by 40 here, whatever its content or constraints. On Android,
        /// Xamarin.Forms measures the native view instead.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(100, 40));
    }

    /// <summary>Drives animations (ProgressTo and the like) at about 60 frames a second.</summary>
    internal sealed class PhoneTicker : Ticker
    {
        private readonly UiThread ui;
        private Timer timer;

        public PhoneTicker(UiThread ui) => this.ui = ui;

        protected override void EnableTimer()
        {
            timer = new Timer(_ => ui.Post(__ => SendSignals(), null), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    internal sealed class ScreenInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    /// <summary>The app's private files, kept in a folder of this machine.</summary>
    internal sealed class FolderStore : IIsolatedStorageFile
    {
        private readonly string root;

        public FolderStore(string root) => this.root = root;

        private string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    internal sealed class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// This stub gives an empty dictionary, so the Device.Styles resources that a phone's
        /// platform supplies are absent here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties, kept in memory for as long as the phone runs.</summary>
    internal sealed class PropertyStore : IDeserializer
    {
        internal static IDictionary<string, object> Saved = new Dictionary<string, object>();

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            => Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(Saved));

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Saved = new Dictionary<string, object>(properties);
            return Task.CompletedTask;
        }
    }
}

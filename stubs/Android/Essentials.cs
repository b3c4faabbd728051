// Stands in for MAUI Essentials' Android implementations (AppInfo, DeviceInfo, Connectivity,
// Preferences, FileSystem, Geolocation, Email, Browser, Launcher, MediaPicker, MainThread): what the
// phone says about itself and does when the app asks (members the app does not call are trivial).
// The app's data folder is the user's LocalApplicationData (on Linux $XDG_DATA_HOME, else ~/.local/share).
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Android
{
    internal static class PhoneEssentials
    {
        /// <summary>Puts the phone's implementations behind Essentials' static classes (internal SetCurrent/SetDefault).</summary>
        public static void Install(Assembly appAssembly, IDispatcher dispatcher)
        {
            PhoneAppInfo.AppAssembly = appAssembly;
            Set(typeof(AppInfo), "SetCurrent", new PhoneAppInfo());
            Set(typeof(DeviceInfo), "SetCurrent", new PhoneDeviceInfo());
            Set(typeof(Connectivity), "SetCurrent", PhoneConnectivity.Instance);
            Set(typeof(FileSystem), "SetCurrent", new PhoneFileSystem());
            Set(typeof(Preferences), "SetDefault", new PhonePreferences());
            Set(typeof(Geolocation), "SetDefault", new PhoneGeolocation());
            Set(typeof(Email), "SetDefault", new PhoneEmail());
            Set(typeof(Browser), "SetDefault", new PhoneBrowser());
            Set(typeof(Launcher), "SetDefault", new PhoneLauncher());
            Set(typeof(MediaPicker), "SetDefault", new PhoneMediaPicker());
            typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { (Func<bool>)(() => !dispatcher.IsDispatchRequired), (Action<Action>)(a => dispatcher.Dispatch(a)) });
        }

        static void Set(Type facade, string method, object implementation) =>
            facade.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new[] { implementation });

        public static string DataFolder =>
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
    }

    internal sealed class PhoneAppInfo : IAppInfo
    {
        public static Assembly AppAssembly;

        public string PackageName => AppAssembly.GetName().Name;
        public string Name => PackageName;

        /// <summary>The app's version: its informational version without the "+commit" part.</summary>
        public string VersionString =>
            AppAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion.Split('+')[0];

        public Version Version => new(VersionString);
        /// <summary>
        /// A fixed build number here, unlike Android, where MAUI reports the package's version
        /// code.
        /// </summary>
        public string BuildString => "1";
        /// <summary>
        /// Always Light here, while MAUI on Android follows the system's dark mode setting.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
        /// <summary>
        /// Does nothing here, while on Android it opens the app's settings screen.
        /// </summary>
        public void ShowSettingsUI() { }
    }

    internal sealed class PhoneDeviceInfo : IDeviceInfo
    {
        /// <summary>
        /// Fixed values here, while on Android MAUI reads the model, manufacturer and version from
        /// the device's Build data.
        /// </summary>
        public string Model => "Pixel 7";
        public string Manufacturer => "Google";
        public string Name => Model;
        public string VersionString => Android.OS.Build.VERSION.Release;
        public Version Version => new(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Physical;
    }

    internal sealed class PhoneConnectivity : IConnectivity
    {
        public static readonly PhoneConnectivity Instance = new();

        public IEnumerable<ConnectionProfile> ConnectionProfiles =>
            Phone.Internet ? new[] { ConnectionProfile.WiFi } : Array.Empty<ConnectionProfile>();

        public NetworkAccess NetworkAccess => Phone.Internet ? NetworkAccess.Internet : NetworkAccess.None;

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>Android reports the change through a broadcast on the UI thread.</summary>
        public void Changed()
        {
            Phone.Print(Phone.Internet ? "[Netz] Internet da" : "[Netz] kein Internet");
            var args = new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles);
            Phone.Post(() => ConnectivityChanged?.Invoke(null, args));
        }
    }

    /// <summary>The app's data folder; the files packaged with the app (Resources/Raw) lie in the app's folder.</summary>
    internal sealed class PhoneFileSystem : IFileSystem
    {
        public string AppDataDirectory => PhoneEssentials.DataFolder;
        public string CacheDirectory => Path.Combine(AppDataDirectory, "cache");

        public Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename) =>
            Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    /// <summary>Preferences kept in a JSON file in the app's data folder (the app names no shared preferences).</summary>
    internal sealed class PhonePreferences : IPreferences
    {
        static readonly object Gate = new();

        static string FilePath => Path.Combine(PhoneEssentials.DataFolder, PhoneAppInfo.AppAssembly.GetName().Name + ".preferences.json");

        static Dictionary<string, string> Load() =>
            File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new();

        static void Change(Action<Dictionary<string, string>> change)
        {
            lock (Gate)
            {
                var all = Load();
                change(all);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
            }
        }

        /// <summary>
        /// The sharedName argument is ignored in this stub, so every name shares one file, while on
        /// Android MAUI keeps each name in its own shared preferences.
        /// </summary>
        public bool ContainsKey(string key, string sharedName = null)
        {
            lock (Gate) return Load().ContainsKey(key);
        }

        public void Remove(string key, string sharedName = null) => Change(all => all.Remove(key));

        public void Clear(string sharedName = null) => Change(all => all.Clear());

        public void Set<T>(string key, T value, string sharedName = null) =>
            Change(all => all[key] = Convert.ToString(value, CultureInfo.InvariantCulture));

        public T Get<T>(string key, T defaultValue, string sharedName = null)
        {
            lock (Gate)
                return Load().TryGetValue(key, out var text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
        }
    }

    /// <summary>The phone's position is Phone.Location; the app does not listen for changes.</summary>
    internal sealed class PhoneGeolocation : IGeolocation
    {
        public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Phone.Location);
        /// <summary>
        /// The request's accuracy and timeout and the token are ignored here, while on Android MAUI
        /// asks the device's location provider.
        /// </summary>
        public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Phone.Location);

        public bool IsListeningForeground => false;
        public bool IsEnabled => true;
        public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged { add { } remove { } }
        public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed { add { } remove { } }
        public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);
        public void StopListeningForeground() { }
    }

    /// <summary>The mail app: it is handed the message (recorded in Phone.Mails).</summary>
    internal sealed class PhoneEmail : IEmail
    {
        public bool IsComposeSupported => true;
        public Task ComposeAsync(EmailMessage message)
        {
            Phone.RecordMail(message);
            return Task.CompletedTask;
        }
    }

    internal sealed class PhoneBrowser : IBrowser
    {
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            Phone.RecordUri(uri);
            return Task.FromResult(true);
        }
    }

    /// <summary>Another app opens what it is handed (its address is printed and recorded like the browser's).</summary>
    internal sealed class PhoneLauncher : ILauncher
    {
        /// <summary>
        /// Always true here, while on Android MAUI checks whether an installed app can handle the
        /// address.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public Task<bool> OpenAsync(Uri uri) { Phone.RecordUri(uri); return Task.FromResult(true); }
        public Task<bool> OpenAsync(OpenFileRequest request) => OpenAsync(new Uri(request.File.FullPath));
        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    }

    /// <summary>The gallery: the user picks Phone.GalleryPicture (null: none).</summary>
    internal sealed class PhoneMediaPicker : IMediaPicker
    {
        public bool IsCaptureSupported => true;

        public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) =>
            Task.FromResult(Phone.GalleryPicture == null ? null : new FileResult(Path.GetFullPath(Phone.GalleryPicture)));
        public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) => Task.FromResult(new List<FileResult>());
        /// <summary>
        /// Gives null although IsCaptureSupported is true, while on Android MAUI opens the camera
        /// app.
        /// </summary>
        public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
        public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
        public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => Task.FromResult(new List<FileResult>());
        public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
    }
}

// Stands in for MAUI Essentials' Android implementations (AppInfo, DeviceInfo, Connectivity,
// Preferences, FileSystem, Geolocation, Email, Browser, Launcher, MediaPicker, MainThread): what the
// phone says about itself and does when the app asks. The app's data folder is the user's
// LocalApplicationData (on Linux $XDG_DATA_HOME, else ~/.local/share).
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

        public string PackageName => PhonePermissions.PackageName ?? AppAssembly?.GetName().Name;
        public string Name => AppAssembly?.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? AppAssembly?.GetName().Name;

        /// <summary>The app's version: its informational version without the "+commit" part.</summary>
        public string VersionString =>
            AppAssembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
            ?? AppAssembly?.GetName().Version?.ToString(3) ?? "1.0";

        public Version Version => Version.TryParse(VersionString, out var v) ? v : new Version(1, 0);
        public string BuildString => AppAssembly?.GetName().Version?.Revision.ToString(CultureInfo.InvariantCulture) ?? "1";
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
        public void ShowSettingsUI() => Phone.Print("[Einstellungen] " + PackageName);
    }

    internal sealed class PhoneDeviceInfo : IDeviceInfo
    {
        public string Model => Android.OS.Build.Model;
        public string Manufacturer => Android.OS.Build.Manufacturer;
        public string Name => Android.OS.Build.Model;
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

    internal sealed class PhoneFileSystem : IFileSystem
    {
        public string AppDataDirectory => PhoneEssentials.DataFolder;

        public string CacheDirectory
        {
            get
            {
                var dir = Path.Combine(AppDataDirectory, "cache");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>A file packaged with the app (Resources/Raw): in the app's folder or embedded as "Raw/name".</summary>
        public Task<Stream> OpenAppPackageFileAsync(string filename)
        {
            var stream = Find(filename) ?? throw new FileNotFoundException($"Die Datei {filename} ist nicht im App-Paket.", filename);
            return Task.FromResult(stream);
        }

        public Task<bool> AppPackageFileExistsAsync(string filename)
        {
            using var s = Find(filename);
            return Task.FromResult(s != null);
        }

        static Stream Find(string filename)
        {
            var name = filename.Replace('\\', '/');
            foreach (var path in new[] { Path.Combine(AppContext.BaseDirectory, name), Path.Combine(AppContext.BaseDirectory, "Raw", name) })
                if (File.Exists(path)) return File.OpenRead(path);
            foreach (var asm in new[] { PhoneAppInfo.AppAssembly }.Concat(AppDomain.CurrentDomain.GetAssemblies()).Where(a => a != null && !a.IsDynamic))
            {
                var res = asm.GetManifestResourceNames().FirstOrDefault(r => r == "Raw/" + name || r == name);
                if (res != null) return asm.GetManifestResourceStream(res);
            }
            return null;
        }
    }

    /// <summary>Preferences kept in a JSON file in the app's data folder.</summary>
    internal sealed class PhonePreferences : IPreferences
    {
        static readonly object Gate = new();

        static string FilePath => Path.Combine(PhoneEssentials.DataFolder, (PhoneAppInfo.AppAssembly?.GetName().Name ?? "app") + ".preferences.json");

        static Dictionary<string, Dictionary<string, string>> Load()
        {
            var path = FilePath;
            if (!File.Exists(path)) return new();
            return JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path)) ?? new();
        }

        static void Save(Dictionary<string, Dictionary<string, string>> all) =>
            File.WriteAllText(FilePath, JsonSerializer.Serialize(all, new JsonSerializerOptions { WriteIndented = true }));

        static Dictionary<string, string> Shared(Dictionary<string, Dictionary<string, string>> all, string sharedName)
        {
            sharedName ??= "";
            if (!all.TryGetValue(sharedName, out var d)) all[sharedName] = d = new();
            return d;
        }

        public bool ContainsKey(string key, string sharedName = null)
        {
            lock (Gate) return Shared(Load(), sharedName).ContainsKey(key);
        }

        public void Remove(string key, string sharedName = null)
        {
            lock (Gate) { var all = Load(); if (Shared(all, sharedName).Remove(key)) Save(all); }
        }

        public void Clear(string sharedName = null)
        {
            lock (Gate) { var all = Load(); Shared(all, sharedName).Clear(); Save(all); }
        }

        public void Set<T>(string key, T value, string sharedName = null)
        {
            lock (Gate)
            {
                var all = Load();
                var d = Shared(all, sharedName);
                if (value == null) d.Remove(key);
                else d[key] = value switch
                {
                    DateTime dt => dt.ToBinary().ToString(CultureInfo.InvariantCulture),
                    DateTimeOffset dto => dto.ToString("O", CultureInfo.InvariantCulture),
                    IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
                    _ => value.ToString(),
                };
                Save(all);
            }
        }

        public T Get<T>(string key, T defaultValue, string sharedName = null)
        {
            string text;
            lock (Gate)
                if (!Shared(Load(), sharedName).TryGetValue(key, out text)) return defaultValue;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            object value = type == typeof(DateTime) ? DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture))
                : type == typeof(DateTimeOffset) ? DateTimeOffset.Parse(text, CultureInfo.InvariantCulture)
                : type == typeof(string) ? text
                : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            return (T)value;
        }
    }

    internal sealed class PhoneGeolocation : IGeolocation
    {
        public bool IsListeningForeground { get; private set; }
        public bool IsEnabled => true;
        public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged;
        public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed { add { } remove { } }

        static Location Now() => Phone.Location == null ? null
            : new Location(Phone.Location) { Timestamp = DateTimeOffset.UtcNow };

        public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Now());
        public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Now());

        public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request)
        {
            IsListeningForeground = true;
            var l = Now();
            if (l != null) Phone.Post(() => LocationChanged?.Invoke(this, new GeolocationLocationChangedEventArgs(l)));
            return Task.FromResult(true);
        }

        public void StopListeningForeground() => IsListeningForeground = false;
    }

    /// <summary>The mail app: it is handed the message (recorded in Phone.Mails).</summary>
    internal sealed class PhoneEmail : IEmail
    {
        public bool IsComposeSupported => true;
        public Task ComposeAsync(EmailMessage message)
        {
            Phone.RecordMail(message ?? new EmailMessage());
            return Task.CompletedTask;
        }
    }

    internal sealed class PhoneBrowser : IBrowser
    {
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            Phone.RecordUri(uri, "Browser");
            return Task.FromResult(true);
        }
    }

    internal sealed class PhoneLauncher : ILauncher
    {
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public Task<bool> OpenAsync(Uri uri) { Phone.RecordUri(uri, "Öffnen"); return Task.FromResult(true); }
        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
        public Task<bool> OpenAsync(OpenFileRequest request) => OpenAsync(new Uri(request.File.FullPath));
    }

    /// <summary>The gallery / camera app: the user picks (or takes) Phone.GalleryPicture.</summary>
    internal sealed class PhoneMediaPicker : IMediaPicker
    {
        public bool IsCaptureSupported => true;

        static FileResult Picture()
        {
            var path = Phone.GalleryPicture;
            if (path == null) return null;
            var type = Path.GetExtension(path).ToLowerInvariant() switch { ".png" => "image/png", ".jpg" or ".jpeg" => "image/jpeg", _ => "application/octet-stream" };
            return new FileResult(Path.GetFullPath(path), type);
        }

        public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Picture());
        public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) =>
            Task.FromResult(Picture() is { } p ? new List<FileResult> { p } : new List<FileResult>());
        public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Picture());
        public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
        public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => Task.FromResult(new List<FileResult>());
        public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
    }
}

// Stands in for Android's permission grant and MAUI Essentials' Android permission code: what the
// app's AndroidManifest.xml (copied to the app's folder as Platforms/Android/AndroidManifest.xml)
// declares is granted, anything else denied. MAUI's Permissions classes have no hook on net10.0, so
// Lib.Harmony puts prefixes on BasePlatformPermission (and lets a picked FileResult open its file).
using System.Reflection;
using System.Xml.Linq;
using HarmonyLib;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

namespace Android
{
    internal static class PhonePermissions
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static HashSet<string> _declared;
        static string _package;
        static bool _patched;

        /// <summary>The Android permissions each MAUI permission stands for (any one declared grants it).</summary>
        static readonly Dictionary<string, string[]> Required = new()
        {
            ["Battery"] = new[] { "android.permission.BATTERY_STATS" },
            ["Bluetooth"] = new[] { "android.permission.BLUETOOTH_SCAN", "android.permission.BLUETOOTH_CONNECT" },
            ["CalendarRead"] = new[] { "android.permission.READ_CALENDAR" },
            ["CalendarWrite"] = new[] { "android.permission.WRITE_CALENDAR" },
            ["Camera"] = new[] { "android.permission.CAMERA" },
            ["ContactsRead"] = new[] { "android.permission.READ_CONTACTS" },
            ["ContactsWrite"] = new[] { "android.permission.WRITE_CONTACTS" },
            ["Flashlight"] = new[] { "android.permission.CAMERA", "android.permission.FLASHLIGHT" },
            ["LocationWhenInUse"] = new[] { "android.permission.ACCESS_FINE_LOCATION", "android.permission.ACCESS_COARSE_LOCATION" },
            ["LocationAlways"] = new[] { "android.permission.ACCESS_FINE_LOCATION" },
            ["Media"] = new[] { "android.permission.READ_MEDIA_AUDIO", "android.permission.READ_MEDIA_VIDEO", "android.permission.READ_EXTERNAL_STORAGE" },
            ["Microphone"] = new[] { "android.permission.RECORD_AUDIO" },
            ["NearbyWifiDevices"] = new[] { "android.permission.NEARBY_WIFI_DEVICES" },
            ["NetworkState"] = new[] { "android.permission.ACCESS_NETWORK_STATE" },
            ["Phone"] = new[] { "android.permission.READ_PHONE_STATE" },
            ["Photos"] = new[] { "android.permission.READ_MEDIA_IMAGES", "android.permission.READ_EXTERNAL_STORAGE" },
            ["PostNotifications"] = new[] { "android.permission.POST_NOTIFICATIONS" },
            ["Sensors"] = new[] { "android.permission.BODY_SENSORS" },
            ["Sms"] = new[] { "android.permission.READ_SMS" },
            ["Speech"] = new[] { "android.permission.RECORD_AUDIO" },
            ["StorageRead"] = new[] { "android.permission.READ_MEDIA_IMAGES", "android.permission.READ_EXTERNAL_STORAGE" },
            ["StorageWrite"] = new[] { "android.permission.WRITE_EXTERNAL_STORAGE" },
            ["Vibrate"] = new[] { "android.permission.VIBRATE" },
        };

        /// <summary>The manifest's package attribute, if it has one.</summary>
        public static string PackageName { get { Load(); return _package; } }

        public static bool IsDeclared(string permission)
        {
            Load();
            return _declared.Contains(permission);
        }

        static void Load()
        {
            if (_declared != null) return;
            var declared = new HashSet<string>();
            var path = Path.Combine(AppContext.BaseDirectory, "Platforms", "Android", "AndroidManifest.xml");
            if (File.Exists(path))
            {
                var doc = XDocument.Load(path);
                _package = (string)doc.Root?.Attribute("package");
                foreach (var e in doc.Descendants("uses-permission"))
                    if ((string)e.Attribute(AndroidNs + "name") is { } name) declared.Add(name);
            }
            else
                Phone.Print($"[Berechtigung] kein AndroidManifest.xml unter {path}: nichts ist erteilt");
            _declared = declared;
        }

        static PermissionStatus Status(Permissions.BasePermission permission) =>
            !Required.TryGetValue(permission.GetType().Name, out var names) || names.Any(IsDeclared)
                ? PermissionStatus.Granted : PermissionStatus.Denied;

        public static void Install()
        {
            if (_patched) return;
            _patched = true;
            var harmony = new Harmony("Android.Phone");
            var basePermission = typeof(Permissions.BasePlatformPermission);
            Prefix(harmony, basePermission.GetMethod(nameof(Permissions.BasePlatformPermission.CheckStatusAsync)), nameof(StatusPrefix));
            Prefix(harmony, basePermission.GetMethod(nameof(Permissions.BasePlatformPermission.RequestAsync)), nameof(StatusPrefix));
            Prefix(harmony, basePermission.GetMethod(nameof(Permissions.BasePlatformPermission.EnsureDeclared)), nameof(SkipPrefix));
            Prefix(harmony, basePermission.GetMethod(nameof(Permissions.BasePlatformPermission.ShouldShowRationale)), nameof(FalsePrefix));
            Prefix(harmony, typeof(FileBase).GetMethod("PlatformOpenReadAsync", BindingFlags.Instance | BindingFlags.NonPublic), nameof(OpenReadPrefix));
        }

        static void Prefix(Harmony harmony, MethodBase original, string prefix) =>
            harmony.Patch(original, prefix: new HarmonyMethod(typeof(PhonePermissions).GetMethod(prefix, BindingFlags.Static | BindingFlags.NonPublic)));

        static bool StatusPrefix(Permissions.BasePermission __instance, ref Task<PermissionStatus> __result)
        {
            __result = Task.FromResult(Status(__instance));
            return false;
        }

        static bool SkipPrefix() => false;

        static bool FalsePrefix(ref bool __result)
        {
            __result = false;
            return false;
        }

        static bool OpenReadPrefix(FileBase __instance, ref Task<Stream> __result)
        {
            __result = Task.FromResult<Stream>(File.OpenRead(__instance.FullPath));
            return false;
        }
    }
}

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
        static bool _patched;

        /// <summary>The Android permissions each MAUI permission the app asks for stands for (any one declared grants it).</summary>
        static readonly Dictionary<string, string[]> Required = new()
        {
            ["Camera"] = new[] { "android.permission.CAMERA" },
            ["LocationWhenInUse"] = new[] { "android.permission.ACCESS_FINE_LOCATION", "android.permission.ACCESS_COARSE_LOCATION" },
        };

        public static bool IsDeclared(string permission)
        {
            _declared ??= XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Platforms", "Android", "AndroidManifest.xml"))
                .Descendants("uses-permission").Select(e => (string)e.Attribute(AndroidNs + "name")).ToHashSet();
            return _declared.Contains(permission);
        }

        static PermissionStatus Status(Permissions.BasePermission permission) =>
            Required.TryGetValue(permission.GetType().Name, out var names) && names.Any(IsDeclared)
                ? PermissionStatus.Granted : PermissionStatus.Denied;

        public static void Install()
        {
            if (_patched) return;
            _patched = true;
            var harmony = new Harmony("Android.Phone");
            var basePermission = typeof(Permissions.BasePlatformPermission);
            Prefix(harmony, basePermission.GetMethod(nameof(Permissions.BasePlatformPermission.CheckStatusAsync)), nameof(StatusPrefix));
            Prefix(harmony, basePermission.GetMethod(nameof(Permissions.BasePlatformPermission.RequestAsync)), nameof(StatusPrefix));
            Prefix(harmony, typeof(FileBase).GetMethod("PlatformOpenReadAsync", BindingFlags.Instance | BindingFlags.NonPublic), nameof(OpenReadPrefix));
        }

        static void Prefix(Harmony harmony, MethodBase original, string prefix) =>
            harmony.Patch(original, prefix: new HarmonyMethod(typeof(PhonePermissions).GetMethod(prefix, BindingFlags.Static | BindingFlags.NonPublic)));

        static bool StatusPrefix(Permissions.BasePermission __instance, ref Task<PermissionStatus> __result)
        {
            __result = Task.FromResult(Status(__instance));
            return false;
        }

        static bool OpenReadPrefix(FileBase __instance, ref Task<Stream> __result)
        {
            __result = Task.FromResult<Stream>(File.OpenRead(__instance.FullPath));
            return false;
        }
    }
}

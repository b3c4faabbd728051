// Stands in for Android.OS (Bundle, Build, Process), Android.Net.Uri, Android.Manifest and
// Android.Widget.Toast as the app uses them. The phone is an Android 14 (API 34) phone.
namespace Android.OS
{
    /// <summary>A key/value bag (an intent's extras, saved state).</summary>
    public sealed class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new();
        public Bundle() { }
        internal Bundle(IDictionary<string, object> values) { foreach (var kv in values) Values[kv.Key] = kv.Value; }
        public ICollection<string> KeySet() => Values.Keys.ToList();
        public bool ContainsKey(string key) => Values.ContainsKey(key);
        public string GetString(string key) => Values.TryGetValue(key, out var v) ? v as string : null;
        public byte[] GetByteArray(string key) => Values.TryGetValue(key, out var v) ? v as byte[] : null;
        public void PutString(string key, string value) => Values[key] = value;
        public bool IsEmpty => Values.Count == 0;
    }

    public enum BuildVersionCodes { M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33, UpsideDownCake = 34 }

    public static class Build
    {
        public static string Manufacturer => "Google";
        public static string Model => "Pixel 7";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
            public static string Release => "14";
        }
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        /// <summary>Kills the app's process: the app is gone (Phone.Ended completes).</summary>
        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
                global::Android.Phone.EndApp("Prozess beendet (KillProcess)");
        }
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string _text;
        Uri(string text) { _text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => _text;
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string Nfc = "android.permission.NFC";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string Internet = "android.permission.INTERNET";
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string Vibrate = "android.permission.VIBRATE";
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public sealed class Toast : Java.Lang.Object
    {
        readonly string _text;
        Toast(string text) { _text = text; }
        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => global::Android.Phone.RecordToast(_text);
    }
}

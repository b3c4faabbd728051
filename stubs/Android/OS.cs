// Stands in for Android.OS (Bundle, Build, Process), Android.Net.Uri, Android.Manifest and
// Android.Widget.Toast as the app uses them. The phone is an Android 14 (API 34) phone.
namespace Android.OS
{
    /// <summary>A key/value bag (a copy of an intent's extras).</summary>
    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values;
        internal Bundle(IDictionary<string, object> values) { _values = new(values); }
        public ICollection<string> KeySet() => _values.Keys;
        public string GetString(string key) => _values.TryGetValue(key, out var v) ? v as string : null;
    }

    public enum BuildVersionCodes { O = 26, UpsideDownCake = 34 }

    public static class Build
    {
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
    /// <summary>The app parses one and does not use it.</summary>
    public sealed class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString) => new();
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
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

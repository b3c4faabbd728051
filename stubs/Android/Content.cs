// Stands in for Android.Content: Context, ContextWrapper, Intent (with extras) and BroadcastReceiver.
// Starting an activity shows it on the phone (Phone.StartedActivities); an intent for the running
// activity's class reaches it through OnNewIntent, as with launchMode singleTop.
using System.Text;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string AlarmService = "alarm";

        public virtual Java.Lang.Object GetSystemService(string name) => name switch
        {
            NotificationService => Android.App.NotificationManager.Instance,
            AlarmService => Android.App.AlarmManager.Instance,
            _ => null,
        };

        public virtual void StartActivity(Intent intent) => global::Android.Phone.StartActivity(intent);
    }

    public class ContextWrapper : Context
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        SingleTop = 0x20000000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        readonly Dictionary<string, object> _extras = new();

        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; }
        public string Type { get; private set; }
        /// <summary>The activity or receiver class the intent names (explicit intent), else null.</summary>
        public Type Component { get; }

        public Intent SetType(string type) { Type = type; return this; }
        /// <summary>
        /// Flags are dropped in this stub, unlike Android, where AddFlags stores them on the
        /// intent, so ClearTop or SingleTop change nothing here.
        /// </summary>
        public Intent AddFlags(ActivityFlags flags) => this;
        /// <summary>
        /// The category is dropped here, unlike Android, where AddCategory adds it to the intent's
        /// categories.
        /// </summary>
        public Intent AddCategory(string category) => this;
        public Intent PutExtra(string name, string value) { _extras[name] = value; return this; }
        public Intent PutExtra(string name, byte[] value) { _extras[name] = value; return this; }
        public bool HasExtra(string name) => _extras.ContainsKey(name);
        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var v) ? v as string : null;
        public byte[] GetByteArrayExtra(string name) => _extras.TryGetValue(name, out var v) ? v as byte[] : null;
        /// <summary>A copy of the extras, null when there are none (as on Android).</summary>
        public Bundle Extras => _extras.Count == 0 ? null : new Bundle(_extras);

        public override string ToString()
        {
            var sb = new StringBuilder("Intent {");
            if (Action != null) sb.Append(" act=").Append(Action);
            if (Type != null) sb.Append(" typ=").Append(Type);
            if (Component != null) sb.Append(" cmp=").Append(Component.FullName);
            if (_extras.Count > 0)
                sb.Append(" extras={").Append(string.Join(", ", _extras.Select(kv =>
                    kv.Key + "=" + (kv.Value is byte[] b ? Convert.ToHexString(b) : kv.Value)))).Append('}');
            return sb.Append(" }").ToString();
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    public enum LaunchMode { SingleTop = 1 }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000,
    }
}

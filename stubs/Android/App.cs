// Stands in for Android.App: the manifest attributes, Activity, Application, Service, notifications
// (channels, NotificationManager), PendingIntent and AlarmManager. What they show goes to the phone's
// screen (Phone); an alarm fires its broadcast receiver on the UI thread at its time.
using Android.Content;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataMimeType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public bool Enabled { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Label { get; set; }
    }

    /// <summary>
    /// A screen of the app. Android (here: Phone) calls the lifecycle methods on the UI thread:
    /// OnCreate, OnStart, OnPostCreate, OnResume when it starts; OnPause, OnStop when it goes to the
    /// background; OnRestart, OnStart, OnResume when it comes back; OnDestroy after Finish.
    /// </summary>
    public class Activity : ContextWrapper
    {
        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnRestart() { }
        protected internal virtual void OnDestroy() { }
        protected internal virtual void OnNewIntent(Intent intent) { }

        /// <summary>
        /// The back key. By default the activity finishes; the app's root activity is, as on Android 12
        /// and later, only moved to the background (OnPause, OnStop).
        /// </summary>
        public virtual void OnBackPressed()
        {
            if (global::Android.Phone.Activity == this)
                global::Android.Phone.Post(() => global::Android.Phone.ToBackground(this));
            else
                Finish();
        }

        /// <summary>Closes the activity: OnPause, OnStop and OnDestroy follow on the UI thread.</summary>
        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            global::Android.Phone.Post(() => global::Android.Phone.FinishActivity(this));
        }
    }

    public class Application : ContextWrapper
    {
        /// <summary>The application's context (the running Application object).</summary>
        public static Context Context { get; private set; }

        protected Application() { Context = this; }
        protected Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { Context = this; }

        public virtual void OnCreate() { }
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
    }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    [Flags]
    public enum NotificationDefaults { Sound = 1, Vibrate = 2, Lights = 4, All = -1 }

    public sealed class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        { Id = id; Name = name; Importance = importance; }
        public NotificationChannel(string id, Java.Lang.String name, NotificationImportance importance)
            : this(id, name?.ToString(), importance) { }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    /// <summary>A notification as built by NotificationCompat.Builder; Id is set when it is posted.</summary>
    public sealed class Notification : Java.Lang.Object
    {
        public int Id { get; internal set; }
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public int SmallIcon { get; internal set; }
        public int Defaults { get; internal set; }
        public int Priority { get; internal set; }
        public bool AutoCancel { get; internal set; }
        /// <summary>What a tap on the notification starts.</summary>
        public PendingIntent ContentIntent { get; internal set; }
        public override string ToString() => $"{Title}: {Text}" + (ContentIntent != null ? $" -> {ContentIntent.Intent}" : "");
    }

    public sealed class NotificationManager : Java.Lang.Object
    {
        internal static NotificationManager Instance { get; } = new();
        readonly Dictionary<string, NotificationChannel> _channels = new();
        NotificationManager() { }

        public void CreateNotificationChannel(NotificationChannel channel) { lock (_channels) _channels[channel.Id] = channel; }
        public void Notify(int id, Notification notification) => global::Android.Phone.RecordNotification(id, notification);
        public void Cancel(int id) => global::Android.Phone.CancelNotifications(id);
        public void CancelAll() => global::Android.Phone.CancelNotifications(null);
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        NoCreate = 0x20000000,
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000,
        Mutable = 0x02000000,
    }

    /// <summary>An intent handed to someone else (a notification, the alarm service) to start later.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(int requestCode, Intent intent, PendingIntentFlags flags, bool broadcast)
        { RequestCode = requestCode; Intent = intent; Flags = flags; IsBroadcast = broadcast; }

        public int RequestCode { get; }
        public Intent Intent { get; }
        public PendingIntentFlags Flags { get; }
        public bool IsBroadcast { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new(requestCode, intent, flags, false);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new(requestCode, intent, flags, true);

        /// <summary>Starts the activity or delivers the broadcast (on the UI thread).</summary>
        public void Send() => global::Android.Phone.Post(() =>
        {
            if (IsBroadcast)
                ((BroadcastReceiver)Activator.CreateInstance(Intent.Component)).OnReceive(Application.Context, Intent);
            else
                global::Android.Phone.StartActivity(Intent);
        });

        /// <summary>Android's rule: same kind, request code, action, type and component (extras do not count).</summary>
        internal bool SameAs(PendingIntent other) =>
            other != null && other.IsBroadcast == IsBroadcast && other.RequestCode == RequestCode &&
            other.Intent.Action == Intent.Action && other.Intent.Type == Intent.Type && other.Intent.Component == Intent.Component;
    }

    public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

    public sealed class AlarmManager : Java.Lang.Object
    {
        internal static AlarmManager Instance { get; } = new();
        readonly List<(PendingIntent Operation, Timer Timer)> _alarms = new();
        AlarmManager() { }

        /// <summary>At triggerAtMillis (ms since 1970 UTC) the pending intent is sent; an equal one is replaced.</summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Cancel(operation);
            var due = DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis) - DateTimeOffset.UtcNow;
            if (due < TimeSpan.Zero) due = TimeSpan.Zero;
            if (due.TotalMilliseconds > uint.MaxValue - 1) due = TimeSpan.FromMilliseconds(uint.MaxValue - 1);
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (_alarms) _alarms.RemoveAll(a => a.Timer == timer);
                timer.Dispose();
                operation.Send();
            });
            lock (_alarms) _alarms.Add((operation, timer));
            timer.Change(due, Timeout.InfiniteTimeSpan);
        }

        public void Cancel(PendingIntent operation)
        {
            lock (_alarms)
            {
                foreach (var a in _alarms.Where(a => a.Operation.SameAs(operation)).ToList())
                {
                    a.Timer.Dispose();
                    _alarms.Remove(a);
                }
            }
        }

        internal void CancelAll()
        {
            lock (_alarms) { foreach (var a in _alarms) a.Timer.Dispose(); _alarms.Clear(); }
        }
    }
}

// Stands in for Android.App: the manifest attributes, Activity, Application, Service, notifications
// (channels, NotificationManager), PendingIntent and AlarmManager. What they show goes to the phone's
// screen (Phone). The AlarmManager keeps no alarm: the app's only caller of it, AndroidNotificationManager,
// is never created.
using Android.Content;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { }
        public string[] Categories { get; set; }
        public string DataMimeType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public string Label { get; set; }
    }

    /// <summary>
    /// A screen of the app. Android (here: Phone) calls the lifecycle methods on the UI thread:
    /// OnCreate, OnPostCreate, OnResume when it starts; OnPause, OnStop when it goes to the
    /// background; OnRestart, OnResume when it comes back.
    /// </summary>
    public class Activity : ContextWrapper
    {
        public Intent Intent { get; set; }

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnRestart() { }
        protected internal virtual void OnNewIntent(Intent intent) { }

        /// <summary>The back key: the app's (root) activity is, as on Android 12 and later, moved to the background (OnPause, OnStop).</summary>
        public virtual void OnBackPressed() => global::Android.Phone.Post(() => global::Android.Phone.ToBackground(this));
    }

    public class Application : ContextWrapper
    {
        /// <summary>The application's context (the running Application object).</summary>
        public static Context Context { get; private set; }

        protected Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { Context = this; }

        public virtual void OnCreate() { }
    }

    public abstract class Service : ContextWrapper
    {
    }

    public enum NotificationImportance { Default = 3, High = 4 }

    [Flags]
    public enum NotificationDefaults { Sound = 1, Vibrate = 2 }

    /// <summary>A channel (a java.lang.String name converts to string).</summary>
    public sealed class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { }
        public string Description { get; set; }
    }

    /// <summary>A notification as built by NotificationCompat.Builder; Id is set when it is posted.</summary>
    public sealed class Notification : Java.Lang.Object
    {
        public int Id { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public bool AutoCancel { get; internal set; }
        /// <summary>What a tap on the notification starts.</summary>
        public PendingIntent ContentIntent { get; internal set; }
        public override string ToString() => $"{Title}: {Text}" + (ContentIntent != null ? $" -> {ContentIntent.Intent}" : "");
    }

    public sealed class NotificationManager : Java.Lang.Object
    {
        internal static NotificationManager Instance { get; } = new();
        NotificationManager() { }

        public void CreateNotificationChannel(NotificationChannel channel) { }
        public void Notify(int id, Notification notification) => global::Android.Phone.RecordNotification(id, notification);
        public void CancelAll() => global::Android.Phone.CancelNotifications(null);
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        CancelCurrent = 0x10000000,
        Immutable = 0x04000000,
        Mutable = 0x02000000,
    }

    /// <summary>An intent handed to someone else (a notification) to start later.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent) { Intent = intent; }

        public Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new(intent);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new(intent);
    }

    public enum AlarmType { RtcWakeup = 0 }

    public sealed class AlarmManager : Java.Lang.Object
    {
        internal static AlarmManager Instance { get; } = new();
        AlarmManager() { }

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) { }
        public void Cancel(PendingIntent operation) { }
    }
}

// Stands in for the AndroidX libraries the app uses: AppCompatActivity, ContextCompat /
// ActivityCompat (permissions) and NotificationCompat / NotificationManagerCompat.
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity
    {
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>Granted when the app's manifest declares the permission.</summary>
        public static Permission CheckSelfPermission(Context context, string permission) =>
            global::Android.PhonePermissions.IsDeclared(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace AndroidX.Core.App
{
    /// <summary>
    /// RequestPermissions does nothing and never reports a result, whereas AndroidX shows the
    /// system dialog and delivers the result to the activity.
    /// </summary>
    public static class ActivityCompat
    {
        /// <summary>Android grants what the manifest declares; nothing else is asked here.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) { }
    }

    public static class NotificationCompat
    {
        public const int PriorityMax = 2;

        public sealed class Builder : Java.Lang.Object
        {
            readonly Notification _n = new();
            public Builder(Context context, string channelId) { }
            public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }
            public Builder SetContentTitle(string title) { _n.Title = title; return this; }
            public Builder SetContentText(string text) { _n.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _n.AutoCancel = autoCancel; return this; }
            /// <summary>
            /// Icon, defaults, channel and priority are dropped here, unlike AndroidX, which stores
            /// them.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetDefaults(int defaults) => this;
            public Builder SetChannelId(string channelId) => this;
            public Builder SetPriority(int priority) => this;
            public Notification Build() => _n;
        }
    }

    public sealed class NotificationManagerCompat
    {
        NotificationManagerCompat() { }
        public static NotificationManagerCompat From(Context context) => new();
        public void Notify(int id, Notification notification) => global::Android.Phone.RecordNotification(id, notification);
    }
}

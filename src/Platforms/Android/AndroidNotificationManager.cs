/*
 * Posts local Android notifications on one high-importance channel. Show posts at once;
 * SendNotification can instead schedule an AlarmManager broadcast that AlarmHandler turns back
 * into a Show call. The first object constructed creates the channel and becomes the static
 * Instance. Failures raise ErrorTextAndroid with the method name as title. Exception is aliased to
 * Java.Lang.Exception here, so the catch blocks handle Java exceptions only and .NET exceptions
 * reach the caller.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using CaltaRo.Services;
using Java.Lang;
using Exception = Java.Lang.Exception;


namespace CaltaRo.Platforms.Android
{
    /// <summary>
    /// The android notification manager.
    /// </summary>
    public class AndroidNotificationManager : INotificationManager
    {
        const string channelId =        "proclean";
        const string channelName =      "ProClean";
        const string channelDescription="ProClean Notifications.";

        public event EventHandler ErrorTextAndroid;
        public const string TitleKey =  "title";
        public const string MessageKey ="message";

        /// <summary>
        /// Per-object flag set by CreateNotificationChannel; SendNotification checks it, Show does
        /// not.
        /// </summary>
        bool channelInitialized = false;
        /// <summary>
        /// Incremented on every Show, so each notification from this object gets its own id and
        /// does not replace an earlier one.
        /// </summary>
        int messageId = 0;
        /// <summary>
        /// Request codes shared by alarms and shown notifications. Distinct codes stop Android from
        /// handing back an existing PendingIntent with old extras, so each scheduled alarm keeps
        /// its own title and message.
        /// </summary>
        int pendingIntentId = 0;

        /// <summary>
        /// Assigned only in CreateNotificationChannel; Show and CancelNotification depend on it.
        /// </summary>
        NotificationManager manager;
        public static AndroidNotificationManager Instance { get; private set; }
        public event EventHandler NotificationReceived;

        public AndroidNotificationManager()
        {
            Initialize();
        }

        public void Initialize()
        {
            try
            {
                // Only the first object creates the channel and becomes Instance. Later objects
                // skip both, and their manager stays unset until SendNotification creates the
                // channel for them.
                if (Instance == null)
                {
                    CreateNotificationChannel();
                    Instance = this;
                }
            }
            catch (Exception ex)
            {
                ErrorTextAndroid_("Initialize", ex.Message);
            }
        }

        public void SendNotification(string title, string message, DateTime? notifyTime = null)
        {
            try
            {
                if (!channelInitialized)
                {
                    CreateNotificationChannel();
                }

                if (notifyTime != null)
                {
                    Intent intent = new Intent(global::Android.App.Application.Context, typeof(AlarmHandler));
                    intent.PutExtra(TitleKey, title);
                    intent.PutExtra(MessageKey, message);

                    // The request code is the current pendingIntentId, which is the id
                    // DeleteNotification needs to cancel this alarm.
                    PendingIntent pendingIntent = PendingIntent.GetBroadcast(global::Android.App.Application.Context, pendingIntentId++, intent, PendingIntentFlags.Mutable);
                    long triggerTime = GetNotifyTime(notifyTime.Value);
                    AlarmManager alarmManager = global::Android.App.Application.Context.GetSystemService(Context.AlarmService) as AlarmManager;
                    // RtcWakeup takes wall-clock milliseconds since the Unix epoch and wakes the
                    // device when that time arrives.
                    alarmManager.Set(AlarmType.RtcWakeup, triggerTime, pendingIntent);
                }
                else
                {
                    Show(title, message);
                }
            }
            catch (Exception ex)
            {
                ErrorTextAndroid_("SendNotification", ex.Message);
            }
        }

        public void ReceiveNotification(string title, string message)
        {
            try
            {
                var args = new NotificationEventArgs()
                {
                    Title = title,        
                    Message = message,
                };
                // Raised with a null sender; nothing happens when no handler is attached.
                NotificationReceived?.Invoke(null, args);
            }
            catch (Exception ex)
            {
                ErrorTextAndroid_("ReceiveNotification", ex.Message);
            }
        }

        public void ErrorTextAndroid_(string sFkt, string sMsg)
        {
            try
            {
                var args = new NotificationEventArgs()
                {
                    Title = sFkt,
                    Message = sMsg
                };

                // The bare catch also swallows exceptions thrown by subscribers, so reporting an
                // error never throws.
                ErrorTextAndroid?.Invoke(null, args);
            }
            catch
            {
            }

        }


        public void Show(string title, string message)
        {
            try
            {
                // Tapping the notification opens MainActivity with the title and message as
                // extras.
                Intent intent = new Intent(global::Android.App.Application.Context, typeof(MainActivity));
                intent.PutExtra(TitleKey, title);
                intent.PutExtra(MessageKey, message);

                PendingIntent pendingIntent = PendingIntent.GetActivity(global::Android.App.Application.Context, pendingIntentId++, intent, PendingIntentFlags.Mutable);

                var notification = new NotificationCompat.Builder(global::Android.App.Application.Context, channelId)
                    .SetContentIntent(pendingIntent)
                    .SetContentTitle(title)
                    .SetContentText(message)
                    .SetSmallIcon(Resource.Drawable.notification_icon_background)
                    .SetDefaults((int)(NotificationDefaults.Sound | NotificationDefaults.Vibrate))
                    .Build();

                manager.Notify(messageId++, notification);
            }
            catch (Exception ex)
            {
                ErrorTextAndroid_("Show", ex.Message);
            }
        }

        public void DeleteNotification(int id)
        {
            try
            {
                Intent intent = new Intent(global::Android.App.Application.Context, typeof(AlarmHandler));
                // Android ignores extras when it matches intents, so this intent with request code
                // id matches the scheduled alarm; CancelCurrent and Cancel then remove it.
                PendingIntent pendingIntent = PendingIntent.GetBroadcast(global::Android.App.Application.Context, id, intent, PendingIntentFlags.CancelCurrent);
                AlarmManager alarmManager = global::Android.App.Application.Context.GetSystemService(Context.AlarmService) as AlarmManager;
                alarmManager.Cancel(pendingIntent);
            }
            catch (Exception ex)
            {
                ErrorTextAndroid_("DeleteNotification", ex.Message);
            }
        }

        public void CancelNotification()
        {
            try
            {
                // Clears every notification the app has posted; alarms scheduled through
                // AlarmManager stay set.
                manager.CancelAll();
            }
            catch (Exception ex)
            {
                ErrorTextAndroid_("CancelNotification", ex.Message);
            }
        }

        void CreateNotificationChannel()
        {
            try
            {
                manager = (NotificationManager)global::Android.App.Application.Context.GetSystemService(Context.NotificationService);

                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    var name = new Java.Lang.String(channelName);
                    var channel = new NotificationChannel(channelId, name, NotificationImportance.High)
                    {
                        Description = channelDescription
                    };

                    manager.CreateNotificationChannel(channel);
                }

                // Set on versions below API 26 as well, where no channel object is needed.
                channelInitialized = true;
            }
            catch (Exception ex)
            {
                ErrorTextAndroid_("CreateNotificationChannel", ex.Message);
            }
        }

        long GetNotifyTime(DateTime notifyTime)
        {
            long utcAlarmTimeInMillis = 0;
            try
            {
                // A value of Kind Local or Unspecified is converted from the device's time zone; a
                // Utc value is kept as is.
                DateTime utcTime = TimeZoneInfo.ConvertTimeToUtc(notifyTime);
                // Seconds from DateTime.MinValue to 1970-01-01, which is 62135596800. Example:
                // 1970-01-01 00:00:10 UTC minus that offset is 00:00:10 in year 1. Its 100000000
                // ticks divided by 10000 ticks per millisecond give 10000 ms since the epoch.
                double epochDiff = (new DateTime(1970, 1, 1) - DateTime.MinValue).TotalSeconds;
                utcAlarmTimeInMillis = utcTime.AddSeconds(-epochDiff).Ticks / TimeSpan.TicksPerMillisecond;
            }
            catch (Exception ex)
            {
                ErrorTextAndroid_("GetNotifyTime", ex.Message);
            }

            return utcAlarmTimeInMillis;

        }


    }
}

/*
 * Receives Firebase Cloud Messaging events. OnNewToken keeps the latest device token in MAUI
 * Preferences under "DeviceToken". OnMessageReceived turns each message into a local notification;
 * tapping it opens MainActivity with the message's data as extras.
 */
using Android.App;
using Android.Content;
using AndroidX.Core.App;
using Firebase.Messaging;
using System.Collections.Generic;

namespace CaltaRo.Platforms.Android.Services
{
    /// <summary>
    /// Exported with the MESSAGING_EVENT filter so the Firebase library can deliver messages to
    /// this service.
    /// </summary>
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseService : FirebaseMessagingService
    {

        /// <summary>
        /// FirebaseService der Android-Notifications anzeigt
        /// </summary>
        public FirebaseService()
        {
        }

        /// <summary>
        /// Update des neuen Tokens
        /// </summary>
        /// <param name="token"></param>
        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);

            if (Microsoft.Maui.Storage.Preferences.ContainsKey("DeviceToken"))
            {
                // Only the newest token is kept; any earlier value is removed before the new one
                // is stored.
                Microsoft.Maui.Storage.Preferences.Remove("DeviceToken");
            }

            Microsoft.Maui.Storage.Preferences.Set("DeviceToken", token);
        }

        /// <summary>
        /// Bei Erhalt einer Message wird eine Android-Notification angezeigt
        /// </summary>
        /// <param name="message"></param>
        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);
            // Eine reine Daten-Nachricht hat keinen Notification-Teil; ihre Daten gehen trotzdem mit.
            var notification = message.GetNotification();

            // Without a notification part, title and body are passed as null, and the data extras
            // still reach MainActivity on tap.
            SendNotification(notification?.Body, notification?.Title, message.Data);
        }

        /// <summary>
        /// Methode zur Anzeigen der Android_Notification
        /// </summary>
        /// <param name="messageBody"></param>
        /// <param name="title"></param>
        /// <param name="data"></param>
        private void SendNotification(string messageBody, string title, IDictionary<string, string> data)
        {
            var intent = new Intent(this, typeof(MainActivity));

            // SingleTop with ClearTop brings an existing MainActivity to the front instead of
            // stacking a new one and closes the activities above it.
            intent.AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
            // Every data entry becomes a string extra under its own key.
            foreach (var key in data.Keys)
            {
                var value = data[key];
                intent.PutExtra(key, value);
            }

            // OneShot lets the tap intent fire once; Immutable stops other apps from changing its
            // extras.
            var pendingIntent = PendingIntent.GetActivity(this, MainActivity.NotificationID, intent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);


            var notificationBuilder = new NotificationCompat.Builder(this, MainActivity.Channel_ID)
                .SetContentTitle(title)
                .SetSmallIcon(2131558400)
                .SetContentText(messageBody)
                .SetChannelId(MainActivity.Channel_ID)
                .SetContentIntent(pendingIntent)
                .SetAutoCancel(true)
                .SetPriority(NotificationCompat.PriorityMax);

            // The fixed id MainActivity.NotificationID means each new message replaces the
            // previous notification instead of adding another.
            NotificationManagerCompat.From(this).Notify(MainActivity.NotificationID, notificationBuilder.Build());
        }
    }
}

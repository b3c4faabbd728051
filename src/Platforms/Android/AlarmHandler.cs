/*
 * Broadcast receiver for the alarms that AndroidNotificationManager.SendNotification schedules; it
 * reads the title and message extras and shows them at once.
 */
using Android.App;
using Android.Content;

namespace CaltaRo.Platforms.Android
{
    /// <summary>
    /// The alarm handler.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Label = "Local Notifications Broadcast Receiver")]
    public class AlarmHandler : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent?.Extras != null)
            {
                string title = intent.GetStringExtra(AndroidNotificationManager.TitleKey);
                string message = intent.GetStringExtra(AndroidNotificationManager.MessageKey);

                // Uses the shared instance if one exists; otherwise the constructor creates the
                // channel and registers the new object as Instance.
                var manager = AndroidNotificationManager.Instance ?? new AndroidNotificationManager();
                manager.Show(title, message);
            }
        }
    }
}

// Stand-in for Xamarin.Firebase.Messaging (the push service's side in the app): a test or try hands a token or a
// message to the app's service as the push service would: new FirebaseService().OnNewToken(token) /
// .OnMessageReceived(new RemoteMessage(title, body, data)).
using Android.App;

namespace Firebase.Messaging;

public class FirebaseMessagingService : Service
{
    public virtual void OnNewToken(string token) { }
    public virtual void OnMessageReceived(RemoteMessage message) { }
}

public class RemoteMessage
{
    readonly Notification notification;

    /// <summary>A push message; title and body both null make a data-only message (no notification part).</summary>
    public RemoteMessage(string title, string body, IDictionary<string, string> data = null)
    {
        notification = title == null && body == null ? null : new Notification(title, body);
        Data = data ?? new Dictionary<string, string>();
    }

    public IDictionary<string, string> Data { get; }

    public Notification GetNotification() => notification;

    public class Notification(string title, string body)
    {
        public string Title { get; } = title;
        public string Body { get; } = body;
    }
}

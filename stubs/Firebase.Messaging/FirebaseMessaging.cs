// Stand-in for Xamarin.Firebase.Messaging (the push service's side in the app): a test or try hands a token or a
// message to the app's service as the push service would: new FirebaseService().OnNewToken(token) /
// .OnMessageReceived(new RemoteMessage(title, body, data)); title and body null: a data-only message.
using Android.App;

namespace Firebase.Messaging;

public class FirebaseMessagingService : Service
{
    public virtual void OnNewToken(string token) { }
    public virtual void OnMessageReceived(RemoteMessage message) { }
}

/// <summary>A push message with its notification part (title, body) and its data.</summary>
public class RemoteMessage(string title, string body, IDictionary<string, string> data)
{
    public IDictionary<string, string> Data { get; } = data;

    /// <summary>The notification part; null for a data-only message (no title, no body).</summary>
    public Notification GetNotification() => title == null && body == null ? null : new(title, body);

    public class Notification(string title, string body)
    {
        public string Title { get; } = title;
        public string Body { get; } = body;
    }
}

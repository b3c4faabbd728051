// Stand-in for Plugin.NFC (the phone's NFC reader): a tag arrives as Android delivers it, an intent with the
// tag's id to the activity's OnNewIntent, which hands it to CrossNFC.OnNewIntent; listeners then get the tag.
using Android.App;
using Android.Content;

namespace Plugin.NFC;

public delegate void NdefMessageReceivedEventHandler(ITagInfo tagInfo);

public interface ITagInfo
{
    /// <summary>The id as hex bytes joined with ':', e.g. "04:2C:35:32:8D:5B:80".</summary>
    string SerialNumber { get; }
}

public interface INFC
{
    bool IsAvailable { get; }
    bool IsEnabled { get; }
    event NdefMessageReceivedEventHandler OnMessageReceived;
    void StartListening();
    void StopListening();
}

public static class CrossNFC
{
    static NfcReader reader = new();

    public static INFC Current => reader;

    /// <summary>The app's (one) activity: each new one is a new app process here, with a reader no old listener holds.</summary>
    public static void Init(Activity activity) { if (reader.Activity != activity) reader = new NfcReader { Activity = activity }; }
    public static void OnResume() { }
    public static void OnNewIntent(Intent intent) => reader.Deliver(intent);

    class TagInfo(byte[] id) : ITagInfo
    {
        public string SerialNumber { get; } = string.Join(":", id.Select(b => b.ToString("X2")));
    }

    class NfcReader : INFC
    {
        public Activity Activity;
        bool listening;

        public bool IsAvailable => Activity != null;
        public bool IsEnabled => Activity != null && Android.Phone.Nfc;
        public event NdefMessageReceivedEventHandler OnMessageReceived;

        public void StartListening() => listening = true;
        public void StopListening() => listening = false;

        /// <summary>An intent carrying a tag id (Android's extra "android.nfc.extra.ID") is a tag read.</summary>
        public void Deliver(Intent intent)
        {
            var id = intent.GetByteArrayExtra("android.nfc.extra.ID");
            if (listening && IsEnabled && id != null)
                OnMessageReceived?.Invoke(new TagInfo(id));
        }
    }
}

// Stand-in for Plugin.NFC (the phone's NFC reader): a tag arrives as Android delivers it, an intent with the
// tag's id to the activity's OnNewIntent, which hands it to CrossNFC.OnNewIntent; listeners then get the tag.
using Android.App;
using Android.Content;

namespace Plugin.NFC;

public delegate void NdefMessageReceivedEventHandler(ITagInfo tagInfo);
public delegate void TagDiscoveredEventHandler(ITagInfo tagInfo, bool format);

public interface ITagInfo
{
    byte[] Identifier { get; }
    /// <summary>The id as hex bytes joined with ':', e.g. "04:2C:35:32:8D:5B:80".</summary>
    string SerialNumber { get; }
    /// <summary>True when the tag holds no NDEF records (the tags here carry only their id).</summary>
    bool IsEmpty { get; }
}

public interface INFC
{
    bool IsAvailable { get; }
    bool IsEnabled { get; }
    event NdefMessageReceivedEventHandler OnMessageReceived;
    event TagDiscoveredEventHandler OnTagDiscovered;
    event EventHandler OnTagListeningStatusChanged;
    void StartListening();
    void StopListening();
}

public static class CrossNFC
{
    static NfcReader reader = new();

    public static bool IsSupported => true;
    public static INFC Current => reader;

    /// <summary>The app's (one) activity: each new one is a new app process here, with a reader no old listener holds.</summary>
    public static void Init(Activity activity) { if (reader.Activity != activity) reader = new NfcReader { Activity = activity }; }
    public static void OnResume() { }
    public static void OnNewIntent(Intent intent) => reader.Deliver(intent);

    class TagInfo(byte[] id) : ITagInfo
    {
        public byte[] Identifier { get; } = id;
        public string SerialNumber { get; } = string.Join(":", id.Select(b => b.ToString("X2")));
        public bool IsEmpty => true;
    }

    class NfcReader : INFC
    {
        public Activity Activity;
        bool listening;

        public bool IsAvailable => Activity != null;
        public bool IsEnabled => Activity != null && Android.Phone.Nfc;
        public event NdefMessageReceivedEventHandler OnMessageReceived;
        public event TagDiscoveredEventHandler OnTagDiscovered;
        public event EventHandler OnTagListeningStatusChanged;

        public void StartListening() { listening = true; OnTagListeningStatusChanged?.Invoke(this, EventArgs.Empty); }
        public void StopListening() { listening = false; OnTagListeningStatusChanged?.Invoke(this, EventArgs.Empty); }

        public void Deliver(Intent intent)
        {
            if (!listening || !IsEnabled || intent == null) return;
            if (intent.Action is not ("android.nfc.action.TAG_DISCOVERED" or "android.nfc.action.NDEF_DISCOVERED" or "android.nfc.action.TECH_DISCOVERED")) return;
            var id = intent.GetByteArrayExtra("android.nfc.extra.ID");
            if (id == null) return;
            var tag = new TagInfo(id);
            OnMessageReceived?.Invoke(tag);
            OnTagDiscovered?.Invoke(tag, false);
        }
    }
}

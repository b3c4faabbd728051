/*
 * Holds app-wide state as static members: mode flags and codes, display and error texts, module
 * codes, wait and timer flags, timer and object handles, and status codes, plus one helper that
 * plays a packaged sound. Every member is static, so all code shares one copy, and most fields and
 * setters are public or internal and can be changed from anywhere. Nothing here enforces an order
 * of use beyond static initialization. PlayAudioFile reports failures through gIMessage, so that
 * field has to be assigned before a sound can fail.
 */
using Camera.MAUI;
using Plugin.Maui.Audio;
using CaltaRo.Services;
using System.Timers;

namespace CaltaRo.Models;

class Deklarationen
{

    public static bool gbKstModus = true;
    public static bool gbKstModusNFCLesen = true;

    /// <summary>
    /// The three one-letter mode codes are plain public fields, not get-only properties, so any
    /// code can reassign them, and later comparisons see the new value.
    /// </summary>
    public static string SingleModus = "S";
    public static string ArbeitsscheinModus = "A";
    public static string KostenstellenModus = "K";
    public static string QRCode_Ende { get; set; } = "";
    public static string ScanQRCodeKstFalsch { get; set; } = "";
    public static bool ScanQRCodeKstBeenden { get; set; } = false;
    public static bool ScanQRCodeKstBeendenFalscheKSt { get; set; } = false;

    /// <summary>
    /// Both start null. The catch in PlayAudioFile calls gIMessage without a check, so it must be
    /// assigned before that path runs.
    /// </summary>
    public static IMessage? gIMessage = null;
    public static ISdk? gISdk = null;
    public static string ExceptionContent = "IIS-Rückgabe: ";

    public static string gsApplicationFolderPath = "";

    /// <summary>
    /// These titles are get-only and cannot be reassigned. GarraRio_Offline begins with a space so
    /// it can be appended straight onto another title.
    /// </summary>
    public static string GarraRio_Scan_Kostenstelle{ get; } = "GarraRio Scan-Kostenstelle";
    public static string GarraRio_Scan_Lizenz { get; } = "GarraRio Lizenz-Scan";
    public static string GarraRio_Offline{ get; } = " (Offline)";
    public static string msUnerwarteterFehler = "Es ist ein unerwarteter Fehler aufgetreten. Bitte kontaktieren Sie ihren Systemadministrator.";
    /// <summary>
    /// Holds the same text as msUnerwarteterFehler, but as a get-only property rather than a
    /// writable field.
    /// </summary>
    public static string msFehlerKeinSatz { get;  } = "Es ist ein unerwarteter Fehler aufgetreten. Bitte kontaktieren Sie ihren Systemadministrator.";

   
    public static bool mbOfflineWgFehler = false;
    public static bool mbNFCKurzAus = false;

    public static bool AppStart { get; set; } = false;

    /// <summary>
    /// The only field declared readonly here, so it stays true once the type is initialized.
    /// </summary>
    internal static readonly bool gbLogToast = true;
    public static string LogTag = ".GarraRio.Fehler: ";

    #region "Bezeichnungen"
    public static string ERFOLGREICH { get; } = "ERFOLGREICH";
    public static string KEINSATZ { get; } = "KEINSATZ";

    public static string Urlaubsantrag { get; } = "Urlaubsantrag";
    public static string UrlaubsantragStorno { get; } = "Urlaubsantrag stornieren";
    public static string Krankmeldung { get; } = "Krankmeldung";
    public static string Kostenstellen_Modus { get; } = "Kostenstellen-Modus";
    public static string Nachrichten { get; } = "Nachrichten";

    
    public static bool BlitzAN { get; set; } = false;

    public static string QRCode { get; } = "QR-Scan";
    public static string NFC { get; } = "NFC";
    public static bool gbPasswortSchutzAN = false;
    public static bool gbPasswortSchutzANOK = false;

    public static double GpsGenauigkeit { get; } = 100;
    public static string ModulGarraRio { get; } = "402";
    public static string ModulGarraRioKstModus { get; } = "405";
    /// <summary>
    /// Starts as ModulGarraRio ("402"). ModulGarraRioKstModus ("405") is the other module code
    /// defined here. Static initializers run in textual order, so this stands after ModulGarraRio.
    /// </summary>
    public static string Modul { get; set; } = ModulGarraRio;

    /// <summary>
    /// All wait flags start false and have public setters.
    /// </summary>
    public static bool WartenAufSchreibenZeit { get; set; } = false;
    public static bool WartenAufSchreibenUrlaubKrank { get; set; } = false;
    public static bool WartenAufSchreibenPushNachricht { get; set; } = false;
    public static bool WartenAufSchreibenPushNachrichtAnlage { get; set; } = false;
    public static bool WartenAufSchreibenNotification { get; set; } = false;
    public static bool WartenAufSchreibenNFC { get; set; } = false;
    #endregion

    #region "Timer-Variablen"

    /// <summary>
    /// No timer exists until code assigns one, so any use has to handle the initial null.
    /// </summary>
    public static System.Timers.Timer mtimerZeit = null;

    public static bool mbTScanTimer = false;

    public static bool mbTScanTimerBenutzer = false;

    public static bool mbEMailSchreiben = false;

    /// <summary>
    /// These properties have internal setters: code outside this assembly can read them but not
    /// change them.
    /// </summary>
    public static bool Test { get; internal set; } = false;

    public static bool Sleep { get; internal set; } = false;

    public static bool TimerZeit { get; internal set; } = false;

    public static bool TimerKstModus { get; internal set; } = false;
    public static bool TimerKstModusAus { get; internal set; } = false;

    /// <summary>
    /// The only property in this group that starts true.
    /// </summary>
    public static bool gbErsterStart { get; internal set; } = true;

    public static string Token { get; internal set; } = "";

    public static string version_akt_app { get; internal set; } = "";

    public static bool version_akt_app_msg { get; internal set; } = false;

    public static bool TokenSchreiben { get; internal set; } = false;


    /// <summary>
    /// Starts null although the type is not marked nullable, so readers should not assume an
    /// instance.
    /// </summary>
    public static NFCGarraRio nFCGarraRio { get; set; } = null;

    public static ItemsPage? mItemsPage;

    #endregion


    #region "Anzahl Zeiterfassungen auf der Homepage"
    /// <summary>
    /// Neither has an initializer, so they start at 0 and DateTime.MinValue.
    /// </summary>
    public static int ZeiterfassungCount { get; internal set; }

    public static System.DateTime AnmeldungErfolgreichdatumUhrzeit { get; internal set; }
    #endregion


    #region "sonstige Deklarationen"
    public static WebApi? webApi = null;
    public static bool LogInNeu = false;

    /// <summary>
    /// The marker texts are get-only and cannot be changed at run time.
    /// </summary>
    public static string gsNichtAusgestempelt { get; } = "**nicht ausgestempelt / App**";
    public static string gsNichtAusgestempeltVorhKst { get; } = "**nicht ausgestempelt in vorheriger Kst**";
    public static string gsAusgestempeltMitFalscherKst { get; } = "**ausgestempelt mit falscher Kst";
    public static string gsNichtAusgestempeltDieserKst { get; } = "**nicht ausgestempelt in dieser Kst**";
    /// <summary>
    /// The server and device times are kept as text and start empty.
    /// </summary>
    public static string gsFehlerUhrzeit24hBemerkung { get; set; } = "";
    public static bool FehlerUhrzeit24h { get; set; } = false;
    public static string UhrzeitServer { get; set; } = "";
    public static string UhrzeitHandy { get; set; } = "";

    /// <summary>
    /// Starts true, while the flags around it start false.
    /// </summary>
    public static bool MsgUhrzeitServerHandy { get; set; } = true;
    public static bool MsgNichtGesynct { get; set; } = false;
    public static bool gbAlleTimerAus { get; internal set; } = false;
    #endregion


    /// <summary>
    /// The save error texts start empty, and the count starts at 0. Only code in this assembly can
    /// set them.
    /// </summary>
    public static string FehlerSpeichernZeiten { get; internal set; } = "";
    public static string FehlerSpeichernNachrichten { get; internal set; } = "";
    public static string FehlerSpeichernNachrichtenAnlage { get; internal set; } = "";

    public static string FehlerSpeichernUrlKrank { get; internal set; } = "";
    public static int FehlerSpeichernUrlKrnkAnzahl { get; internal set; } = 0;

    public static bool SleepNachrichten { get; internal set; } = false;
    public static bool TimerNachrichtenNeu { get; internal set; } = false;


    // define Status

    public static string StatusNichtGesendet = "50";     // 50 für noch nicht gesendet
    /// <summary>
    /// Status codes are kept as strings, so they are compared as text, not as numbers.
    /// </summary>
    public static string StatusNichtGesendetMitFoto = "59";

    /// <summary>
    /// Being async void, callers cannot await it or catch its errors. It returns to the caller at
    /// the first await, and every failure is handled by the catch inside.
    /// </summary>
    public static async void PlayAudioFile(string filename)
    {
        try
        {

            // Uses the plugin's shared manager instance rather than creating one.
            var audioManager = AudioManager.Current;
            // The file is opened from the app package, so filename must name a packaged asset. If
            // it is missing, the open throws, and the catch below shows that as an alert. The
            // player has the sound from the stream once Play returns, so the stream is disposed
            // when this block ends.
            using Stream audioStream = await FileSystem.OpenAppPackageFileAsync(filename);
            var audioPlayer = audioManager.CreatePlayer(audioStream);

            // Play starts playback and returns; the player is a local and is not kept or disposed
            // here, since disposing it would stop the sound.
            audioPlayer.Play();
        }
        catch (Exception ex)
        {
            // The alert shows a fixed German prefix followed by the exception's own message.
            gIMessage.LongAlert("Fehler Audio-Ausgabe: " + ex.Message);
        }
    }

}

/*
 * Runs a time clock for one cost center. Employees identify themselves by NFC chip or by an
 * encrypted QR code. Each accepted identification either starts a new time entry in the local
 * database or, when an entry to continue already exists, opens KstModusAuswahl for that employee.
 * Both the NFC path and the barcode path check the firm, the personnel number and the employee's
 * cost-center assignment before they write, and the shown list is rebuilt from mdb after each
 * write. OnAppearing picks the scan mode and starts two timers: a one-second license check, and a
 * five-second timer that pushes pending data to the web API and closes entries older than the
 * ZeitBeendenAuto setting. The chosen cost center, its label and its scan setting live in static
 * fields shared by every instance, and they are saved to the user settings when the page
 * disappears or the app is left with the back button.
 */
using Camera.MAUI.ZXingHelper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CaltaRo.Datenbank;
using CaltaRo.Models;
using CaltaRo.Services;
using System.Collections;
using System.Collections.ObjectModel;
using System.Reflection.Metadata.Ecma335;
using System.Text;
using Camera.MAUI;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;
using Microsoft.VisualBasic;
using Plugin.Maui.Audio;
using Microsoft.Maui.Controls;

namespace CaltaRo;

public partial class KstModus : ContentPage
{
    #region Private Sub/Dim
    /// <summary>
    /// Selected cost center number as text. It is static, so it outlives any one instance of the
    /// page. An empty string means none is chosen, and then every scan path stops with a message.
    /// </summary>
    static string msKst = "";
    /// <summary>
    /// Scan setting of the selected cost center, -1 until one is loaded. OnAppearing and
    /// NFCCItem_Clicked read the values -1, 0, 1 and 2 to choose between QR camera and NFC.
    /// </summary>
    static int miGarraRio_Scan = -1;
    /// <summary>
    /// Cost center whose employee assignments were last requested.
    /// DatenLesenKostenstelleArbeitnehmer compares it with msKst, so each cost center is fetched
    /// once until the constructor clears this field.
    /// </summary>
    static string msKstPnr = "";
    /// <summary>
    /// Label shown on cmdkst next to the number. It keeps this prompt text until a cost center is
    /// loaded or set through KostenstelleBezeichnung.
    /// </summary>
    static string msKstBez = $"Bitte clicken Sie hier um eine Kostenstelle auszuwählen";
    /// <summary>
    /// Set by OnKstButtonClicked while the cost center picker is open. OnDisappearing then leaves
    /// mbIsAnalyzing unchanged, and every setter of the static properties clears the flag again.
    /// </summary>
    static bool mbMCKstAufruf = false;

    /// <summary>
    /// Latch that lets only one decoded barcode be processed at a time. CameraView_BarcodeDetected
    /// sets it, and only a ScanLoeschen timer clears it.
    /// </summary>
    private bool mbScan = false;
    /// <summary>
    /// True once cameraViewEinschalten has wired the camera events. OnDisappearing resets it, so
    /// the next call wires them again instead of only restarting the camera.
    /// </summary>
    private bool mbcameraView = false;
    /// <summary>
    /// Keeps the one-second license timer from OnAppearing alive. The timer stops itself on the
    /// first tick that finds this flag false.
    /// </summary>
    private bool mbTLizenz = false;
    /// <summary>
    /// True while the login failure dialog is open, so later timer ticks do not open a second one.
    /// </summary>
    private bool mbTLizenzAlert = false;
    /// <summary>
    /// Blocks MyListView_Refreshing from reloading while a refresh, or the auto-close loop in
    /// SchreibenAsync, is running.
    /// </summary>
    private bool mbRefreshing = false;
    Size eSize = new Size(0, 0);
    private string msLog = "KstModus";
    private string msBenutzername = "";

    private IList<Zeiterfassung> mlstZeiterfassung { get; set; }
    private DB mdb = new DB();
    /// <summary>
    /// Today's date as a short date string in the current culture. Queries parse it back with
    /// Convert.ToDateTime, which gives midnight of that day. OnAppearing and every SchreibenAsync
    /// tick renew it, so queries move to the new day after midnight.
    /// </summary>
    private string msAktDatum = base_.DatumEuropa().ToShortDateString();
    /// <summary>
    /// Counts consecutive timer ticks in which all upload wait flags were set. SchreibenAsync
    /// resets it as soon as an upload pass runs.
    /// </summary>
    private int miZeit = 0;
    /// <summary>
    /// Counts timer ticks from 0 to 11 and then wraps to 0.
    /// </summary>
    private int miRefreshZeit = 0;
    private string msTitle = $"KST-Modus";
    /// <summary>
    /// Flipped for every list cell that appears, and Cell_OnAppearing grays a cell whenever the
    /// flag is set.
    /// </summary>
    private bool isRowEven = false;

    /// <summary>
    /// The msls fields record the firm, cost center, personnel number, date and time of the last
    /// accepted scan. The NFC handler compares firm, number and time to drop a repeated read.
    /// </summary>
    private string mslsfa = "";
    private string mslskst = "";
    private string mslspnr = "";
    private string mslsdatum = "";
    /// <summary>
    /// Stays at default until the first scan, which sets it to the current time.
    /// </summary>
    private DateTime mslsZeit;
    private bool mbIsAnalyzing = false;
    /// <summary>
    /// Set to 1 for two seconds after a first back press on Android. A second press while it is set
    /// leaves the app.
    /// </summary>
    private int miAppVerlassen = 0;
    /// <summary>
    /// When true, the NFC handlers write extra trace entries through base_.LogError.
    /// </summary>
    private Boolean mbLog = false;
    private StringBuilder msProt = new StringBuilder("");
    /// <summary>
    /// Five-second timer created by TimerKstModus. The field is kept so that a new timer is only
    /// made when none exists or the old one has stopped.
    /// </summary>
    IDispatcherTimer timerSchreibenRefresh;
    #endregion Private Sub/Dim

    /// <summary>
    /// Builds the page and restores the cost center. A saved KstModusKostenstelle is looked up in
    /// the local database to load its label and scan setting. When the saved value is empty but the
    /// firm has exactly one cost center, that one is taken. The constructor also hooks the NFC read
    /// event and resolves the IMessage and ISdk services; any failure is only logged.
    /// </summary>
    public KstModus()
    {
        try
        {
            InitializeComponent();

            Title = msTitle;

            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            // The web API object and the user settings are created or loaded on demand, because
            // the rest of the page dereferences benutzerEinstellungen without further checks.
            if (Deklarationen.webApi == null) { Deklarationen.webApi = new WebApi(); }
            if (Deklarationen.webApi.benutzerEinstellungen == null) { Deklarationen.webApi.DatenLesenBenutzer(); }

            // Clearing this field forces one assignment fetch for the restored cost center on the
            // next OnAppearing.
            msKstPnr = "";
            if (Deklarationen.webApi.benutzerEinstellungen.KstModusKostenstelle != null)
            {
                msKst = Deklarationen.webApi.benutzerEinstellungen.KstModusKostenstelle;
                if (msKst.Length > 0)
                {
                    // The text is turned into an integer with base_.NullCut.Integer_. If the cost
                    // center is not found, the static label and scan setting keep whatever values
                    // they already had.
                    var kostenstelle = mdb.GetKostenstelle(Deklarationen.webApi.benutzerEinstellungen.Firma, base_.NullCut.Integer_(msKst));
                    if (kostenstelle != null)
                    {
                        msKstBez = base_.NullCut.String_(kostenstelle.bez);
                        miGarraRio_Scan = base_.NullCut.Integer_(kostenstelle.GarraRio_Scan);
                    }
                }
                else
                {
                    // Only an empty saved value reaches this branch. With zero or several cost
                    // centers msKst stays empty, and the user must pick one through cmdkst.
                    IList<Kostenstelle> lstKst = mdb.GetKostenstellen(Deklarationen.webApi.benutzerEinstellungen.Firma, true);
                    if (lstKst.Count == 1)
                    {
                        msKst = lstKst[0].Kst.ToString();
                        msKstBez = base_.NullCut.String_(lstKst[0].bez);
                        miGarraRio_Scan = base_.NullCut.Integer_(lstKst[0].GarraRio_Scan);
                    }
                }
            }

            if (Deklarationen.nFCGarraRio == null) { Deklarationen.nFCGarraRio = new Models.NFCGarraRio(); }
            // onStartNfCScanAsync is the entry point for every NFC read. NFCCItem_Clicked removes
            // the handler and adds it again, so a single subscription remains.
            Deklarationen.nFCGarraRio.StartNfCScan += onStartNfCScanAsync;

            // The manual scan button is shown only when Deklarationen.Test is set.
            if (Deklarationen.Test) { cmdScan.IsVisible = true; }

            msBenutzername = Deklarationen.webApi.benutzerEinstellungen.Benutzername;

            try
            {
                // The services come from the MAUI dependency container of the main page. If any
                // link in the chain is null the field stays null, and exceptions here are ignored.
                if (Deklarationen.gIMessage == null)
                    Deklarationen.gIMessage = Microsoft.Maui.Controls.Application.Current?.MainPage?.Handler?.MauiContext?.Services?.GetService<IMessage>();

                if (Deklarationen.gISdk == null)
                    Deklarationen.gISdk = Microsoft.Maui.Controls.Application.Current?.MainPage?.Handler?.MauiContext?.Services?.GetService<ISdk>();
            }
            catch { }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".KstModus", ex.Message, "", false);
        }
    }
    /// <summary>
    /// Loads the assignments of employees to the current cost center from the web API. Both scan
    /// paths later check these assignments through getKostenstelleArbeitnehmer. The method is async
    /// void and OnAppearing starts it without waiting.
    /// </summary>
    private async void DatenLesenKostenstelleArbeitnehmer()
    {
        try
        {
            // Runs only when a cost center is chosen and differs from the one last fetched. The
            // web service version has its dots removed and is read as one integer; below the
            // threshold no fetch is made, but msKstPnr is still updated, so the check is not
            // repeated for this cost center.
            if (msKst.Length > 0 & !msKst.Equals(msKstPnr))
            {
                //Aktuelle Kostenstellenzuordnungen holen
                if (base_.NullCut.Integer_(Deklarationen.webApi.benutzerEinstellungen.VersionWebService.Replace(".", "")) >= 60003056)
                {
                    await Deklarationen.webApi.DatenLesenKostenstelleArbeitnehmer(msKst);
                }

                msKstPnr = msKst;
            }
        }
        catch (Exception ex)
        {
            CaltaRo.Services.base_.LogError(msLog + ".DatenLesenKostenstelleArbeitnehmer", ex.Message, "", false);
        }
    }
    /// <summary>
    /// Shows a message either as a long toast through IMessage or as a modal alert with an OK
    /// button. The toast is used in NFC mode or when the title is empty; otherwise DisplayAlert is
    /// awaited. Callers do not await this method, so their code continues at once.
    /// </summary>
    private async void DisplayAlertToast(string title, string message)
    {
        try
        {
            if (NFCEingeschaltet() | title.Length == 0)
            {
                Deklarationen.gIMessage.LongAlert(message);
            }
            else { await DisplayAlert(title, message, "OK"); }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".DisplayAlertToast", ex.Message, "", false);
        }
    }
    /// <summary>
    /// Handles one NFC read. In order, it checks the licensed module, a chosen cost center, a
    /// non-empty serial, a known and unblocked chip of the user's firm with a personnel number, and
    /// the employee's assignment to the cost center; a failed check only shows a message. A read
    /// that passes either opens KstModusAuswahl for an existing entry or creates and saves a new
    /// entry starting now.
    /// </summary>
    private async Task onStartNfCScanAsync_(string serialNumber)
    {

        try
        {
            if (mbLog) { base_.LogError(msLog + ".onStartNfCScanAsync_ 2", serialNumber + " Kst:" + msKst, "", false); }

            // Reads are processed only when the licensed module equals
            // Deklarationen.ModulGarraRioKstModus; otherwise the message names the module that is
            // currently set.
            if (Deklarationen.webApi.benutzerEinstellungen.Modul.Equals(Deklarationen.ModulGarraRioKstModus))
            {
                if (msKst.Length > 0)
                {
                    if (serialNumber == null || serialNumber.Length == 0)
                    {
                        DisplayAlertToast("NFC", "Leerer NFC.");
                    }
                    else
                    {
                        DateTime dtAktuell = base_.DatumEuropa();

                        // The serial is normalised to upper case with dashes before the lookup, so
                        // "04:a1:ff" becomes "04-A1-FF".
                        serialNumber = serialNumber.ToUpper().Replace(":", "-");
                        NearFieldCommunication? nfcLsg = mdb.GetNFC(Deklarationen.webApi.benutzerEinstellungen.Firma, serialNumber, 0);
                        if (nfcLsg == null)
                        {
                            DisplayAlertToast("NFC in DB nicht vorhanden", "Es konnte kein gültiger NFC gefunden werden.");
                        }
                        else if (nfcLsg.gesperrt)
                        {
                            DisplayAlertToast("NFC", "Dieser NFC-Chip ist gesperrt.");
                        }
                        else
                        {
                            // The chip must belong to the user's firm and carry a personnel number
                            // above 0; otherwise the message asks the user to check those values.
                            if (nfcLsg.fa.Equals(Deklarationen.webApi.benutzerEinstellungen.Firma))
                            {
                                if (nfcLsg.pnr > 0)
                                {
                                    bool bKstBereich = false;
                                    KostenstelleArbetnehmer? kstArbLsg = null;
                                    // Version gate as in DatenLesenKostenstelleArbeitnehmer. With
                                    // a new enough web service the employee needs an assignment
                                    // row with pnr above 0; with an older one every employee is
                                    // accepted.
                                    if (base_.NullCut.Integer_(Deklarationen.webApi.benutzerEinstellungen.VersionWebService.Replace(".", "")) >= 60003056)
                                    {
                                        kstArbLsg = mdb.getKostenstelleArbeitnehmer(Deklarationen.webApi.benutzerEinstellungen.Firma, base_.NullCut.Integer_(msKst), base_.NullCut.Integer_(nfcLsg.pnr));
                                        if (kstArbLsg != null)
                                        {
                                            if (kstArbLsg.pnr > 0)
                                            {
                                                bKstBereich = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        bKstBereich = true;
                                    }

                                    if (bKstBereich)
                                    {
                                        // The first read in the page's lifetime starts the clock
                                        // at the current time. That read still passes the repeat
                                        // check, because mslsfa is empty at that point.
                                        if (mslsZeit == default)
                                        {
                                            mslsZeit = DateTime.Now;
                                        }

                                        TimeSpan span = (DateTime.Now).Subtract(mslsZeit);
                                        long seconds = (long)span.TotalSeconds;
                                        // Repeat guard: a read with the same firm and personnel
                                        // number within 3 whole seconds of the last accepted read
                                        // is dropped. After 1.6 s, seconds is 1 and the message
                                        // asks for 2 more seconds; after 0.4 s, seconds is 0 and
                                        // the read is dropped without a message. A different chip
                                        // skips the guard and becomes the new reference.
                                        if ((nfcLsg.fa.Equals(mslsfa) & nfcLsg.pnr.ToString().Equals(mslspnr)) &
                                            seconds < 3)
                                        {
                                            if (seconds > 0)
                                            {
                                                DisplayAlertToast("NFC", "Bitte warten sie noch " + Convert.ToString(3 - seconds) + " Sekunden.");
                                            }
                                        }
                                        else
                                        {

                                            // Only an accepted read moves the reference. Dropped
                                            // repeats keep the old time, so the three seconds are
                                            // not extended.
                                            mslsfa = nfcLsg.fa;
                                            mslskst = msKst;
                                            mslspnr = nfcLsg.pnr.ToString();
                                            mslsdatum = msAktDatum;
                                            mslsZeit = DateTime.Now;

                                            var db = new DB();
                                            // The query window starts at midnight of msAktDatum
                                            // shifted by StundenMinus. With ZeitBeendenAuto 12 at
                                            // 09:00, for example, it starts at 21:00 the previous
                                            // day.
                                            var zjbLst = db.getZeiterfassung(nfcLsg.fa, base_.NullCut.Integer_(msKst), nfcLsg.pnr.ToString(), Convert.ToDateTime(msAktDatum).AddHours(StundenMinus()), false, Deklarationen.KostenstellenModus, false, false, true, false, false);
                                            if (zjbLst.Count > 0)
                                            {
                                                // If the first entry returned ended in the current
                                                // minute, a new start is refused until the minute
                                                // changes. At 14:05:20 after an end of "14:05", the
                                                // message asks for 40 seconds.
                                                if (zjbLst.FirstOrDefault().ende.Equals(dtAktuell.Hour.ToString("00") + ":" + dtAktuell.Minute.ToString("00")))
                                                {
                                                    DisplayAlertToast("Start GarraRio " + AppInfo.VersionString, "Bitte warten Sie noch " + (60 - CaltaRo.Services.base_.DatumEuropa().Second) + " Sekunden, bevor Sie erneut die Arbeitszeit starten dürfen.");

                                                    return;
                                                }
                                            }

                                            var mbAktualisieren = false;
                                            Zeiterfassung dbEntry;
                                            // This query differs from the one before only in its
                                            // eighth flag. Any result counts as an entry to
                                            // update, and the first one is used.
                                            var lst = db.getZeiterfassung(nfcLsg.fa, base_.NullCut.Integer_(msKst), nfcLsg.pnr.ToString(), Convert.ToDateTime(msAktDatum).AddHours(StundenMinus()), false, Deklarationen.KostenstellenModus, false, true, true, false, false);
                                            if (lst.Count > 0)
                                            {
                                                dbEntry = lst.FirstOrDefault();
                                                mbAktualisieren = true;
                                            }
                                            else { dbEntry = new Zeiterfassung(); }

                                            if (mbAktualisieren)
                                            {
                                                // Blocks further NFC reads in onStartNfCScanAsync
                                                // while KstModusAuswahl is shown. OnAppearing clears
                                                // the block when this page shows again.
                                                Deklarationen.mbNFCKurzAus = true;
                                                KstModusAuswahl kstAuswahl = new KstModusAuswahl(nfcLsg.fa, nfcLsg.pnr.ToString(), nfcLsg.bez, msBenutzername, base_.NullCut.Integer_(msKst), "", NFCEingeschaltet());
                                                await Navigation.PushAsync(kstAuswahl, true);
                                            }
                                            else
                                            {
                                                // New entry: it begins at the current hour and
                                                // minute with no end, carries the cost-center
                                                // symbol, the current user and the last known
                                                // position, and has sync set to false.
                                                dbEntry.guid = base_.guid;
                                                dbEntry.fa = nfcLsg.fa;
                                                dbEntry.kst = base_.NullCut.Integer_(msKst);
                                                dbEntry.pnr = nfcLsg.pnr;
                                                dbEntry.datum = dtAktuell.Date;
                                                dbEntry.beginn = dtAktuell.Hour.ToString("00") + ":" + dtAktuell.Minute.ToString("00");
                                                dbEntry.pnr_name = nfcLsg.kst_bez;
                                                dbEntry.angelegt_von = Deklarationen.webApi.benutzerEinstellungen.Benutzername;
                                                dbEntry.angelegt_am = base_.DatumEuropa();
                                                dbEntry.export = false;
                                                dbEntry.symbol = Deklarationen.KostenstellenModus;
                                                dbEntry.korrektur = false;
                                                dbEntry.programm = Deklarationen.Modul;
                                                dbEntry.latitude = base_.Latitude;
                                                dbEntry.longitude = base_.Longitude;
                                                dbEntry.sync = false;
                                                dbEntry.zeitmanipulation = Deklarationen.FehlerUhrzeit24h;

                                                if (mdb.setZeiterfassung(dbEntry))
                                                {
                                                    // After a successful save, the list for the whole
                                                    // cost center (empty personnel number) is reloaded
                                                    // and drawn. The five-second timer is started if the
                                                    // shared flag says it is not running.
                                                    mlstZeiterfassung = mdb.getZeiterfassung(nfcLsg.fa, base_.NullCut.Integer_(msKst), "", Convert.ToDateTime(msAktDatum).AddHours(StundenMinus()), false, Deklarationen.KostenstellenModus, false, false, true, false, false);
                                                    ListViewResource(Deklarationen.TimerKstModus);

                                                    if (!Deklarationen.TimerKstModus) { TimerKstModus(); }
                                                }
                                                else
                                                {
                                                    DisplayAlertToast("Zeiterfassung", "Es ist ein Fehler beim Speichern der Daten aufgetreten.");
                                                }
                                            }
                                        }
                                    }
                                    else { DisplayAlertToast("Firma " + nfcLsg.fa, "Arbeitnehmer " + nfcLsg.pnr + " ist nicht in der GarraRio Kostenstellensteuerung zugeordnet"); }
                                }
                                else { DisplayAlertToast("NFC", "Bitte überprüfen Sie die Personalnummer."); }
                            }
                            else { DisplayAlertToast("NFC", "Bitte überprüfen Sie die Firma."); }
                        }
                    }
                }
                else { DisplayAlertToast("NFC", "Bitte geben Sie eine Kostenstelle ein."); }
            }
            else
            {
                DisplayAlertToast("Modul", "Bitte prüfen Sie ihre Lizenz. Lizenz ist " + Deklarationen.webApi.benutzerEinstellungen.Modul);
            }

        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".onStartNfCScanAsync_", ex.Message, "", false);
        }
    }
    /// <summary>
    /// Handler of the StartNfCScan event. It reads the serial from the shared nFCGarraRio object
    /// and passes it to onStartNfCScanAsync_. This happens only while gbKstModus is set, which
    /// OnAppearing does, and not while mbNFCKurzAus blocks reads after KstModusAuswahl was opened.
    /// As an async void handler, its exceptions end in the catch here.
    /// </summary>
    private async void onStartNfCScanAsync()
    {

        try
        {
            if (mbLog)
            {
                base_.LogError(msLog + ".onStartNfCScanAsync 1", "", "", false);
                base_.LogError(msLog + ".onStartNfCScanAsync 2", Deklarationen.nFCGarraRio.serialNumber.ToUpper().Replace(":", "-"), "", false);
            }
            if (Deklarationen.gbKstModus)
            {
                string serialNumber = Deklarationen.nFCGarraRio.serialNumber;
                if (!Deklarationen.mbNFCKurzAus)
                {
                    await onStartNfCScanAsync_(serialNumber);
                }
            }
        }
        catch (Exception ex)
        {
            DisplayAlertToast("Zeiterfassung", "5" + mlstZeiterfassung.Count.ToString());
            base_.LogError(msLog + ".onStartNfCScanAsync", ex.Message, "", false);
        }
    }
    /// <summary>
    /// The title gets the offline suffix when the new state has no Internet access, or when
    /// Deklarationen.mbOfflineWgFehler is set.
    /// </summary>
    private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
        try
        {
            TitelSetzen(!(e.NetworkAccess == NetworkAccess.Internet) | Deklarationen.mbOfflineWgFehler);
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".Connectivity_ConnectivityChanged 2", ex.Message, "", false);
        }
    }
    /// <summary>
    /// Sets the page title with or without the offline suffix. The change is posted to the main
    /// thread, where MAUI requires UI properties to be set.
    /// </summary>
    private void TitelSetzen(bool Offline)
    {
        try
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    if (!Offline)
                    {
                        Title = msTitle;
                    }
                    else
                    {
                        Title = msTitle + Deklarationen.GarraRio_Offline;
                    }
                }
                catch (Exception ex)
                {
                    base_.LogError(msLog + ".TitelSetzen 1", ex.Message, "", false);
                }
            });
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".TitelSetzen 2", ex.Message, "", false);
        }
    }
    /// <summary>
    /// Static accessors to the selection shared by all instances. Each setter also clears
    /// mbMCKstAufruf, which ends the picker state set in OnKstButtonClicked.
    /// </summary>
    public static string Kostenstelle
    {
        get { return msKst; }
        set
        {
            msKst = value;
            mbMCKstAufruf = false;
        }
    }
    public static string KostenstelleBezeichnung
    {
        get { return msKstBez; }
        set
        {
            msKstBez = value;
            mbMCKstAufruf = false;
        }
    }
    public static int GarraRio_Scan
    {
        get { return miGarraRio_Scan; }
        set
        {
            miGarraRio_Scan = value;
            mbMCKstAufruf = false;
        }
    }
    #region Steuern QR-Code/NFC
    /// <summary>
    /// Switches between the QR camera and the NFC view; the getter reports whether the camera is
    /// visible. Setting true shows the camera, and shows the scanner grid only if a cost center is
    /// chosen. Setting false hides the camera but leaves the scanner grid as it was. The NFC grid
    /// shows exactly when the camera is off and silent mode is off, and the camera stays enabled in
    /// both cases.
    /// </summary>
    public bool QRCodeScanner
    {
        get
        {
            bool bLsg = false;
            try
            {
                bLsg = cameraView.IsVisible;
            }
            catch (Exception ex)
            {
                CaltaRo.Services.base_.LogError(msLog + ".QRCodeScanner", ex.Message, "", false);
            }

            return bLsg;
        }
        set
        {
            try
            {
                // The photo button shows only while the scan-mode label reads QR code. Callers
                // therefore set ScanArtKstModus.Text before they set this property.
                cmdFoto.IsVisible = ScanArtKstModus.Text.Equals(Deklarationen.QRCode);

                if (cameraView != null)
                {
                    cameraView.IsVisible = value;
                    cameraView.IsEnabled = true;
                }
                mbIsAnalyzing = value;
                if (value)
                {

                    if (msKst.Length > 0)
                    {
                        GridKstModusScanner.IsVisible = value;
                    }
                    else { GridKstModusScanner.IsVisible = false; }
                }

                GridKstModusScannerNFC.IsVisible = !value & !Deklarationen.webApi.benutzerEinstellungen.SilentModus;
            }
            catch (Exception ex)
            {
                CaltaRo.Services.base_.LogError(msLog + ".QRCodeScanner", ex.Message, "", false);
            }
        }
    }
    /// <summary>
    /// Works like QRCodeScanner, but it also enables or disables the camera along with the value
    /// and leaves both grids untouched.
    /// </summary>
    public bool QRCodeFoto
    {
        get
        {
            bool bLsg = false;
            try
            {
                bLsg = cameraView.IsVisible;
            }
            catch (Exception ex)
            {
                CaltaRo.Services.base_.LogError(msLog + ".QRCodeFoto", ex.Message, "", false);
            }

            return bLsg;
        }
        set
        {
            try
            {
                cmdFoto.IsVisible = ScanArtKstModus.Text.Equals(Deklarationen.QRCode);
                if (cameraView != null)
                {
                    cameraView.IsVisible = value;
                    cameraView.IsEnabled = value;
                }

                mbIsAnalyzing = value;
            }
            catch (Exception ex)
            {
                CaltaRo.Services.base_.LogError(msLog + ".QRCodeFoto", ex.Message, "", false);
            }
        }
    }
    #endregion

    /// <summary>
    /// On leaving the page, the camera events are marked for re-wiring. On Android the shared timer
    /// flag is cleared, so the five-second timer stops on its next tick. The cost center and zoom
    /// are then saved. While the picker is open, mbIsAnalyzing keeps its value.
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        try
        {
            mbcameraView = false;
            if (DeviceInfo.Current.Platform == DevicePlatform.Android) { Deklarationen.TimerKstModus = false; }
            if (!mbMCKstAufruf) { mbIsAnalyzing = false; }

            SpeichernKst();
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".OnDisappearing", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Writes the current cost center and the zoom slider value into the user settings and stores
    /// them through mdb.setBenutzer. The constructor reads KstModusKostenstelle back the next time
    /// the page is created. Nothing is saved when webApi or its settings are missing.
    /// </summary>
    private void SpeichernKst()
    {
        try
        {
            if (msKst != null & Deklarationen.webApi != null)
            {
                if (Deklarationen.webApi.benutzerEinstellungen != null)
                {
                    Deklarationen.webApi.benutzerEinstellungen.KstModusKostenstelle = msKst;
                    Deklarationen.webApi.benutzerEinstellungen.foto_zoom = cmdSlider.Value;
                    mdb.setBenutzer(Deklarationen.webApi.benutzerEinstellungen);
                }
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".SpeichernKst", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Runs as each list cell appears and grays every second one by flipping isRowEven. The flag is
    /// only flipped and never reset, so the stripes follow the order in which cells appear rather
    /// than their positions. The handler also refreshes the offline suffix from base_.getInternet.
    /// </summary>
    private void Cell_OnAppearing(object sender, EventArgs e)
    {
        try
        {
            if (isRowEven)
            {
                ViewCell cellSender = (ViewCell)sender;
                if (cellSender.View != null)
                {
                    cellSender.View.BackgroundColor = Colors.Gray;
                }
            }

            isRowEven = !isRowEven;

            if (base_.getInternet(true))
            {
                Title = msTitle;
            }
            else
            {
                Title = msTitle + Deklarationen.GarraRio_Offline;
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".Cell_OnAppearing", ex.Message, "", false);
        }
    }

    /// <summary>
    /// The camera zoom follows the slider; errors are ignored.
    /// </summary>
    private void OnSliderValueChanged(object sender, ValueChangedEventArgs args)
    {
        try
        {
            cameraView.ZoomFactor = (float)args.NewValue;
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Starts the camera once when the view has loaded. The handler removes itself first, so a
    /// later Loaded event does not start the camera again.
    /// </summary>
    private async void CameraViewOnLoaded(object sender, EventArgs e)
    {

        try
        {
            cameraView.Loaded -= CameraViewOnLoaded;

            //Anhalten damit die Ansicht tatsächlich losläuft - aus wasi welchem Grund?
            await Task.Delay(1);
            await cameraView.StartCameraAsync();

        }
        catch (Exception) { }
    }

    /// <summary>
    /// When cameras are found, the first one is chosen and started on the main thread with eSize.
    /// With none detected, nothing happens.
    /// </summary>
    private void CameraView_CamerasLoaded(object sender, EventArgs e)
    {
        try
        {
            if (cameraView.NumCamerasDetected > 0)
            {
                cameraView.Camera = cameraView.Cameras.First();

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await cameraView.StartCameraAsync(eSize);
                });
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".CameraView_CamerasLoaded", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Handles a decoded QR code, letting only the first detection through. mbScan stays set while
    /// the code is processed. It is cleared by a ScanLoeschen timer, which the checks in
    /// DatenSchreibenArbeitnehmerAsync start, or by OnAppearing or the photo button. The camera is
    /// stopped during processing; on success a sound plays, the top page is popped and the camera
    /// restarts, and otherwise the camera simply restarts.
    /// </summary>
    private void CameraView_BarcodeDetected(object sender, BarcodeEventArgs args)
    {
        string sJson;
        try
        {
            if (!mbScan)
            {
                mbScan = true;
                // Only the first result is used; the decoder options have ReadMultipleCodes
                // switched off.
                sJson = args.Result[0].Text;

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await cameraView.StopCameraAsync();
                    // DatenSchreibenArbeitnehmerAsync acts only while mbScan is true, which holds
                    // here. It returns true only when a new entry was written, so opening
                    // KstModusAuswahl for an open entry does not pop the page.
                    if (await DatenSchreibenArbeitnehmerAsync(sJson))
                    {
                        CaltaRo.Models.Deklarationen.PlayAudioFile("scanner.wav");
                        //Kostenstelle wurde gefunden
                        await Navigation.PopAsync(true);
                        CameraResult result_ = await cameraView.StartCameraAsync(eSize);
                    }
                    else
                    {
                        await cameraView.StartCameraAsync(eSize);
                    }
                });
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".scanView_OnScanResult", ex.Message, "", false);
        }
    }
    /// <summary>
    /// Rebuilds the list source from mlstZeiterfassung unless silent mode hides the list. Closed
    /// entries turn light green. Open entries use the current time as their end for the
    /// calculation, and turn light yellow when a pause has begun but has no length yet. The items
    /// are changed in place and collected into a new ObservableCollection.
    /// </summary>
    private void ListViewResource(bool TimerKstModus)
    {
        try
        {
            ListViewKstModus.IsVisible = !Deklarationen.webApi.benutzerEinstellungen.SilentModus;
            lblGescAn.IsVisible = !Deklarationen.webApi.benutzerEinstellungen.SilentModus;
            lblGescAnNFC.IsVisible = !Deklarationen.webApi.benutzerEinstellungen.SilentModus;
            bvGescAn.IsVisible = !Deklarationen.webApi.benutzerEinstellungen.SilentModus;

            if (!Deklarationen.webApi.benutzerEinstellungen.SilentModus)
            {
                IList<Zeiterfassung> lstAnzeige = new ObservableCollection<Zeiterfassung>();

                if (mlstZeiterfassung != null)
                {
                    DateTime dtAktuall = base_.DatumEuropa();
                    foreach (var item in mlstZeiterfassung)
                    {
                        string sEnde = "";
                        if (item.ende.Length > 0) { sEnde = item.ende; item.farbe = Colors.LightGreen; }
                        else
                        {
                            sEnde = dtAktuall.Hour.ToString("00") + ":" + dtAktuall.Minute.ToString("00");
                            // Each pair is combined with & before the | chain, so the entry turns
                            // yellow if any of the five pauses has a start time but an empty
                            // length.
                            if (item.pause1.Length == 0 & item.pause_beginn1 != default |
                                item.pause2.Length == 0 & item.pause_beginn2 != default |
                                item.pause3.Length == 0 & item.pause_beginn3 != default |
                                item.pause4.Length == 0 & item.pause_beginn4 != default |
                                item.pause5.Length == 0 & item.pause_beginn5 != default)
                            {
                                item.farbe = Colors.LightYellow;
                            }
                        }
                        double dMinuten = 0;
                        // A stored pause length is added as minutes; a running pause adds the
                        // minutes since its start. For example, pause1 "30" plus pause2 begun 12
                        // minutes ago gives 42 minutes.
                        if (item.pause1.Length > 0) { dMinuten = dMinuten + base_.NullCut.Double_(item.pause1); }
                        else { if (item.pause_beginn1 != default) { dMinuten = dMinuten + (dtAktuall.Subtract(Convert.ToDateTime(item.pause_beginn1))).TotalMinutes; } }
                        if (item.pause2.Length > 0) { dMinuten = dMinuten + base_.NullCut.Double_(item.pause2); }
                        else { if (item.pause_beginn2 != default) { dMinuten = dMinuten + (dtAktuall.Subtract(Convert.ToDateTime(item.pause_beginn2))).TotalMinutes; } }
                        if (item.pause3.Length > 0) { dMinuten = dMinuten + base_.NullCut.Double_(item.pause3); }
                        else { if (item.pause_beginn3 != default) { dMinuten = dMinuten + (dtAktuall.Subtract(Convert.ToDateTime(item.pause_beginn3))).TotalMinutes; } }
                        if (item.pause4.Length > 0) { dMinuten = dMinuten + base_.NullCut.Double_(item.pause4); }
                        else { if (item.pause_beginn4 != default) { dMinuten = dMinuten + (dtAktuall.Subtract(Convert.ToDateTime(item.pause_beginn4))).TotalMinutes; } }
                        if (item.pause5.Length > 0) { dMinuten = dMinuten + base_.NullCut.Double_(item.pause5); }
                        else { if (item.pause_beginn5 != default) { dMinuten = dMinuten + (dtAktuall.Subtract(Convert.ToDateTime(item.pause_beginn5))).TotalMinutes; } }

                        // The TimeSpan keeps whole minutes only, so 42.8 minutes become 42.
                        TimeSpan span = new TimeSpan(0, (int)dMinuten, 0);

                        // Berechne die Dauer unter Berücksichtigung der Pause
                        item.dauer = Math.Round(base_.NullCut.Double_(Zeitenanzeige.BerechnungArbeitszeit(item.beginn, sEnde, item.pause1, item.pause2, item.pause3, item.pause4, item.pause5)), 2);
                        // The pause in hours, rounded to two decimals: 42 minutes give "0.7".
                        item.pause = Convert.ToString(Math.Round((dMinuten / 60), 2));
                        item.pause_uhrdarstelung = span.Hours.ToString("00") + ":" + span.Minutes.ToString("00");
                        // The hours are added to a fixed base date and read back as hour and
                        // minute. So 7.5 shows as "07:30", and values of 24 hours or more wrap:
                        // 25.25 shows as "01:15".
                        item.dauer_uhrdarstelung = new DateTime(1899, 12, 30).AddHours(item.dauer).Hour.ToString("00") + ":" + new DateTime(1899, 12, 30).AddHours(item.dauer).Minute.ToString("00");

                        lstAnzeige.Add(item);

                    }
                }

                // The source is cleared and then replaced, EndRefresh stops a pull-to-refresh
                // indicator, and mbRefreshing is released for the next pull.
                ListViewKstModus.ItemsSource = null;
                ListViewKstModus.ItemsSource = lstAnzeige;
                ListViewKstModus.EndRefresh();

                mbRefreshing = false;
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".ListViewResource", ex.Message, "", false);
        }
    }
    /// <summary>
    /// Hour offset added to midnight of msAktDatum to get the start of the query window. The
    /// default of -24 starts at midnight of the previous day. With ZeitBeendenAuto between 10 and
    /// 24, the offset is the current hour minus that setting. At 15:00 with 10 it is +5 (today
    /// 05:00); at 09:00 with 12 it is -3 (yesterday 21:00). Either way, the window reaches back the
    /// setting's hours from the current full hour.
    /// </summary>
    private int StundenMinus()
    {
        int erg = -24;
        try
        {
            if (Deklarationen.webApi.benutzerEinstellungen.ZeitBeendenAuto >= 10 &
            Deklarationen.webApi.benutzerEinstellungen.ZeitBeendenAuto <= 24)
            {
                erg = base_.DatumEuropa().Hour - Deklarationen.webApi.benutzerEinstellungen.ZeitBeendenAuto;
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".StundenMinus", ex.Message, "", false);
        }

        return erg;
    }
    /// <summary>
    /// Prepares the page each time it shows. It re-arms the scan latch after 5 s, renews the date,
    /// clears the NFC block and other shared flags, and restarts the license check. It then loads
    /// the cost center's entries and assignments, draws the list, picks QR or NFC mode, and starts
    /// the refresh timer and a location fetch.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            //Nachdem NFC gelesen werden konnte Timer neu starten
            ScanLoeschen(5);
            msAktDatum = base_.DatumEuropa().ToShortDateString();
            Deklarationen.gbKstModus = true;
            Deklarationen.gbKstModusNFCLesen = false;
            Deklarationen.gbPasswortSchutzANOK = false;
            Deklarationen.mbNFCKurzAus = false;
            cmdkst.Text = msKst + "  " + msKstBez;

            // Both license flags are cleared before the new timer starts. Each tick posts
            // AktualisierenLizenz to the main thread and stops the timer once mbTLizenz is false.
            LizenzAlertTimerAus();
            mbTLizenz = true;
            IDispatcherTimer timer3 = Dispatcher.CreateTimer();
            timer3.Interval = TimeSpan.FromSeconds(1);
            timer3.Tick += (s, e) =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    AktualisierenLizenz();
                });
                if (!mbTLizenz)
                {
                    timer3.Stop();
                }
            };
            timer3.Start();

            // Without a cost center, mlstZeiterfassung keeps its previous value (null on the first
            // show), and the list is drawn from that.
            if (msKst.Length > 0)
            {
                mlstZeiterfassung = mdb.getZeiterfassung(Deklarationen.webApi.benutzerEinstellungen.Firma, base_.NullCut.Integer_(msKst), "", Convert.ToDateTime(msAktDatum).AddHours(StundenMinus()), false, Deklarationen.KostenstellenModus, false, false, true, false, false);
                DatenLesenKostenstelleArbeitnehmer();
            }

            ListViewResource(true);

            //QR-Code oder NFC? welches soll angemeldet werden
            if (msKst.Length > 0 &
                (
                    (Deklarationen.webApi.benutzerEinstellungen.BarcodeQRScanner |
                    !Deklarationen.webApi.benutzerEinstellungen.ScanNFC) &
                    miGarraRio_Scan.Equals(-1) |
                    miGarraRio_Scan.Equals(1) |
                    miGarraRio_Scan.Equals(0) & !Deklarationen.webApi.benutzerEinstellungen.ScanNFC
                )
            )
            {
                // Reached when a cost center is set and the scan setting allows the camera.
                // Because & binds tighter than |, the test reads: ((QR preferred or NFC scanning
                // off) and setting -1) or setting 1 or (setting 0 and NFC scanning off). So
                // setting 1 always uses the camera, setting 2 never does, and without a cost
                // center the NFC branch is taken.
                cameraViewEinschalten();
                ScanArtKstModus.Text = Deklarationen.QRCode;
                QRCodeScanner = true;
            }
            else
            {
                ScanArtKstModus.Text = Deklarationen.NFC;
                cmdFoto.IsVisible = false;
                if (!Deklarationen.nFCGarraRio.NFC_StartenAsync())
                {
                    // NFC nicht kompatibel oder ausgeschaltet QR-Code-Scanner wird genommen
                    cameraViewEinschalten();
                    ScanArtKstModus.Text = Deklarationen.QRCode;
                    QRCodeScanner = true;
                }
                else
                {

                    QRCodeScanner = false;
                    // On Android, NFC reading resumes through IMessage. On other platforms the iOS
                    // scan button is shown, because there a read is started with
                    // OnScanButtonClickedIOSNFC.
                    if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        Deklarationen.gIMessage.CrossNFC_OnResume();
                    }
                    else
                        cmdScaniOSNFC.IsVisible = true;
                }
            }

            // The handler is taken off first so that repeated appearances leave one subscription.
            ListViewKstModus.Refreshing -= MyListView_Refreshing;
            ListViewKstModus.Refreshing += MyListView_Refreshing;

            // Starts the five-second timer unless the shared flag says one is already running.
            TimerKstModus();

            // The location fetch is posted to the main thread, and its failures are only logged.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await base_.GetLastKnownLocationAsync_();
                }
                catch (Exception ex)
                {
                    base_.LogError(msLog + ".OnAppearing 2", ex.Message, "", false);
                }
            });
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".OnAppearing", ex.Message, "", false);
        }
    }
    /// <summary>
    /// Prepares the QR camera. The first call after the page appears subscribes the load, camera
    /// and barcode events, sets a QR-only ZXing decoder and restores a saved zoom. Later calls,
    /// while mbcameraView is set, only restart the camera. Being async void, callers continue
    /// before that restart finishes.
    /// </summary>
    private async void cameraViewEinschalten()
    {
        try
        {
            if (!mbcameraView)
            {
                mbcameraView = true;
                cameraView.CamerasLoaded += CameraView_CamerasLoaded;
                // Cameras found when the page first appeared (before this subscription) are taken here.
                CameraView_CamerasLoaded(cameraView, EventArgs.Empty);
                cameraView.BarcodeDetected += CameraView_BarcodeDetected;
                cameraView.Loaded += CameraViewOnLoaded;
                // Enable the barcode decoder
                cameraView.BarCodeDecoder = new Camera.MAUI.ZXing.ZXingBarcodeDecoder();
                cameraView.BarCodeOptions = new Camera.MAUI.BarcodeDecodeOptions
                {
                    AutoRotate = true,
                    PossibleFormats = { Camera.MAUI.BarcodeFormat.QR_CODE },
                    ReadMultipleCodes = false,
                    TryHarder = true,
                    TryInverted = true
                };
                cameraView.BarCodeDetectionFrameRate = 10;
                cameraView.BarCodeDetectionMaxThreads = 5; // More threads isn't always better, but it depends on the device
                cameraView.ControlBarcodeResultDuplicate = true;
                cameraView.BarCodeDetectionEnabled = true;

                cameraView.ForceAutoFocus();
                cameraView.Focus();

                if (Deklarationen.webApi != null)
                {
                    // A saved zoom of 1 or less leaves the camera and the slider at their
                    // defaults.
                    if (base_.NullCut.Double_(Deklarationen.webApi.benutzerEinstellungen.foto_zoom) > 1)
                    {
                        cameraView.ZoomFactor = (float)Deklarationen.webApi.benutzerEinstellungen.foto_zoom;
                        cmdSlider.Value = Deklarationen.webApi.benutzerEinstellungen.foto_zoom;
                    }
                }
            }
            else
            {
                if (cameraView != null) { await cameraView.StartCameraAsync(eSize); }
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".cameraViewEinschalten", ex.Message, "", false);
        }
    }
    /// <summary>
    /// Called every second by the license timer. If login did not succeed, it shows the stored
    /// error with two buttons: "Beenden" returns true and quits the app, "Einstellungen" opens
    /// AboutPage. mbTLizenzAlert prevents further dialogs, and clearing mbTLizenz ends the timer.
    /// After a successful login, LizenzAlertTimerAus ends the timer.
    /// </summary>
    private async void AktualisierenLizenz()
    {
        try
        {

            if (!mbTLizenzAlert)
            {
                if (Deklarationen.webApi != null)
                {
                    if (Deklarationen.webApi.benutzerEinstellungen != null)
                    {
                        if (!Deklarationen.webApi.benutzerEinstellungen.AnmeldungErfolgreich)
                        {
                            mbTLizenzAlert = true;
                            mbTLizenz = false;
                            var mbret = await DisplayAlert("GarraRio " + AppInfo.VersionString, Deklarationen.webApi.benutzerEinstellungen.Fehler, "Beenden", "Einstellungen");
                            if (mbret)
                            {
                                if (Microsoft.Maui.Controls.Application.Current != null)
                                {
                                    Microsoft.Maui.Controls.Application.Current.Quit();
                                }
                            }
                            else
                            {
                                Page? EinstellungenVisuell = null;
                                EinstellungenVisuell = new AboutPage();
                                await Navigation.PushAsync(EinstellungenVisuell, true);
                            }
                        }
                        else
                        {
                            LizenzAlertTimerAus();
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".AktualisierenLizenz", ex.Message, "", false);
        }
    }
    private void LizenzAlertTimerAus()
    {
        try
        {
            mbTLizenz = false;
            mbTLizenzAlert = false;
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".LizenzAlertTimerAus", ex.Message, "", false);
        }
    }
    /// <summary>
    /// Starts the shared five-second timer at most once. Deklarationen.TimerKstModus is static, so
    /// a running flag set elsewhere also blocks a new timer here. A timer is only created when none
    /// exists or the old one has stopped. Each tick posts SchreibenAsync without awaiting it, then
    /// stops the timer once the flag has been cleared.
    /// </summary>
    private void TimerKstModus()
    {
        try
        {
            if (!Deklarationen.TimerKstModus)
            {
                Deklarationen.TimerKstModus = true;
                bool bStart = false;
                if (timerSchreibenRefresh == null) { bStart = true; }
                else
                {
                    if (!timerSchreibenRefresh.IsRunning) { bStart = true; }
                }
                if (bStart)
                {
                    timerSchreibenRefresh = Dispatcher.CreateTimer();
                    timerSchreibenRefresh.Interval = TimeSpan.FromSeconds(5);
                    timerSchreibenRefresh.Tick += (s, e) =>
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            SchreibenAsync();
                        });
                        if (!Deklarationen.TimerKstModus)
                        {
                            timerSchreibenRefresh.Stop();
                        }
                    };
                    timerSchreibenRefresh.Start();
                }
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".TimerKstModus", ex.Message, "", false);
        }
    }
    #region ListView
    /// <summary>
    /// Pull-to-refresh: when no refresh is running, it reloads the cost center's entries and
    /// redraws the list. mbRefreshing is set here and cleared by ListViewResource. The timer is
    /// started in either case.
    /// </summary>
    private void MyListView_Refreshing(object sender, EventArgs e)
    {
        try
        {
            if (!mbRefreshing)
            {
                mbRefreshing = true;

                if (msKst.Length > 0)
                {
                    mlstZeiterfassung = mdb.getZeiterfassung(Deklarationen.webApi.benutzerEinstellungen.Firma, base_.NullCut.Integer_(msKst), "", Convert.ToDateTime(msAktDatum).AddHours(StundenMinus()), false, Deklarationen.KostenstellenModus, false, false, true, false, false);
                }

                ListViewResource(true);
            }
            TimerKstModus();
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".MyListView_Refreshing", ex.Message, "", false);
        }
    }

    /// <summary>
    /// On Android, the first back press shows a hint and sets miAppVerlassen for 2 seconds; a
    /// second press within that time saves the cost center and quits. Returning true marks the
    /// press as handled, so the page stays. On other platforms the method returns false and the
    /// default back navigation runs.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        var bLsg = true;
        try
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                if (miAppVerlassen >= 1)
                {
                    bLsg = false;
                    SpeichernKst();
                    if (Microsoft.Maui.Controls.Application.Current != null)
                    {
                        Microsoft.Maui.Controls.Application.Current.Quit();
                    }
                }
                else
                {
                    Deklarationen.gIMessage.LongAlert("App verlassen? Nochmal tippen");
                    miAppVerlassen = 1;
                    // The reset runs on a pool thread after the delay and is posted back to the
                    // main thread, so the back press itself does not wait.
                    Task.Run(async () =>
                    {
                        await Task.Delay(2000);
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            miAppVerlassen = 0;
                        });
                    });
                }
            }
            else { bLsg = false; }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".OnBackButtonPressed", ex.Message, "", false);
        }

        return bLsg;
    }
    #endregion ListView
    /// <summary>
    /// Runs on every tick of the five-second timer. It sends each pending category whose wait flag
    /// is clear to the web API, showing a message when the time, leave, message or attachment
    /// upload fails. It then renews the date and, when auto-close is set, ends entries that ran
    /// past the limit and redraws the list.
    /// </summary>
    private async Task SchreibenAsync()
    {
        try
        {
            // This branch runs when at least one of the five listed flags is clear.
            if (!Deklarationen.WartenAufSchreibenZeit | !Deklarationen.WartenAufSchreibenUrlaubKrank | !Deklarationen.WartenAufSchreibenNotification | !Deklarationen.WartenAufSchreibenPushNachricht | !Deklarationen.WartenAufSchreibenPushNachrichtAnlage)
            {
                if (Deklarationen.webApi != null)
                {
                    if (!Deklarationen.WartenAufSchreibenZeit)
                    {
                        bool mbRet = await Deklarationen.webApi.DatenSchreibenZeiterfassung();
                        if (!mbRet)
                        {
                            DisplayAlertToast("Schreiben Zeiterfassung GarraRio " + AppInfo.VersionString, "Beim Speichern der Daten auf dem Server (Zeiten) ist ein Fehler aufgetreten. Bitte kontaktieren Sie ihren Systemadministrator.");
                        }
                        else
                        {
                            // After a successful time upload, the offline title is set again if
                            // mbOfflineWgFehler is still set.
                            if (Deklarationen.mbOfflineWgFehler) { TitelSetzen(Deklarationen.mbOfflineWgFehler); }
                        }
                    }
                    if (!Deklarationen.WartenAufSchreibenUrlaubKrank)
                    {
                        var mbret = await Deklarationen.webApi.DatenSchreibenUrlaubKrank();
                        if (!mbret)
                        {
                            DisplayAlertToast("Schreiben Urlaub/Krankmeldung GarraRio " + AppInfo.VersionString, "Beim Speichern der Daten auf dem Server (Urlaubsantrag/Krankmeldung) ist ein Fehler aufgetreten. Bitte kontaktieren Sie ihren Systemadministrator. Fehler: " + Deklarationen.FehlerSpeichernUrlKrank);
                        }
                    }
                    if (!Deklarationen.WartenAufSchreibenNotification)
                    {
                        var mbret = await Deklarationen.webApi.DatenSchreibenNotification();
                    }

                    if (!Deklarationen.WartenAufSchreibenNFC)
                    {
                        var mbret = await Deklarationen.webApi.DatenSchreibenNFC();
                    }
                    if (!Deklarationen.WartenAufSchreibenPushNachricht)
                    {
                        bool mbret = await Deklarationen.webApi.DatenSchreibenNachrichten(null);
                        if (!mbret)
                        {
                            DisplayAlertToast("Schreiben Nachrichten GarraRio " + AppInfo.VersionString, "Beim Speichern der Daten auf dem Server (Nachrichten) ist ein Fehler aufgetreten. Bitte kontaktieren Sie ihren Systemadministrator. Fehler: " + Deklarationen.FehlerSpeichernNachrichten);
                        }
                    }
                    if (!Deklarationen.WartenAufSchreibenPushNachrichtAnlage)
                    {
                        bool mbret = await Deklarationen.webApi.DatenSchreibenNachrichtenAnlage(null);
                        if (!mbret)
                        {
                            DisplayAlertToast("Schreiben Nachrichten-Anlage GarraRio " + AppInfo.VersionString, "Beim Speichern der Daten auf dem Server (Nachrichten-Anlage) ist ein Fehler aufgetreten. Bitte kontaktieren Sie ihren Systemadministrator. Fehler: " + Deklarationen.FehlerSpeichernNachrichtenAnlage);
                        }
                    }
                }
                miZeit = 0;
            }
            else
            {
                // When all flags stay set for 11 ticks in a row (about 55 seconds at 5 s), the
                // time and leave flags are cleared so those uploads run again.
                miZeit++;
                if (miZeit > 10)
                {
                    Deklarationen.WartenAufSchreibenZeit = false;
                    Deklarationen.WartenAufSchreibenUrlaubKrank = false;
                }
            }

            // The date is renewed on every tick so queries switch to the new day after midnight.
            msAktDatum = base_.DatumEuropa().ToShortDateString();

            // Auto-close runs when ZeitBeendenAuto is 10 or more, as in the 10..24 range
            // StundenMinus accepts.
            if (Deklarationen.webApi.benutzerEinstellungen.ZeitBeendenAuto >= 10)
            {
                mbRefreshing = true;
                // This query passes cost center 0 and an empty personnel number, with a different
                // flag set from the list query. Null items are skipped.
                foreach (var ErfDB in mdb.getZeiterfassung(Deklarationen.webApi.benutzerEinstellungen.Firma, 0, "", Convert.ToDateTime(msAktDatum).AddHours(StundenMinus()), false, Deklarationen.KostenstellenModus, false, true, true, true, false))
                {
                    if (ErfDB != null)
                    {
                        // The end limit is the start date and time plus ZeitBeendenAuto hours; the
                        // date text is rebuilt and parsed in the current culture. With beginn
                        // 06:00 and a setting of 12 the limit is 18:00, and after that time the
                        // entry gets ende "18:00" and a dauer from BerechnungArbeitszeit.
                        DateTime dtErfDB = Convert.ToDateTime(ErfDB.datum.ToShortDateString() + " " + ErfDB.beginn);
                        DateTime dt = dtErfDB.AddHours(Deklarationen.webApi.benutzerEinstellungen.ZeitBeendenAuto);
                        string sEnde = dt.Hour.ToString("00") + ":" + dt.Minute.ToString("00");
                        double dTime = Math.Round(base_.NullCut.Double_(Zeitenanzeige.BerechnungArbeitszeit(ErfDB.beginn, sEnde, ErfDB.pause1, ErfDB.pause2, ErfDB.pause3, ErfDB.pause4, ErfDB.pause5)), 2);

                        // The entry is closed once its start lies more than the threshold back.
                        // Shifts still inside their window are left open and checked again on the
                        // next tick.
                        if (base_.DatumEuropa() > dt)
                        {
                            // Die Zeit ist länger als die Einstellungen des Benutzer Zeitbeenden Automatisch
                            ErfDB.dauer = dTime;
                            ErfDB.sync = false;
                            ErfDB.ende = sEnde;
                            ErfDB.grund = Deklarationen.gsNichtAusgestempeltVorhKst;
                            ErfDB.latitude_ende = base_.Latitude;
                            ErfDB.longitude_ende = base_.Longitude;
                            ErfDB.geaendert_von = msBenutzername;
                            ErfDB.geaendert_am = base_.DatumEuropa();

                            mdb.setZeiterfassung(ErfDB);
                        }
                    }
                }
                // The flag is released before the redraw, and ListViewResource clears it again
                // when it finishes.
                mbRefreshing = false;
                ListViewKstModus.BeginRefresh();
                ListViewResource(Deklarationen.TimerKstModus);
            }
            miRefreshZeit++;
            if (miRefreshZeit >= 12)
            {
                miRefreshZeit = 0;
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".SchreibenAsync_KstModus", ex.Message, "", false);
            mbRefreshing = false;
        }
    }
    /// <summary>
    /// The scan mode is read from the label text: NFC mode when the text equals Deklarationen.NFC.
    /// Any error counts as QR mode.
    /// </summary>
    private Boolean NFCEingeschaltet()
    {
        Boolean bLsg = false;
        try
        {
            bLsg = ScanArtKstModus.Text.Equals(Deklarationen.NFC);
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".NFCEingeschaltet", ex.Message, "", false);
        }
        return bLsg;
    }
    #region ScanLoeschen
    /// <summary>
    /// Clears mbScan after the given number of seconds with a one-shot timer. Every call creates
    /// its own timer, so overlapping calls each clear the flag when they fire.
    /// </summary>
    public void ScanLoeschen(int Sekunden)
    {
        IDispatcherTimer timer;

        try
        {
            timer = Dispatcher.CreateTimer();
            timer.Interval = TimeSpan.FromSeconds(Sekunden);
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                this.mbScan = false;
            };
            timer.Start();
        }
        catch (Exception)
        {
        }

    }
    #endregion ScanLoeschen
    #region DatenSchreibenKostenstelle
    /// <summary>
    /// Processes a scanned QR code and returns true only when a new time entry was written. The
    /// code is decrypted and parsed; in test mode, a code that cannot be read is replaced by fixed
    /// values. While mbScan is set, and with a cost center, a personnel number, the user's firm and
    /// a cost-center assignment, it either opens KstModusAuswahl for an open entry or writes
    /// through DatenSchreibenKostenstelleNeg_ZtiAsync. Each rejected check and each outcome
    /// schedules ScanLoeschen(5).
    /// </summary>
    private async Task<bool> DatenSchreibenArbeitnehmerAsync(string sJson)
    {
        bool bDatenSchreibenArbeitnehmerAsync = false;
        try
        {
            Qrcode? qrcode = null;
            if (sJson.Length > 0) { qrcode = QRCodeLesen(sJson); }
            if ((Deklarationen.Test & qrcode == null))
            {
                qrcode = new Qrcode();
                qrcode.fa = "666";
                qrcode.pnr = "1";
                qrcode.bez_pnr = "Max Mustermann";
            }
            if (mbScan)
            {
                if (msKst.Length > 0)
                {
                    if (qrcode != null)
                    {
                        if (qrcode.pnr.Equals(""))
                        {
                            DisplayAlertToast("Kostenstellen-Modus scan GarraRio " + AppInfo.VersionString, "Es ist ein Fehler beim Scannen des Arbeitnehmers aufgetreten.");
                            ScanLoeschen(5);
                        }
                        else
                        {
                            if (Deklarationen.webApi.benutzerEinstellungen.Firma.Equals(qrcode.fa))
                            {
                                bool bKstBereich = false;
                                // Same version gate as the NFC path: only a new enough web service
                                // requires an assignment row with pnr above 0.
                                if (base_.NullCut.Integer_(Deklarationen.webApi.benutzerEinstellungen.VersionWebService.Replace(".", "")) >= 60003056)
                                {
                                    KostenstelleArbetnehmer? kstArbLsg = mdb.getKostenstelleArbeitnehmer(Deklarationen.webApi.benutzerEinstellungen.Firma, base_.NullCut.Integer_(msKst), base_.NullCut.Integer_(qrcode.pnr));
                                    if (kstArbLsg != null)
                                    {
                                        if (kstArbLsg.pnr > 0)
                                        {
                                            bKstBereich = true;
                                        }
                                    }
                                }
                                else
                                {
                                    bKstBereich = true;
                                }

                                if (bKstBereich)
                                {
                                    // Looks in the loaded list for an entry of this employee at
                                    // this cost center that has no end. The QR number is converted
                                    // to double to match pnr. The list comes from OnAppearing, a
                                    // refresh or an earlier write.
                                    if (mlstZeiterfassung.FirstOrDefault(p => (p.pnr == Convert.ToDouble(qrcode.pnr)) & (p.ende.Length == 0) & p.kst == base_.NullCut.Integer_(msKst)) != null)
                                    {
                                        KstModusAuswahl kstAuswahl = new KstModusAuswahl(qrcode.fa, qrcode.pnr, qrcode.bez_pnr, msBenutzername, base_.NullCut.Integer_(msKst), "", NFCEingeschaltet());
                                        // The result stays false, so CameraView_BarcodeDetected
                                        // does not pop the page; it restarts the camera instead.
                                        await Navigation.PushAsync(kstAuswahl, false);
                                        ScanLoeschen(5);
                                    }
                                    else
                                    {
                                        if (DatenSchreibenKostenstelleNeg_ZtiAsync(qrcode.fa, base_.NullCut.Integer_(msKst), false, qrcode.revier, qrcode.pnr, qrcode.bez_pnr))
                                        {
                                            mlstZeiterfassung = mdb.getZeiterfassung(qrcode.fa, base_.NullCut.Integer_(msKst), "", Convert.ToDateTime(msAktDatum).AddHours(StundenMinus()), false, Deklarationen.KostenstellenModus, false, false, true, false, false);
                                            ListViewResource(Deklarationen.TimerKstModus);
                                            bDatenSchreibenArbeitnehmerAsync = true;
                                        }
                                        ScanLoeschen(5);
                                    }
                                }
                                else
                                {
                                    DisplayAlertToast("Firma " + qrcode.fa, "Arbeitnehmer " + qrcode.pnr + " ist nicht in der GarraRio Kostenstellensteuerung zugeordnet");
                                    ScanLoeschen(5);
                                }
                            }
                            else
                            {
                                DisplayAlertToast("Firma", "Firma Arbeitnehmer (" + qrcode.fa + ") stimmt nicht mit der Kostenstelle Firma überein. (" + Deklarationen.webApi.benutzerEinstellungen.Firma + ")");
                                ScanLoeschen(5);

                            }
                        }
                    }
                    else
                    {
                        DisplayAlertToast("QR-Code GarraRio " + AppInfo.VersionString, "QR-Code konnte nicht gelesen werden. Bitte achten Sie auf Reflektionen verursacht vom z.B. Blitz.");
                        ScanLoeschen(5);
                    }
                }
                else
                {
                    DisplayAlertToast("Kostenstelle", "Bitte wählen Sie eine Kostenstelle.");
                    ScanLoeschen(5);
                }
            }
        }
        catch (Exception ex)
        {
            CaltaRo.Services.base_.LogError(msLog + ".DatenSchreibenKostenstelle", ex.Message, "", false);
            DisplayAlertToast("Schreiben Zeiterfassung GarraRio " + AppInfo.VersionString, "Es ist ein Fehler beim Schreiben der Zeiterfassung aufgetreten.");
        }
        return bDatenSchreibenArbeitnehmerAsync;
    }
    /// <summary>
    /// Starts or ends a time entry for one employee. It returns false only when a start is refused
    /// because the last entry ended in the current minute. After that check, a second query with
    /// today's unshifted midnight decides the action: any result is closed with the current time
    /// and its duration, otherwise a new entry begins now. The outcome of the save is only shown as
    /// a message.
    /// </summary>
    private bool DatenSchreibenKostenstelleNeg_ZtiAsync(string fa, int kst, bool ende, string rev, string pnr, string pnr_name)
    {
        bool bLsg = true;

        try
        {
            DateTime dtAktuell = base_.DatumEuropa();

            var db = new DB();
            ObservableCollection<Models.Zeiterfassung> lst;
            lst = db.getZeiterfassung(fa, kst, pnr, Convert.ToDateTime(msAktDatum).AddHours(StundenMinus()), false, Deklarationen.KostenstellenModus, false, false, true, false, false);
            if (lst.Count > 0)
            {
                // Same-minute rule as in the NFC path. At 07:59:45 after an end of "07:59", the
                // message asks for 15 seconds.
                if (lst.FirstOrDefault().ende.Equals(dtAktuell.Hour.ToString("00") + ":" + dtAktuell.Minute.ToString("00")))
                {
                    DisplayAlertToast("Start GarraRio " + AppInfo.VersionString, "Bitte warten Sie noch " + (60 - base_.DatumEuropa().Second) + " Sekunden, bevor Sie erneut die Arbeitszeit starten dürfen.");
                    // Nothing was written, so DatenSchreibenArbeitnehmerAsync does not treat the
                    // scan as a success.
                    return false;
                }
            }

            // If this query finds an entry, ende is forced to true, whatever the caller passed.
            lst = db.getZeiterfassung(fa, kst, pnr, Convert.ToDateTime(msAktDatum), false, Deklarationen.KostenstellenModus, false, true, false, false, false);
            Zeiterfassung? zjb = null;
            try
            {
                if (lst.Count > 0)
                {
                    zjb = lst.FirstOrDefault();
                    ende = true;
                }
                else
                {
                    zjb = new Zeiterfassung();
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".DatenSchreibenKostenstelleNeg_ZtiAsync1", ex.Message, "", false);
            }
            if (ende)
            {
                zjb.ende = dtAktuell.Hour.ToString("00") + ":" + dtAktuell.Minute.ToString("00");
                try
                {
                    zjb.dauer = 0;
                    // The duration is computed from "HH:mm" texts, taking the first two characters
                    // as hours and characters four and five as minutes. Beginn "07:30" with end
                    // "16:15" gives 8.75 hours.
                    int h = base_.NullCut.Integer_(zjb.beginn.Substring(0, 2));
                    int m = base_.NullCut.Integer_(zjb.beginn.Substring(3, 2));
                    TimeSpan tsGarraRio_Beginn = new TimeSpan(h, m, 0);
                    h = base_.NullCut.Integer_(zjb.ende.Substring(0, 2));
                    m = base_.NullCut.Integer_(zjb.ende.Substring(3, 2));
                    TimeSpan tsGarraRio_Ende = new TimeSpan(h, m, 0);
                    TimeSpan tsGarraRio_Dauer = tsGarraRio_Ende - tsGarraRio_Beginn;
                    zjb.dauer = Math.Round(tsGarraRio_Dauer.TotalHours, 2);
                }
                catch (Exception ex)
                {
                    base_.LogError(msLog + ".DatenSchreibenKostenstelleNeg_ZtiAsync2 dauer", ex.Message, "", false);
                }
                zjb.latitude_ende = base_.Latitude;
                zjb.longitude_ende = base_.Longitude;
                zjb.geaendert_von = msBenutzername;
                zjb.geaendert_am = base_.DatumEuropa();
            }
            else
            {
                try
                {
                    zjb.guid = base_.guid;
                    zjb.fa = fa;
                    zjb.kst = kst;
                    zjb.rev = rev;
                    zjb.pnr = double.Parse(pnr);
                    zjb.pnr_name = pnr_name;
                    zjb.export = false;
                    zjb.zeitmanipulation = Deklarationen.FehlerUhrzeit24h;
                    zjb.bemerkung = Deklarationen.gsFehlerUhrzeit24hBemerkung;
                    zjb.symbol = Deklarationen.KostenstellenModus;
                    zjb.korrektur = false;
                    zjb.programm = Deklarationen.Modul;
                    zjb.datum = dtAktuell.Date;
                    zjb.beginn = dtAktuell.Hour.ToString("00") + ":" + dtAktuell.Minute.ToString("00");
                    zjb.angelegt_von = msBenutzername;
                    zjb.angelegt_am = base_.DatumEuropa();
                    zjb.latitude = base_.Latitude;
                    zjb.longitude = base_.Longitude;
                }
                catch (Exception ex)
                {
                    base_.LogError(msLog + ".DatenSchreibenKostenstelleNeg_ZtiAsync3", ex.Message, "", false);
                }
            }
            // Both new and closed entries are saved with sync set to false.
            zjb.sync = false;
            if (db.setZeiterfassung(zjb))
            {
                DisplayAlertToast("Zeiterfassung", "Zeit wurde erfasst!");
            }
            else
            {
                DisplayAlertToast("Zeiterfassung", "Es ist ein Fehler beim Speichern der Daten aufgetreten.");
            }
            ScanLoeschen(5);
        }
        catch (Exception ex)
        {
            CaltaRo.Services.base_.LogError(msLog + ".DatenSchreibenKostenstelleNeg_ZtiAsync4", ex.Message, "", false);
        }

        return bLsg;
    }
    /// <summary>
    /// Decrypts the scanned text with base_.Verentschlüsseln, parses it as JSON and deserializes
    /// its "qrcode" property into a Qrcode. Any failure, including a missing property, is logged,
    /// reported as not recognised, and returns null.
    /// </summary>
    private Qrcode? QRCodeLesen(string sJson)
    {
        Qrcode? qrLsg = null;
        try
        {

            sJson = base_.Verentschlüsseln(sJson, false);

            JObject? jsonObject = JObject.Parse(sJson);
            qrLsg = JsonConvert.DeserializeObject<Qrcode?>(jsonObject.SelectToken("qrcode").ToString());
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".QRCodeLesen", ex.Message, "", false);
            base_.LogError(msLog + ".QRCodeLesen", ex.Message, "", false);
            DisplayAlertToast("GarraRio " + AppInfo.VersionString, "QR-Code wurde nicht erkannt.");
        }
        return qrLsg;
    }
    #endregion DatenSchreibenKostenstelle
    #region ButtonClick
    private async void OnScanButtonClickedIOSNFC(object sender, EventArgs args)
    {
        // Starts an iOS NFC read. The button is shown only in NFC mode on platforms other than
        // Android.
        await Deklarationen.nFCGarraRio.BeginListeningiOS();
    }

    private async void OnKstButtonClicked(object sender, EventArgs args)
    {
        try
        {
            MCKostenstelle? KstModusMCKstMasterFormular = null;
            KstModusMCKstMasterFormular = new MCKostenstelle();
            // Tells OnDisappearing to keep mbIsAnalyzing while the picker is open. The static
            // setters clear the flag again.
            mbMCKstAufruf = true;

            await Navigation.PushAsync(KstModusMCKstMasterFormular, true);
        }
        catch (Exception ex)
        {
            CaltaRo.Services.base_.LogError(msLog + ".OnKstButtonClicked", ex.Message, "", false);
        }
    }

    //Starten von CameraView
    private async void OnFotoButtonClicked(object sender, EventArgs args)
    {
        try
        {
            // Re-arms the scan latch after 5 s and restarts the camera for a new attempt.
            ScanLoeschen(5);
            if (cameraView != null)
            {
                await cameraView.StopCameraAsync();
                await cameraView.StartCameraAsync(eSize);
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".OnFotoButtonClicked", ex.Message, "", false);
        }
    }

    //Starten von QR-Code-Analyse
    private async void OnScanButtonClicked(object sender, EventArgs args)
    {
        try
        {
            // This button is visible only in test mode. When siMoID matches the base_ constant, a
            // fixed serial is fed through the NFC handler. Otherwise the camera is stopped and the
            // three-second repeat guard runs with fixed firm and number values, without writing
            // any entry.
            if (Deklarationen.webApi.benutzerEinstellungen.siMoID.Equals(base_.siMoID_ZalrobexWeb))
            {
                Deklarationen.nFCGarraRio.serialNumber = "04-2C-35-32-8D-5B-80";
                onStartNfCScanAsync();
            }
            else
            {
                await cameraView.StopCameraAsync();
                mbIsAnalyzing = true;

                if (mslsZeit == default)
                {
                    mslsZeit = DateTime.Now;
                }

                TimeSpan span = (DateTime.Now).Subtract(mslsZeit);
                long seconds = (long)span.TotalSeconds;
                if (("666".Equals(mslsfa) & "1".Equals(mslspnr)) &
                    seconds < 3)
                {
                    DisplayAlertToast("NFC", "Bitte warten sie noch " + Convert.ToString(3 - seconds) + " Sekunden.");
                }
                else
                {
                    mslsfa = "666";
                    mslskst = KstModus.msKst;
                    mslspnr = "1";
                    mslsdatum = msAktDatum;
                    mslsZeit = DateTime.Now;
                }
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".OnScanButtonClicked", ex.Message, "", false);
        }
    }
    #endregion ButtonClick
    private void OnListViewItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        try
        {
            var item = e.SelectedItem;
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".OnListViewItemSelected", ex.Message, "", false);
        }
    }

    private void OnListViewItemTapped(object sender, ItemTappedEventArgs e)
    {
        try
        {
            // Clearing the selection after a tap stops the tapped row from staying highlighted.
            if (e.Item == null)
                return;

            ((ListView)sender).SelectedItem = null;
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".OnListViewItemTapped", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Toggles the scan mode. From NFC it switches to the camera unless the cost center's scan
    /// setting is 2. From QR it switches to NFC only when ScanNFC is allowed, and falls back to the
    /// camera if NFC cannot start.
    /// </summary>
    private async void NFCCItem_Clicked(object sender, EventArgs e)
    {
        try
        {
            if (ScanArtKstModus.Text.Equals(Deklarationen.NFC))
            {
                if (miGarraRio_Scan.Equals(2))
                {
                    DisplayAlertToast("QR-Code nicht freigegeben", "Freigabe unter mobilen Einstellungen.");
                }
                else
                {
                    cameraViewEinschalten();
                    ScanArtKstModus.Text = Deklarationen.QRCode;
                    QRCodeScanner = true;
                }
            }
            else
            {
                if (Deklarationen.webApi.benutzerEinstellungen.ScanNFC)
                {
                    ScanArtKstModus.Text = Deklarationen.NFC;
                    if (!Deklarationen.nFCGarraRio.NFC_StartenAsync())
                    {
                        cameraViewEinschalten();
                        ScanArtKstModus.Text = Deklarationen.QRCode;
                        QRCodeScanner = true;
                    }
                    else
                    {
                        QRCodeScanner = false;
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            Deklarationen.gIMessage.CrossNFC_OnResume();
                            // The handler is taken off first, so the switch back to NFC keeps the one
                            // subscription made in the constructor.
                            Deklarationen.nFCGarraRio.StartNfCScan -= onStartNfCScanAsync;
                            Deklarationen.nFCGarraRio.StartNfCScan += onStartNfCScanAsync;
                        }
                        else
                            cmdScaniOSNFC.IsVisible = true;
                    }
                }
                else
                {
                    DisplayAlertToast("NFC nicht freigegeben", "Freigabe unter mobilen Einstellungen.");
                }
            }

            // The resulting mode is saved as BarcodeQRScanner even when a switch was refused.
            // OnAppearing reads it when the scan setting is -1.
            Deklarationen.webApi.benutzerEinstellungen.BarcodeQRScanner = ScanArtKstModus.Text.Equals(Deklarationen.QRCode);
            mdb.setBenutzer(Deklarationen.webApi.benutzerEinstellungen);
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".NFCCItem_Clicked", ex.Message, "", false);
        }
    }
}

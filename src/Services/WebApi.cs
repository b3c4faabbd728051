/*
 * Keeps a local database in step with a remote web service over HTTP and JSON. The constructor
 * loads the user settings, and Login checks the license and then calls DatenLesenVersion, which
 * chains to DatenLesenNFC or DatenLesenKostenstelle, so one login refreshes reference data. The
 * read methods store server lists with InsertOrReplace, and the write methods post pending local
 * rows and mark the guids the server confirms as synced. Every URL is built from
 * benutzerEinstellungen.Uri(), the firm and usually the personnel number, and many calls are gated
 * on the server version compared as a dot-free integer. Results go into shared state:
 * mbOfflineWgFehler, the Warten... busy flags, the Fehler... texts and alerts through gIMessage.
 */
using System.Collections.ObjectModel;
using System.Text;
using Newtonsoft.Json;
using static CaltaRo.Models.Deklarationen;
using static CaltaRo.Services.base_;

namespace CaltaRo.Services
{
    /// <summary>
    /// An instance holds one settings object and one database handle. The public methods read
    /// benutzerEinstellungen at call time, so after Login replaces it, later calls use the
    /// refreshed values.
    /// </summary>
    internal class WebApi
    {
        /// <summary>
        /// Prefix for the LogError tags, which append method and step, e.g. msLog + ".Login.2"
        /// gives "WebApi.Login.2".
        /// </summary>
        private readonly string msLog = "WebApi";
        /// <summary>
        /// Database handle created in the constructor. Methods reach it with mdb!, so they assume
        /// construction got past new Datenbank.DB(). Some write methods also open a Datenbank.DB
        /// instance of their own.
        /// </summary>
        private Datenbank.DB? mdb;

        /// <summary>
        /// Order matters: the database object is created and Erstellen is called on it before
        /// DatenLesenBenutzer reads settings from it. A false result from Erstellen is only logged,
        /// and exceptions are logged and swallowed, so an instance can exist with
        /// benutzerEinstellungen null and BenutzerAngelegt false.
        /// </summary>
        public WebApi()
        {
            try
            {
                mdb = new Datenbank.DB();
                if (!(mdb.Erstellen()))
                    LogError(msLog + ".WebApi.1", "Fehler Erstellen Tabellen");

                DatenLesenBenutzer();
            }
            catch (Exception Fehler)
            {
                LogError(msLog + ".WebApi.2", Fehler.Message);
            }
        }

        /// <summary>
        /// Finalizer that only clears both references; no other cleanup is done here.
        /// </summary>
        ~WebApi()
        {
            this.benutzerEinstellungen = null;
            this.mdb = null;
        }

        /// <summary>
        /// Set by DatenLesenBenutzer to its result: whether user name, firm, port and server were
        /// present in the stored settings.
        /// </summary>
        public Boolean BenutzerAngelegt { get; set; }
        /// <summary>
        /// Current user settings. DatenLesenBenutzer loads them, Login reloads and rewrites them,
        /// and the request methods read them to build URLs and check credentials.
        /// </summary>
        public Models.BenutzerEinstellungen? benutzerEinstellungen { get; set; }

        /// <summary>
        /// Loads the settings row through GetBenutzer("") and copies its Modul into the shared
        /// Modul. It returns true when user name, firm, port number and server are all non-null.
        /// Empty strings still count as present here, unlike the Length checks in Login and the
        /// other methods. Exceptions are logged and not rethrown.
        /// </summary>
        public bool DatenLesenBenutzer()
        {
           bool ok = false;
            try
            {      
                benutzerEinstellungen = mdb!.GetBenutzer("");
                if (benutzerEinstellungen != null)
                {
                    Modul = benutzerEinstellungen.Modul;
                    // Non-short-circuit & evaluates all four null tests. With && the result would
                    // be the same.
                    if ((benutzerEinstellungen.Benutzername != null) & (benutzerEinstellungen.Firma != null) & (benutzerEinstellungen.Portnummer != null) & (benutzerEinstellungen.Server != null))
                    {
                        ok = true;
                    }

                    // Marks the push token for upload in DatenSchreibenNotification when the
                    // stored token differs from the shared Token or is empty; | evaluates both
                    // sides. Example: stored "abc" and current "abd" set TokenSchreiben to true.
                    // If the stored token is non-empty and equal, the flag keeps whatever value it
                    // had, because it is never set to false here.
                    if ((!(Token.Equals(NullCut.String_(benutzerEinstellungen.Token)))) | (NullCut.String_(benutzerEinstellungen.Token).Length == 0))
                        TokenSchreiben = true;
                }
            }
            catch (Exception Fehler)
            {
                LogError(msLog + ".DatenLesenBenutzer", Fehler.Message);
            }

            // Stored on every path. If an exception is thrown after ok was set, the true value is
            // kept.
            this.BenutzerAngelegt = ok;

            return ok;
        }

        /// <summary>
        /// Lizenz prüfen
        /// </summary>
        public async Task<Boolean> LizenzPrüfenAsync()
        {
            // Public entry to the license check. All the work, including the version read and the
            // reference-data refresh, happens in Login.
            return await Login();
        }

        /// <summary>
        /// Returns true only when all seven stored settings (user name, password, IMEI, port,
        /// personnel number, firm and server) equal the literal values in qcodeTest. Several
        /// methods use it to skip network calls. With benutzerEinstellungen null it returns false,
        /// and a null setting gives false rather than throwing, because Equals is called on the
        /// literal.
        /// </summary>
        public bool t666()
        {
            bool b666 = false;

            try
            {
                Models.Qrcode qcodeTest = new()
                {
                    url = "mobile.example",
                    fa = "666",
                    pnr = "12345678",
                    port = "63225",
                    f1 = "DEMO",
                    f2 = "<DEMO_PASSWORD>",
                    f3 = "666932212345678"
                };

                // & evaluates every Equals, and a single mismatch makes the whole test false.
                if (benutzerEinstellungen != null && (qcodeTest.f1.Equals(benutzerEinstellungen.Benutzername) & qcodeTest.f2.Equals(benutzerEinstellungen.Kennwort) & qcodeTest.f3.Equals(benutzerEinstellungen.IMEI) & qcodeTest.port.Equals(benutzerEinstellungen.Portnummer) & qcodeTest.pnr.Equals(benutzerEinstellungen.Personalnummer) & qcodeTest.fa.Equals(benutzerEinstellungen.Firma) & qcodeTest.url.Equals(benutzerEinstellungen.Server)))
                {
                    b666 = true;
                }
            }
            catch (Exception Fehler)
            {
                LogError(msLog + ".t666", Fehler.Message);
            }

            return b666;
        }

        /// <summary>
        /// Checks outbound connectivity with a GET to a public echo endpoint, but only when
        /// getInternet(false) reports a connection. A non-success status shows an alert asking to
        /// enable the local network. An exception is only logged, with no alert, and the result
        /// stays false.
        /// </summary>
        public async Task<Boolean> NetzCheck()
        {
            Boolean bNetzCheck = false;

            try
            {
                if (getInternet(false))
                {
                    using HttpClient client = getHttpClient();
                    string reqbin = "https://reqbin.com/echo/get/json";

                    HttpResponseMessage response = await client.GetAsync(reqbin);

                    // Only the status code is checked; the body is not read.
                    if (response.IsSuccessStatusCode)
                        bNetzCheck = true;
                    else
                        gIMessage.LongAlert("Bitte geben Sie das lokale Netzwerk frei");
                }
            }
            catch (Exception Fehler)
            {
                LogError(msLog + ".NetzCheck", Fehler.Message);
            }

            return bNetzCheck;
        }

        /// <summary>
        /// Downloads messages for the firm and personnel number, stores them locally and returns
        /// the deserialized list. It returns null when the request is skipped or fails. Errors come
        /// in the reply itself: an empty Fehler on the first element means success, KEINSATZ stores
        /// nothing and shows no alert, and any other text is shown as an alert. The list is
        /// returned even when it carries an error element.
        /// </summary>
        public async Task<IEnumerable<Models.Nachrichten>?> DatenLesenAsyncNachrichten()
        {
            IEnumerable<Models.Nachrichten>? posts = null;
            string content = "";

            try
            {
                // & binds tighter than &&, so this reads !t666() && (getInternet(true) & server
                // non-empty & version ≥ 60003019). When t666 is true, nothing after it is
                // evaluated. The version gate removes the dots and compares the digits as one
                // integer: "6.0003.019" becomes 60003019 and passes, "6.0003.018" becomes 60003018
                // and fails, and "6.1" becomes 61, far below the gate.
                if ((!t666()) && (getInternet(true)) & (benutzerEinstellungen!.Server.Length > 0) & (NullCut.Integer_(benutzerEinstellungen.VersionWebService.Replace(".", "")) >= 60003019))
                {

                    // A new client is created for each call and disposed when the using block
                    // ends.
                    HttpClient client = getHttpClient();

                    using (client)
                    {
                        // URL pattern is Uri()/firma/{Firma}/nachrichten/{Personalnummer}. An
                        // empty personnel number becomes "0", a fallback that recurs in most
                        // requests below.
                        string url = benutzerEinstellungen.Uri() + "/firma/" + benutzerEinstellungen.Firma + "/nachrichten/" + ((benutzerEinstellungen.Personalnummer.Length > 0) ? (benutzerEinstellungen.Personalnummer) : ("0"));

                        // GetStringAsync throws on a non-success status. The catch then logs the
                        // error, sets mbOfflineWgFehler and the method returns null.
                        content = await client.GetStringAsync(url);

                        posts = JsonConvert.DeserializeObject<List<Models.Nachrichten>>(content);
                        // ElementAt(0) needs a non-empty list. An empty JSON array throws here,
                        // and the catch logs it together with the raw content.
                        if (posts!.ElementAt(0).Fehler.Length == 0)
                            mdb!.InsertOrReplace(posts!);
                        else if (!(posts!.ElementAt(0).Fehler.Equals(KEINSATZ)))
                            gIMessage.LongAlert("NachrichtenLesenAsync.Fehler: " + posts!.ElementAt(0).Fehler);
                    }
                }
            }
            catch (Exception Fehler)
            {
                // Passing content lets the log show the reply that could not be handled. It stays
                // empty when the request itself failed.
                LogError(msLog + ".DatenLesenAsyncNachrichten", Fehler.Message, content);
                mbOfflineWgFehler = true;
            }

            return posts;
        }

        /// <summary>
        /// Refreshes the local sys_message table: it requests messages with a fixed date value,
        /// prunes local rows and stores the reply. Unlike DatenLesenAsyncNachrichten it has no
        /// version or server check and does not return the list. It returns true in every case, and
        /// failures only set mbOfflineWgFehler.
        /// </summary>
        public async Task<Boolean> DatenLesenAsyncNachrichtenDatum()
        {
            IEnumerable<Models.Nachrichten>? posts = null;
            string content = "";

            try
            {
                if ((!t666()) && (getInternet(true)))
                {

                    HttpClient client = getHttpClient();

                    using (client)
                    {
                        // The /datum/ segment is the constant "01-01-1900 15:15:15", so every call
                        // sends the same date value and no last-read stamp is kept for messages.
                        string url = benutzerEinstellungen!.Uri() + "/firma/" + benutzerEinstellungen.Firma + "/nachrichten/" + ((benutzerEinstellungen.Personalnummer.Length > 0) ? (benutzerEinstellungen.Personalnummer) : ("0")) + "/datum/" + "01-01-1900 15:15:15";
                        content = await client.GetStringAsync(url);
                        posts = JsonConvert.DeserializeObject<List<Models.Nachrichten>>(content);
                        if (posts!.ElementAt(0).Fehler.Length == 0)
                        {
                            // Pruning before the insert removes every row whose Art is not 'MSG'.
                            // It also removes 'MSG' rows that are in neither StatusNichtGesendet
                            // nor StatusNichtGesendetMitFoto and whose Angelegt_Am lies before
                            // yesterday's midnight, passed as a quoted tick count. Example: at any
                            // time on day D the cutoff is 00:00 of D-1, so a sent MSG row from
                            // 23:00 on D-2 is deleted and one from 01:00 on D-1 is kept. Rows in
                            // the two not-sent states are kept whatever their age.
                            String sql = " DELETE FROM sys_message WHERE " +
                                         "  Art <> 'MSG' OR " +
                                         " (Art = 'MSG' AND (Status <> '" + StatusNichtGesendet + "' AND Status <> '" + StatusNichtGesendetMitFoto + "') AND " +
                                         "  Angelegt_Am < '" + DatumEuropa().AddDays(-1).Date.Ticks.ToString() + "')";
                            mdb!.SqlDirekt(sql);
                            mdb!.InsertOrReplace(posts);
                        }
                        else
                        {
                            // On an error or KEINSATZ reply, every row outside the two not-sent
                            // states is deleted, whatever its Art or age, and nothing is inserted.
                            // KEINSATZ still suppresses the alert.
                            mdb!.SqlDirekt("DELETE FROM sys_message WHERE (Status <> '" + StatusNichtGesendet + "' and  Status <> '" + StatusNichtGesendetMitFoto + "') ");
                            if (!(posts!.ElementAt(0).Fehler.Equals(KEINSATZ)))
                                gIMessage.LongAlert("NachrichtenLesenAsync.Fehler: " + posts!.ElementAt(0).Fehler);
                        }
                    }
                }
            }
            catch (Exception Fehler)
            {
                LogError(msLog + ".DatenLesenAsyncNachrichtenDatum", Fehler.Message, content);
                mbOfflineWgFehler = true;
            }

            return true;
        }

        /// <summary>
        /// Replaces the planned times in neg_zti_zeit_soll for the firm and personnel number over a
        /// day range that starts at ListViewDatum and spans TageSync more days. It needs server
        /// version ≥ 60003020. It returns true in every case; failures show only in the log and in
        /// mbOfflineWgFehler.
        /// </summary>
        public async Task<Boolean> DatenLesenAsyncSoll(DateTime ListViewDatum, int TageSync)
        {
            IEnumerable<Models.ZeiterfassungSoll>? posts = null;
            string content = "";

            try
            {
                // new DateTime() is DateTime.MinValue. That value is replaced by today's date from
                // DatumEuropa.
                if (ListViewDatum.Equals(new DateTime()))
                    ListViewDatum = DatumEuropa();
                if ((getInternet(true)) & (benutzerEinstellungen!.Server.Length > 0) & (NullCut.Integer_(benutzerEinstellungen.VersionWebService.Replace(".", "")) >= 60003020))
                {
                    HttpClient client = getHttpClient();

                    using (client)
                    {
                        // Both ends are cut to .Date and formatted dd-MM-yyyy HH:mm:ss, so the
                        // time part is always 00:00:00. Example: TageSync = 7 sends midnight of
                        // day D as /soll/ and midnight of D+7 as /bisdatum/. The kostenstelle
                        // segment is fixed at 0.
                        string url = benutzerEinstellungen.Uri() + "/firma/" + benutzerEinstellungen.Firma + "/kostenstelle/" + "0/personalnummer/" + ((benutzerEinstellungen.Personalnummer.Length > 0) ? (benutzerEinstellungen.Personalnummer) : ("0")) + "/soll/" + ListViewDatum.Date.ToString("dd-MM-yyyy HH:mm:ss") + "/bisdatum/" + ListViewDatum.AddDays(TageSync).Date.ToString("dd-MM-yyyy HH:mm:ss");
                        HttpResponseMessage response = await client.GetAsync(url);

                        if (response.IsSuccessStatusCode)
                        {
                            content = await response.Content.ReadAsStringAsync();

                            posts = JsonConvert.DeserializeObject<List<Models.ZeiterfassungSoll>>(content);
                            // The local range is deleted as soon as the status is successful,
                            // before the reply's fehler is checked, so an error or KEINSATZ reply
                            // leaves the range empty. BETWEEN includes both ends: with TageSync =
                            // 7, every Datum tick from midnight of D up to exactly midnight of D+7
                            // is removed, which covers eight days for rows stamped at midnight.
                            // pnr is compared unquoted and falls back to 0.
                            mdb!.SqlDirekt("DELETE FROM neg_zti_zeit_soll where Datum between  " + ListViewDatum.Date.Ticks.ToString() + " AND  " + ListViewDatum.AddDays(TageSync).Date.Ticks.ToString() + " and  fa='" + benutzerEinstellungen.Firma + "' and pnr=" + ((benutzerEinstellungen.Personalnummer.Length > 0) ? (benutzerEinstellungen.Personalnummer) : ("0")));

                            // Lower-case fehler matches the ZeiterfassungSoll model. The first
                            // element follows the same convention as in the other reads.
                            if (posts!.ElementAt(0).fehler.Length == 0)
                                mdb!.InsertOrReplace(posts);
                            else if (!(posts!.ElementAt(0).fehler.Equals(KEINSATZ)))
                            {
                                gIMessage.LongAlert("DatenLesenAsyncSoll.Fehler: " + posts!.ElementAt(0).fehler);
                                // The server's error text goes both to the alert and to the log.
                                LogError(msLog + ".DatenLesenAsyncSoll.Fehler2", posts!.ElementAt(0).fehler);
                            }
                        }
                        else
                        {
                            LogError(msLog + ".DatenLesenAsyncSoll.Fehler2", "ResponseMessage nicht erfolgreich.");
                            // A non-success status is logged and sets the offline flag, but the
                            // method still returns true.
                            mbOfflineWgFehler = true;
                        }
                    }
                }
            }
            catch (Exception Fehler3)
            {
                LogError(msLog + ".DatenLesenAsyncSoll.Fehler3", Fehler3.Message, content);
                mbOfflineWgFehler = true;
            }

            return true;
        }

        /// <summary>
        /// Login
        /// </summary>
        private async Task<Boolean> Login()
        {
            // true means the user may go on. It is true after a successful license and version
            // read. It is also true when the license request returns a non-success status or
            // throws, and when offline with a last success under a year old. It is false for a
            // license rejection, missing credentials, offline with a stale or unset success date,
            // or a failed version read after a successful license.
            Boolean bLogin = false;
            string content = "";

            try
            {
                // All four fields must be non-empty. A null field makes .Length throw, and that
                // ends in the catch at the bottom.
                if ((benutzerEinstellungen != null) && (benutzerEinstellungen.Benutzername.Length > 0) & (benutzerEinstellungen.Kennwort.Length > 0) & (benutzerEinstellungen.Server.Length > 0) & (benutzerEinstellungen.Portnummer.Length > 0))
                {
                    // When the settings match the fixed values, the server is skipped. The login
                    // is marked successful with fixed profile values, NFC scanning off and the
                    // barcode/QR scanner on. Success then depends only on DatenLesenVersion, which
                    // on this path just sets a fixed version string. Nothing is written to the
                    // database here.
                    if (t666())
                    {
                        benutzerEinstellungen!.AnmeldungErfolgreichdatum = DateTime.Now;
                        benutzerEinstellungen!.AnmeldungErfolgreich = true;
                        benutzerEinstellungen!.Personalnummer_Name = "Erika Mustermann";
                        benutzerEinstellungen!.BenutzerrechtNFCAnlage = 0;
                        benutzerEinstellungen.ScanEndeErforderlich = false;
                        benutzerEinstellungen.ScanNFC = false;
                        benutzerEinstellungen!.GPS = false;
                        benutzerEinstellungen!.Fehler = "";
                        // ScanNFC was just set to false, so BarcodeQRScanner always ends up true
                        // on this path. The same rule is applied to the server-provided ScanNFC
                        // further below.
                        if (!(benutzerEinstellungen!.ScanNFC))
                            benutzerEinstellungen!.BarcodeQRScanner = true;

                        if (await DatenLesenVersion())
                            bLogin = true;
                    }
                    else
                    {
                        // With a connection the license is checked online. Without one, the
                        // offline grace rule in the else branch decides.
                        if (getInternet(false))
                        {
                            HttpClient client = getHttpClient();

                            using (client)
                            {
                                // License endpoint is Uri()/firma/{Firma}/lizenz. The reply is a
                                // single Lizenz object, not a list, so its own Fehler carries the
                                // result.
                                string url = benutzerEinstellungen!.Uri() + "/firma/" + benutzerEinstellungen.Firma + "/lizenz";

                                HttpResponseMessage response = await client.GetAsync(url);

                                if (response.IsSuccessStatusCode)
                                {
                                    content = await response.Content.ReadAsStringAsync();

                                    Models.Lizenz lz = JsonConvert.DeserializeObject<Models.Lizenz>(content)!;

                                    // ERFOLGREICH marks an accepted license. The settings are
                                    // reloaded from the database first, which drops any unsaved
                                    // in-memory changes, and then overwritten field by field with
                                    // the license data.
                                    if (lz.Fehler.Equals(ERFOLGREICH))
                                    {
                                        benutzerEinstellungen = mdb!.GetBenutzer("");
                                        benutzerEinstellungen!.AnmeldungErfolgreichdatum = DateTime.Now;
                                        // Shared timestamp set together with the settings' own
                                        // success date.
                                        AnmeldungErfolgreichdatumUhrzeit = DateTime.Now;

                                        // A personnel number of 0 or less becomes an empty string,
                                        // and later URLs turn that back into "0". Example: 0 gives
                                        // "" and then /pnr/0; 125 gives "125".
                                        if (lz.Personalnummer > 0)
                                            benutzerEinstellungen.Personalnummer = lz.Personalnummer.ToString();
                                        else
                                            benutzerEinstellungen.Personalnummer = "";

                                        benutzerEinstellungen.Personalnummer_Name = lz.PersonalnummerName.ToString();
                                        benutzerEinstellungen.Firma = lz.Firma.ToString();
                                        benutzerEinstellungen.BenutzerrechtNFCAnlage = lz.BenutzerrechtNFCAnlage;
                                        benutzerEinstellungen.ScanEndeErforderlich = lz.ScanEndeErforderlich;
                                        benutzerEinstellungen.ScanNFC = lz.ScanNFC;
                                        benutzerEinstellungen.GPS = lz.GPS;                                                                              

                                        // These three fields are copied in their own try, so a
                                        // failure there is logged and sets the offline flag
                                        // without stopping the rest of the login.
                                        try
                                        {
                                            benutzerEinstellungen!.FormStart = lz.FormStart;
                                            benutzerEinstellungen!.KstModus = lz.KstModus;
                                            benutzerEinstellungen!.AnzeigePsw = lz.AnzeigePsw.ToString();
                                        }
                                        catch (Exception Fehler)
                                        {
                                            LogError(msLog + "Login.3", Fehler.Message);
                                            mbOfflineWgFehler = true;
                                        }

                                        benutzerEinstellungen!.KrankFoto = lz.KrankFoto;
                                        benutzerEinstellungen!.krankzusatz = lz.KrankZusatz;
                                        benutzerEinstellungen!.urlaubzusatz = lz.UrlaubZusatz;
                                        benutzerEinstellungen!.anzeigearbeitsplan = lz.AnzeigeArbeitsplan;

                                        benutzerEinstellungen!.krkgrund1 = lz.KrkGrund1;
                                        benutzerEinstellungen!.krkgrund2 = lz.KrkGrund2;
                                        benutzerEinstellungen!.krkgrund3 = lz.KrkGrund3;
                                        benutzerEinstellungen!.krkgrund4 = lz.KrkGrund4;
                                        benutzerEinstellungen!.krkgrund5 = lz.KrkGrund5;
                                        benutzerEinstellungen!.krkgrund6 = lz.KrkGrund6;
                                        benutzerEinstellungen!.krkgrund7 = lz.KrkGrund7;
                                        benutzerEinstellungen!.krkgrund8 = lz.KrkGrund8;
                                        benutzerEinstellungen!.krkgrund9 = lz.KrkGrund9;
                                        benutzerEinstellungen!.krkgrund10 = lz.KrkGrund10;

                                        benutzerEinstellungen!.urlgrund1 = lz.UrlGrund1;
                                        benutzerEinstellungen!.urlgrund2 = lz.UrlGrund2;
                                        benutzerEinstellungen!.urlgrund3 = lz.UrlGrund3;
                                        benutzerEinstellungen!.urlgrund4 = lz.UrlGrund4;
                                        benutzerEinstellungen!.urlgrund5 = lz.UrlGrund5;
                                        benutzerEinstellungen!.urlgrund6 = lz.UrlGrund6;
                                        benutzerEinstellungen!.urlgrund7 = lz.UrlGrund7;
                                        benutzerEinstellungen!.urlgrund8 = lz.UrlGrund8;
                                        benutzerEinstellungen!.urlgrund9 = lz.UrlGrund9;
                                        benutzerEinstellungen!.urlgrund10 = lz.UrlGrund10;

                                        benutzerEinstellungen!.MonatssummeArbeitsplan = lz.MonatssummeArbeitsplan;
                                        benutzerEinstellungen!.MonatsZurueckArbeitsplan = lz.MonatsZurueckArbeitsplan;
                                        benutzerEinstellungen!.nachricht_namean = lz.nachricht_namean;
                                        benutzerEinstellungen!.AnzeigeIst = lz.AnzeigeIst;
                                        benutzerEinstellungen!.SilentModus = lz.SilentModus;
                                        benutzerEinstellungen!.AnzeigeGenehmigt = lz.AnzeigeGenehmigt;

                                        // Only values from 10 to 24 inclusive are kept; anything
                                        // else is stored as 0. Example: 9 gives 0, 10 gives 10, 24
                                        // gives 24, and 25 gives 0.
                                        if (lz.ZeitBeendenAuto is >= 10 and <= 24)
                                            benutzerEinstellungen!.ZeitBeendenAuto = lz.ZeitBeendenAuto;
                                        else
                                            benutzerEinstellungen!.ZeitBeendenAuto = 0;

                                        // The success text is set before the version check, and
                                        // the check's failure branch below overwrites it.
                                        benutzerEinstellungen!.Fehler = "Erfolgreich";
                                        // A non-empty shared Token is copied into the settings so
                                        // it is stored with them.
                                        if (Token.Length > 0)
                                            benutzerEinstellungen!.Token = Token;

                                        if (!(benutzerEinstellungen!.ScanNFC))
                                            benutzerEinstellungen!.BarcodeQRScanner = true;

                                        // The first save stores the license data.
                                        // DatenLesenVersion then updates VersionWebService and the
                                        // read stamps on the same object, and the save after this
                                        // if/else stores those as well.
                                        mdb!.setBenutzer(benutzerEinstellungen!);

                                        // DatenLesenVersion also starts the NFC or cost-center
                                        // download, so a successful login refreshes that data
                                        // before it returns.
                                        if (await DatenLesenVersion())
                                        {
                                            bLogin = true;
                                            benutzerEinstellungen!.AnmeldungErfolgreich = true;

                                        }
                                        else
                                            benutzerEinstellungen!.Fehler = "Server-Version konnte nicht erreicht werden.";
                                    }
                                    else
                                    {
                                        // A rejected license resets the success date to
                                        // DateTime.MinValue. This also turns off the offline grace
                                        // rule for later logins made without a connection.
                                        benutzerEinstellungen!.AnmeldungErfolgreichdatum = new DateTime();
                                        benutzerEinstellungen!.AnmeldungErfolgreich = false;
                                        // The server's own error text is kept when present; a null
                                        // or empty one falls back to a generic message.
                                        if ((lz.Fehler != null) && (lz.Fehler.Length > 0))
                                            benutzerEinstellungen!.Fehler = lz.Fehler;
                                        else
                                            benutzerEinstellungen!.Fehler = "Anmeldung nicht erfolgreich";

                                        bLogin = false;
                                    }

                                    // Saved for both outcomes, so a rejection is stored just like
                                    // a success.
                                    mdb!.setBenutzer(benutzerEinstellungen!);
                                }
                                else
                                {
                                    // A non-success HTTP status is logged and sets the offline
                                    // flag, and the login still passes.
                                    LogError(msLog + ".Login.1", "ResponseMessage nicht erfolgreich.");
                                    bLogin = true;
                                    mbOfflineWgFehler = true;
                                }
                            }
                        }
                        else
                        {
                            // Offline grace: a success date that is set and no more than 365 days
                            // before today's midnight keeps the login valid. Example: a success
                            // 200 days ago gives TotalDays of about 200 and passes, while one 400
                            // days ago fails with the offline message. DateTime.Now.Date minus the
                            // full stored timestamp gives a fractional day count.
                            if ((benutzerEinstellungen!.AnmeldungErfolgreichdatum != new DateTime()) && !(((DateTime.Now.Date - benutzerEinstellungen!.AnmeldungErfolgreichdatum).TotalDays) > 365))
                                bLogin = true;
                            else
                            {
                                benutzerEinstellungen!.AnmeldungErfolgreich = false;
                                benutzerEinstellungen!.Fehler = "Sie sind Offline. Um die Lizenz zu überprüfen benötigen Sie Internet.";
                                bLogin = false;
                            }
                        }
                    }
                }
                else
                {
                    // Missing credentials clear AnmeldungErfolgreich and show an alert. bLogin
                    // stays false.
                    if (benutzerEinstellungen != null)
                        benutzerEinstellungen!.AnmeldungErfolgreich = false;

                    gIMessage.LongAlert("Bitte überprüfen Sie folgende Felder (Benutzername, Kennwort, Server, BenutzerEinstellungen, Firma)");
                }
                mbOfflineWgFehler = false;
            }
            catch (Exception Fehler)
            {
                LogError(msLog + ".Login.2", Fehler.Message, content);
                mbOfflineWgFehler = true;
                // An exception, including a license reply that cannot be parsed, lets the login
                // pass and sets the offline flag.
                bLogin = true;
            }

            return bLogin;
        }

        /// <summary>
        /// Daten Lesen Kostenstellen
        /// </summary>
        public async Task<Boolean> DatenLesenKostenstelleArbeitnehmer(string sKostenstelle)
        {
            // Downloads the employee assignments of one cost center and replaces the matching
            // kst_pnr rows. An empty sKostenstelle sends 0. It returns true in every case.
            string content = "";

            try
            {
                // Skipped when the module is ModulGarraRio and no cost center is given; other
                // modules, or an explicit cost center, go on. Example: ModulGarraRio with "" does
                // nothing, while ModulGarraRio with "12" requests cost center 12.
                if (!((benutzerEinstellungen!.Modul == ModulGarraRio) & (sKostenstelle.Length == 0)))
                {
                    if ((benutzerEinstellungen != null) && (benutzerEinstellungen.Benutzername.Length > 0) & (benutzerEinstellungen.Kennwort.Length > 0) & (benutzerEinstellungen.Server.Length > 0) & (benutzerEinstellungen.Portnummer.Length > 0))
                    {
                        if (!(t666()) && (getInternet(true)))
                        {
                            using HttpClient client = getHttpClient();
                            string url = benutzerEinstellungen!.Uri() + "/firma/" + benutzerEinstellungen.Firma + "/kostenstelle/";

                            if (sKostenstelle.Length > 0)
                                url += sKostenstelle;
                            else
                                url += "0";

                            // The path ends with a fixed date value, so no last-read stamp is used
                            // for this read.
                            url += "/arbeitnehmer/0//datum/01-01-1900 15:15:15";

                            HttpResponseMessage response = await client.GetAsync(url);

                            if (response.IsSuccessStatusCode)
                            {
                                content = await response.Content.ReadAsStringAsync();
                                // The local rows for this firm and cost center are deleted before
                                // the reply is parsed or its Fehler checked. An error reply, a
                                // KEINSATZ reply or a parse failure therefore leaves them deleted.
                                // NullCut.Integer_ turns sKostenstelle into the number compared
                                // with kst.
                                String sql = " DELETE FROM kst_pnr where fa='" + benutzerEinstellungen!.Firma + "' and kst = " + NullCut.Integer_(sKostenstelle);
                                mdb!.SqlDirekt(sql);
                                List<Models.KostenstelleArbetnehmer>? posts = JsonConvert.DeserializeObject<List<Models.KostenstelleArbetnehmer>>(content);
                                // The [0] index needs a non-empty list, and an empty reply throws
                                // into the catch. On success every entry is stored.
                                if (posts![0].Fehler.Length == 0)
                                    mdb.InsertOrReplace(posts!);
                                else if (!(posts![0].Fehler.Equals(KEINSATZ)))
                                    gIMessage.LongAlert("DatenLesenKostenstelleArbetnehmer.Fehler: " + posts![0].Fehler);
                            }
                            else
                            {
                                LogError(msLog + ".DatenLesenKostenstelleArbetnehmer", "ResponseMessage nicht erfolgreich.");
                                // A non-success status is logged and shown with the HTTP status
                                // code, without setting mbOfflineWgFehler.
                                gIMessage.LongAlert("Keine Rückmeldung (DatenLesenKostenstelleArbetnehmer) vom Server: " + response.StatusCode.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception Fehler)
            {
                LogError(msLog + ".DatenLesenKostenstelleArbetnehmer", Fehler.Message, content);
                mbOfflineWgFehler = true;
            }

            return true;
        }

        /// <summary>
        /// Reads the server version and compares the device clock with the server clock. Unless
        /// NurVersion is set, it then refreshes NFC tags or cost centers depending on ScanNFC. The
        /// result starts as true and turns false only for a non-KEINSATZ error reply, a non-success
        /// status or an exception. Missing credentials and no connection leave it true.
        /// </summary>
        public async Task<bool> DatenLesenVersion(bool NurVersion = false)
        {
            string content = "";
            Boolean bDatenLesenVersion = true;

            try
            {
                if ((benutzerEinstellungen != null) && (benutzerEinstellungen.Benutzername.Length > 0) & (benutzerEinstellungen.Kennwort.Length > 0) & (benutzerEinstellungen.Server.Length > 0) & (benutzerEinstellungen.Portnummer.Length > 0))
                {
                    if (t666())
                    {
                        // Fixed version for the matching settings. Its dot-free value 12345 is
                        // below every version gate in this class, so gated calls that lack their
                        // own t666 check (DatenLesenAsyncSoll, both message uploads and
                        // DatenSchreibenNotification) also skip their requests.
                        benutzerEinstellungen!.VersionWebService = "123.45";
                    }
                    else
                    {
                        if (getInternet(false))
                        {
                            using HttpClient client = getHttpClient();
                            // The version endpoint is Uri()/version, with no firm segment.
                            string url = benutzerEinstellungen!.Uri() + "/version";
                            HttpResponseMessage response = await client.GetAsync(url);

                            if (response.IsSuccessStatusCode)
                            {
                                content = await response.Content.ReadAsStringAsync();
                                Models.VersionWebCtrl? posts = JsonConvert.DeserializeObject<Models.VersionWebCtrl>(content);

                                if (posts!.Fehler.Length == 0)
                                {
                                    // Stores the version read by all the version gates.
                                    // version_akt_app is copied from the reply, and
                                    // version_akt_app_msg is reset to false.
                                    benutzerEinstellungen!.VersionWebService = posts.Version!;
                                    version_akt_app = (posts.version_akt_app);
                                    version_akt_app_msg = false;

                                    // The clock flags are reset before each check, so an earlier
                                    // warning clears once the clocks agree again.
                                    FehlerUhrzeit24h = false;
                                    gsFehlerUhrzeit24hBemerkung = "";
                                    try
                                    {
                                        // UhrzeitServer keeps the server's text as sent.
                                        // UhrzeitHandy is built as dd.MM.yyyy plus the long time
                                        // string and is only used in the warning text.
                                        UhrzeitServer = posts.Akt_datum_uhr;
                                        UhrzeitHandy = DatumEuropa().ToString("dd") + "." + DatumEuropa().ToString("MM") + "." + DatumEuropa().ToString("yyyy") + " " + DatumEuropa().ToLongTimeString().ToString();
                                        // The server time is parsed with German culture. A parse
                                        // failure is logged and skips the clock check without
                                        // changing the result.
                                        DateTime parsedDate = DateTime.Parse(posts.Akt_datum_uhr, new System.Globalization.CultureInfo("de-DE"));
                                        TimeSpan ts = DatumEuropa() - parsedDate;

                                        // A clock mismatch is flagged only for server versions ≥
                                        // 60003044 and a difference of more than 15 minutes in
                                        // either direction. Example: a phone 20 minutes ahead
                                        // gives ts = +20 and is flagged, with 20 in the remark; a
                                        // phone 10 minutes behind gives −10 and is not flagged.
                                        if ((NullCut.Integer_(benutzerEinstellungen.VersionWebService.Replace(".", ""))) >= 60003044 & (Math.Abs(ts.TotalMinutes) > 15))
                                        {
                                            FehlerUhrzeit24h = true;
                                            gsFehlerUhrzeit24hBemerkung = "Zeitmanipulation festgestellt Differenz: " + Convert.ToInt32(ts.TotalMinutes).ToString() + " Minuten. Zeit Server " + UhrzeitServer + " - Zeit Handy " + UhrzeitHandy;
                                        }
                                    }
                                    catch (Exception Fehler)
                                    {
                                        LogError(msLog + ".DatenLesenVersion.1", Fehler.Message);
                                    }

                                    // NurVersion stops here, after the version and clock check,
                                    // without downloading reference data.
                                    if (NurVersion) return true;

                                    // ScanNFC picks the next step. DatenLesenNFC itself goes on to
                                    // read cost centers unless its reply reports a non-KEINSATZ
                                    // error; otherwise DatenLesenKostenstelle runs directly.
                                    if (benutzerEinstellungen!.ScanNFC)
                                        await DatenLesenNFC();
                                    else
                                        await DatenLesenKostenstelle("");
                                }
                                else if (!(posts!.Fehler.Equals(KEINSATZ)))
                                {
                                    // An error reply other than KEINSATZ is shown together with
                                    // the server name and makes the result false; no reference
                                    // data is read.
                                    LogError(msLog + ".DatenLesenVersion.2", "ResponseMessage nicht erfolgreich.");
                                    gIMessage.LongAlert("Fehler beim Server " + benutzerEinstellungen!.Server + ". Fehler: " + posts.Fehler);
                                    bDatenLesenVersion = false;
                                    if (NurVersion) return false;
                                }
                                else
                                {
                                    // A KEINSATZ reply leads to the same follow-up as success, but
                                    // VersionWebService and the clock check are not updated.
                                    if (NurVersion) return true;

                                    if (benutzerEinstellungen!.ScanNFC)
                                        await DatenLesenNFC();
                                    else
                                        await DatenLesenKostenstelle("");
                                }
                            }
                            else
                            {
                                // A non-success status makes the result false and sets the offline
                                // flag.
                                LogError(msLog + ".DatenLesenVersion.3", "ResponseMessage nicht erfolgreich.");
                                gIMessage.LongAlert("Server " + benutzerEinstellungen!.Server + " konnte nicht erreicht werden. Fehler: " + response.StatusCode.ToString());
                                bDatenLesenVersion = false;
                                mbOfflineWgFehler = true;
                            }
                        }
                    }
                }
            }
            catch (Exception Fehler4)
            {
                LogError(msLog + ".DatenLesenVersion.Fehler4: ", Fehler4.Message, content);
                bDatenLesenVersion = false;
                mbOfflineWgFehler = true;
            }

            return bDatenLesenVersion;
        }

        public async Task<Boolean> DatenLesenArbeitnehmer(string sArbeitnehmer, Boolean bAlleKstLesen = false, Boolean bKstModus = true)
        {
            // Downloads employees. With bKstModus, the default, it uses the kstmodus endpoint and
            // gets a list back. Without it, a single employee object is read, with id 0 when
            // sArbeitnehmer is empty. It returns true in every case.
            string content = "";

            try
            {
                // Same gate as the cost-center reads: ModulGarraRio with an empty sArbeitnehmer
                // does nothing.
                if (!((benutzerEinstellungen!.Modul == ModulGarraRio) & (sArbeitnehmer.Length == 0)))
                {
                    if ((benutzerEinstellungen != null) && (benutzerEinstellungen.Benutzername.Length > 0) & (benutzerEinstellungen.Kennwort.Length > 0) & (benutzerEinstellungen.Server.Length > 0) & (benutzerEinstellungen.Portnummer.Length > 0))
                    {
                        if (!(t666()) && (getInternet(true)))
                        {
                            using HttpClient client = getHttpClient();
                            string url = benutzerEinstellungen!.Uri() + "/firma/" + benutzerEinstellungen.Firma;

                            if (bKstModus)
                            {
                                url += "/arbeitnehmers/kstmodus/";

                                // The last segment has three cases: a given employee plus the
                                // fixed date value; otherwise the stored ArbeitnehmerGelesenAm
                                // stamp, when one exists and bAlleKstLesen is false; otherwise the
                                // fixed date value. Example: with a stamp and bAlleKstLesen false
                                // the URL ends in /kstmodus/{stamp}, and with bAlleKstLesen true
                                // it ends in /kstmodus/01-01-1900 15:15:15.
                                if (sArbeitnehmer.Length > 0)
                                    url += sArbeitnehmer + "/datum/01-01-1900 15:15:15";
                                else if ((benutzerEinstellungen!.ArbeitnehmerGelesenAm.Length > 0) & (!bAlleKstLesen))
                                    url += benutzerEinstellungen!.ArbeitnehmerGelesenAm;
                                else
                                    url += "01-01-1900 15:15:15";
                            }
                            else
                            {
                                url += "/arbeitnehmer/";

                                if (sArbeitnehmer.Length > 0)
                                    url += sArbeitnehmer;
                                else
                                    url += "0";
                            }

                            HttpResponseMessage response = await client.GetAsync(url);

                            if (response.IsSuccessStatusCode)
                            {
                                content = await response.Content.ReadAsStringAsync();

                                if (bKstModus)
                                {
                                    List<Models.Arbeitnehmer>? posts = JsonConvert.DeserializeObject<List<Models.Arbeitnehmer>>(content);
                                    if (posts![0].Fehler.Length == 0)
                                    {
                                        // var_pst is emptied only when no stamp exists yet and the
                                        // module is ModulGarraRioKstModus. A forced full read with
                                        // bAlleKstLesen and an existing stamp inserts on top of
                                        // the existing rows.
                                        if ((benutzerEinstellungen!.ArbeitnehmerGelesenAm.Length <= 0) & (benutzerEinstellungen!.Modul == ModulGarraRioKstModus))
                                            mdb!.dbConnection.Execute(" delete from var_pst ");

                                        mdb!.InsertOrReplace(posts!);

                                        // The stamp moves forward only after a full-list read, not
                                        // after a single-employee read. It uses the same
                                        // dd-MM-yyyy HH:mm:ss format that the next URL sends back.
                                        // It changes only the in-memory settings; this method does
                                        // not call setBenutzer.
                                        if (sArbeitnehmer.Length == 0)
                                            benutzerEinstellungen!.ArbeitnehmerGelesenAm = DatumEuropa().ToString("dd-MM-yyyy HH:mm:ss");
                                    }
                                    else if (!(posts![0].Fehler.Equals(KEINSATZ)))
                                        gIMessage.LongAlert("DatenLesenArbeitnehmer.Fehler: " + posts![0].Fehler);
                                }
                                else
                                {
                                    // Outside kstmodus the reply is a single object whose own
                                    // Fehler is checked, and it is stored with InsertOrReplaceOne.
                                    Models.Arbeitnehmer? posts = JsonConvert.DeserializeObject<Models.Arbeitnehmer>(content);
                                    if (posts!.Fehler.Length == 0)
                                        mdb!.InsertOrReplaceOne(posts!);
                                    else if (!(posts!.Fehler.Equals(KEINSATZ)))
                                        gIMessage.LongAlert("DatenLesenArbeitnehmer.Fehler: " + posts.Fehler);
                                }
                            }
                            else
                            {
                                LogError(msLog + ".DatenLesenArbeitnehmer", "ResponseMessage nicht erfolgreich.");
                                gIMessage.LongAlert("Keine Rückmeldung (DatenLesenArbeitnehmer) vom Server: " + response.StatusCode.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception Fehler)
            {
                LogError(msLog + ".DatenLesenArbeitnehmer", Fehler.Message, content);
                mbOfflineWgFehler = true;
            }

            return true;
        }

        /// <summary>
        /// Daten Lesen Kostenstellen
        /// </summary>
        public async Task<Boolean> DatenLesenKostenstelle(string sKostenstelle, Boolean bAlleKstLesen = false)
        {
            // Downloads cost centers for the firm into obk_kst. An explicit sKostenstelle sends
            // that id with the fixed date value. Otherwise the KostenstelleGelesenAm stamp is
            // sent, unless it is empty or bAlleKstLesen is set, in which case the fixed date value
            // is sent. It returns true in every case.
            string content = "";

            try
            {
                // ModulGarraRio with an empty sKostenstelle does nothing.
                if (!((benutzerEinstellungen!.Modul == ModulGarraRio) & (sKostenstelle.Length == 0)))
                {
                    if ((benutzerEinstellungen != null) && (benutzerEinstellungen.Benutzername.Length > 0) & (benutzerEinstellungen.Kennwort.Length > 0) & (benutzerEinstellungen.Server.Length > 0) & (benutzerEinstellungen.Portnummer.Length > 0))
                    {
                        if (!(t666()) && (getInternet(true)))
                        {
                            using HttpClient client = getHttpClient();
                            string url = benutzerEinstellungen!.Uri() + "/firma/" + benutzerEinstellungen.Firma + "/kostenstelle/";

                            if (sKostenstelle.Length > 0)
                                url += sKostenstelle + "/datum/01-01-1900 15:15:15";
                            else if ((benutzerEinstellungen!.KostenstelleGelesenAm.Length > 0) & (!bAlleKstLesen))
                                url += benutzerEinstellungen!.KostenstelleGelesenAm;
                            else
                                url += "01-01-1900 15:15:15";

                            HttpResponseMessage response = await client.GetAsync(url);

                            if (response.IsSuccessStatusCode)
                            {
                                content = await response.Content.ReadAsStringAsync();
                                List<Models.Kostenstelle>? posts = JsonConvert.DeserializeObject<List<Models.Kostenstelle>>(content);
                                if (posts![0].Fehler.Length == 0)
                                {
                                    // obk_kst is cleared before the insert when the read is a full
                                    // one (no stamp yet, or bAlleKstLesen) and the module is
                                    // ModulGarraRioKstModus. Example: a stamp with bAlleKstLesen
                                    // false means no delete, and bAlleKstLesen true means delete
                                    // and then insert. The test ignores sKostenstelle, so with no
                                    // stamp a single-cost-center read also clears the table first.
                                    if (!((benutzerEinstellungen!.KostenstelleGelesenAm.Length > 0) & !(bAlleKstLesen)) & (benutzerEinstellungen.Modul == ModulGarraRioKstModus))
                                        mdb!.dbConnection.Execute(" delete from obk_kst ");

                                    mdb!.InsertOrReplace(posts!);

                                    // The stamp moves forward only after a full read with no
                                    // sKostenstelle.
                                    if (sKostenstelle.Length == 0)
                                        benutzerEinstellungen!.KostenstelleGelesenAm = DatumEuropa().ToString("dd-MM-yyyy HH:mm:ss");
                                }
                                else if (!(posts![0].Fehler.Equals(KEINSATZ)))
                                    gIMessage.LongAlert("DatenLesenKostenstelle.Fehler: " + posts![0].Fehler);
                            }
                            else
                            {
                                LogError(msLog + ".DatenLesenKostenstelle", "ResponseMessage nicht erfolgreich.");
                                gIMessage.LongAlert("Keine Rückmeldung (DatenLesenKostenstelle) vom Server: " + response.StatusCode.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception Fehler)
            {
                LogError(msLog + ".DatenLesenKostenstelle", Fehler.Message, content);
                mbOfflineWgFehler = true;
            }

            return true;
        }

        /// <summary>
        /// Returns a new HttpClientHandler with default settings; getHttpClient uses it on Android.
        /// </summary>
        private HttpClientHandler GetInsecureHandler()
        {
            return new HttpClientHandler();
        }

        /// <summary>
        /// Creates a new HttpClient for each request with a default handler, on both the Android
        /// and the other branch, and callers dispose it with using. If construction throws, the
        /// error is logged and a plain new HttpClient() is returned, so callers never get null.
        /// </summary>
        private HttpClient getHttpClient()
        {
            HttpClient? client = null;

            try
            {
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    HttpClientHandler httpClientHandler = GetInsecureHandler();
                    client = new HttpClient(httpClientHandler);
                }
                else
                {
                    HttpClientHandler httpClientHandler = new HttpClientHandler();

                    client = new HttpClient(httpClientHandler);
                }
            }
            catch (Exception Fehler)
            {
                LogError(msLog + ".getHttpClient", Fehler.Message);
            }

            return client ?? new();
        }

        public async Task<Boolean> DatenLesenAsyncZeitenerfassung()
        {
            // Downloads today's recorded times, with the date from DatumEuropa as dd-MM-yyyy, and
            // stores them. From server version 60001032 on the URL includes the personnel number;
            // older servers get the firm-wide path. It returns true in every case.
            try
            {
                if ((benutzerEinstellungen != null) && (benutzerEinstellungen.Benutzername.Length > 0) & (benutzerEinstellungen.Kennwort.Length > 0) & (benutzerEinstellungen.Server.Length > 0) & (benutzerEinstellungen.Portnummer.Length > 0))
                {
                    if (!(t666()) && (getInternet(true)))
                    {
                        HttpClient client = getHttpClient();

                        using (client)
                        {
                            string url = benutzerEinstellungen.Uri() + "/firma/" + benutzerEinstellungen.Firma + "/zeiterfassung/" + DatumEuropa().ToString("dd-MM-yyyy");

                            // If building the versioned URL throws, the error is logged and the
                            // firm-wide URL built above is kept.
                            try
                            {
                                if (NullCut.Integer_(benutzerEinstellungen.VersionWebService.Replace(".", "")) >= 60001032)
                                    url = benutzerEinstellungen.Uri() + "/firma/" + benutzerEinstellungen.Firma + "/pnr/" + ((benutzerEinstellungen.Personalnummer.Length > 0) ? (benutzerEinstellungen.Personalnummer) : ("0")) + "/zeiterfassung/" + DatumEuropa().ToString("dd-MM-yyyy");
                            }
                            catch (Exception Fehler)
                            {
                                LogError(msLog + ".DatenLesenAsyncZeitenerfassung.1", Fehler.Message);
                            }

                            string content = "";

                            // Request and parse errors are caught here and logged with the raw
                            // reply, without setting mbOfflineWgFehler. Only failures outside this
                            // block set that flag.
                            try
                            {
                                HttpResponseMessage response = await client.GetAsync(url);

                                if (response.IsSuccessStatusCode)
                                {
                                    content = await response.Content.ReadAsStringAsync();
                                    List<Models.Zeiterfassung>? posts = JsonConvert.DeserializeObject<List<Models.Zeiterfassung>>(content);
                                    if (posts![0].fehler.Length == 0)
                                        mdb!.InsertOrReplace(posts!);
                                    else if (!(posts![0].fehler.Equals(KEINSATZ)))
                                        gIMessage.LongAlert("Daten Lesen Isterfassung.Fehler: " + posts![0].fehler);
                                }
                                else
                                {
                                    LogError(msLog + ".DatenLesenAsyncZeitenerfassung.1", "ResponseMessage nicht erfolgreich.");
                                    gIMessage.LongAlert("Keine Rückmeldung (DatenLesenAsyncZeitenerfassung) vom Server: " + response.StatusCode.ToString());
                                }
                            }
                            catch (Exception Fehler)
                            {
                                LogError(msLog + ".DatenLesenAsyncZeitenerfassung.2", Fehler.Message, content);
                            }

                        }
                    }
                }
            }
            catch (Exception Fehler)
            {
                LogError(msLog + ".DatenLesenAsyncZeitenerfassung.3", Fehler.Message);
                mbOfflineWgFehler = true;
            }
            return true;
        }

        public async Task<Boolean> DatenLesenNFC()
        {
            // Downloads NFC tag data, sending NFCGelesenAm, or the fixed date value when it is
            // empty, through parseJson as the last path segment. It then stores the tags, moves
            // the stamp forward and refreshes cost centers. It has no t666 or credentials check of
            // its own and runs only with a connection and a server set. It returns true in every
            // case.
            String result = "";

            try
            {
                if ((getInternet(true)) & (benutzerEinstellungen!.Server.Length > 0))
                {
                    HttpClient client = getHttpClient();

                    using (client)
                    {
                        String url = benutzerEinstellungen!.Uri() + "/firma/" + benutzerEinstellungen.Firma + "/nfc/" + parseJson(((benutzerEinstellungen!.NFCGelesenAm.Length > 0) ? (benutzerEinstellungen.NFCGelesenAm) : ("01-01-1900 15:15:15")));
                        // GetStringAsync throws on a non-success status. The catch then logs the
                        // result text, which is still empty, and sets the offline flag.
                        result = await client.GetStringAsync(url);

                        List<Models.NearFieldCommunication> posts = JsonConvert.DeserializeObject<List<Models.NearFieldCommunication>>(result)!;
                        // Success and KEINSATZ both go on to DatenLesenKostenstelle(""). Any other
                        // error shows an alert and skips the cost-center read.
                        if (posts[0].Fehler.Length == 0)
                        {
                            mdb!.InsertOrReplace(posts);
                            benutzerEinstellungen!.NFCGelesenAm = DatumEuropa().ToString("dd-MM-yyyy HH:mm:ss");
                            await DatenLesenKostenstelle("");
                        }
                        else if (!(posts[0].Fehler.Equals(KEINSATZ)))
                        {
                            gIMessage.LongAlert("DatenLesenNFC.Fehler: " + posts[0].Fehler);
                        }
                        else
                            await DatenLesenKostenstelle("");
                    }
                }
            }
            catch (Exception Fehler)
            {
                LogError(msLog + ".DatenLesenNFC", Fehler.Message, result);
                mbOfflineWgFehler = true;
            }

            return true;
        }

        public async Task<bool> DatenSchreibenNFC()
        {
            // Uploads the NFC rows that GetNFC returns for the firm with these arguments, as one
            // JSON array, to /putnfc. On success every mob_nfc row of the firm is set to sync =
            // true, not only the rows sent. It returns true when nothing is pending or the request
            // is skipped.
            bool bDatenSchreibenNFC = true;

            try
            {
                if ((benutzerEinstellungen != null) && (benutzerEinstellungen.Benutzername.Length > 0) & (benutzerEinstellungen.Kennwort.Length > 0) & (benutzerEinstellungen.Server.Length > 0) & (benutzerEinstellungen.Portnummer.Length > 0))
                {
                    if (!(t666()) && (getInternet(true)) & (benutzerEinstellungen!.Server.Length > 0))
                    {
                        HttpClient client = getHttpClient();

                        using (client)
                        {
                            string url = benutzerEinstellungen.Uri() + "/firma/" + benutzerEinstellungen.Firma + "/putnfc";

                            // A second Datenbank.DB instance reads the rows to send, while the
                            // update afterwards runs on mdb.
                            Datenbank.DB db = new();
                            IEnumerable<Models.NearFieldCommunication>? posts = db.GetNFC(benutzerEinstellungen.Firma, "", 0, false);

                            if (posts.Count() > 0)
                            {
                                string json = JsonConvert.SerializeObject(posts);
                                // WartenAufSchreibenNFC is true only while the post and its
                                // continuation run; the catch also resets it.
                                WartenAufSchreibenNFC = true;

                                // The continuation is a plain lambda, so awaiting ContinueWith
                                // waits until it finishes. If the post failed,
                                // oHttpResponseMessage.Result rethrows as AggregateException,
                                // which faults the continuation and reaches the outer catch.
                                await client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).ContinueWith((oHttpResponseMessage) =>
                                {
                                    if (oHttpResponseMessage.Result.IsSuccessStatusCode)
                                    {
                                        try
                                        {
                                            String sql = " Update mob_nfc set sync = true " +
                                                         "  WHERE fa = ? ";

                                            mdb!.dbConnection.Execute(sql, benutzerEinstellungen.Firma);
                                            bDatenSchreibenNFC = true;
                                        }
                                        catch (Exception Fehler)
                                        {
                                            LogError(msLog + ".DatenSchreibenNFC.Update", Fehler.Message);
                                            bDatenSchreibenNFC = false;
                                        }
                                    }
                                    else
                                    {
                                        LogError(msLog + ".DatenSchreibenNFC.1", "ResponseMessage nicht erfolgreich.");
                                        bDatenSchreibenNFC = false;
                                    }
                                });
                                WartenAufSchreibenNFC = false;
                            }
                        }
                    }
                }
            }
            catch (Exception Fehler)
            {
                LogError(msLog + ".DatenSchreibenNFC.2", Fehler.Message);
                bDatenSchreibenNFC = false;
                WartenAufSchreibenNFC = false;
                mbOfflineWgFehler = true;
            }

            return bDatenSchreibenNFC;
        }

        public async Task<Boolean> DatenSchreibenNachrichten(Models.Nachrichten na)
        {
            // Uploads one message to /putsmsnachricht and clears the local status of each guid the
            // server confirms. It needs server version ≥ 60003107 and a non-empty Guid. The result
            // starts as true and turns false only on failures inside the request.
            bool bDatenSchreibenNachrichten = true;

            try
            {
                // The error text is cleared first, so callers see only this call's outcome.
                FehlerSpeichernNachrichten = "";
                if (NullCut.Integer_(benutzerEinstellungen!.VersionWebService.Replace(".", "")) >= 60003107)
                {
                    if (na == null)
                    {
                        na = new Models.Nachrichten();
                        // The first row of getNachrichten(firm, "", default date, true) replaces
                        // the new, empty Nachrichten. With no rows the empty object stays, and its
                        // Guid decides below.
                        Collection<Models.Nachrichten>? posts = mdb!.getNachrichten(benutzerEinstellungen!.Firma, "", new DateTime(), true);
                        if (posts != null && posts.Any())
                        {
                            foreach (Models.Nachrichten p in posts)
                            {
                                na = p;
                                break;
                            }
                        }
                    }

                    // && evaluates left to right, so an empty na.Guid stops the upload before the
                    // settings are checked.
                    if ((na.Guid.Length > 0) && (benutzerEinstellungen != null) && (benutzerEinstellungen.Benutzername.Length > 0) & (benutzerEinstellungen.Kennwort.Length > 0) & (benutzerEinstellungen.Server.Length > 0) & (benutzerEinstellungen.Portnummer.Length > 0))
                    {
                        if ((getInternet(true)) & (benutzerEinstellungen!.Server.Length > 0))
                        {
                            HttpClient client = getHttpClient();
                            WartenAufSchreibenPushNachricht = true;

                            using (client)
                            {
                                string url = benutzerEinstellungen.Uri() + "/firma/" + benutzerEinstellungen.Firma + "/pnr/" + ((benutzerEinstellungen.Personalnummer.Length > 0) ? (benutzerEinstellungen.Personalnummer) : ("0")) + "/putsmsnachricht";

                                string json = JsonConvert.SerializeObject(na);

                                // The continuation is async, so ContinueWith yields a Task<Task>.
                                // Unwrap makes the await also wait for the reply reading and the
                                // database updates. Without it the method could return and reset
                                // WartenAufSchreibenPushNachricht before the updates ran.
                                await client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).ContinueWith(async (oHttpResponseMessage) =>
                                {
                                    if (oHttpResponseMessage.Result.IsSuccessStatusCode)
                                    {
                                        try
                                        {
                                            var result = await oHttpResponseMessage.Result.Content.ReadAsStringAsync();
                                            if (result != null)
                                            {
                                                FehlerSpeichernNachrichten = "";
                                                IEnumerable<Models.NachrichtSync> s = JsonConvert.DeserializeObject<List<Models.NachrichtSync>>(result)!;
                                                // A non-empty Fehler on the first element makes the
                                                // whole reply an error. Its text goes to
                                                // FehlerSpeichernNachrichten and no row is updated.
                                                if (s.ElementAt(0).Fehler.Length == 0)
                                                {
                                                    foreach (Models.NachrichtSync p in s)
                                                    {
                                                        if (p.Ok)
                                                        {
                                                            String sql = " Update  sys_message set status = ''  " +
                                                                         "  WHERE guid = ? ";

                                                            // Execute returns the number of affected rows.
                                                            // TimerNachrichtenNeu is set only when at least one
                                                            // row changed.
                                                            if (mdb!.dbConnection.Execute(sql, p.Guid) > 0)
                                                            {
                                                                bDatenSchreibenNachrichten = true;
                                                                TimerNachrichtenNeu = true;
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    FehlerSpeichernNachrichten = s.ElementAt(0).Fehler;
                                                }
                                            }
                                        }
                                        catch (Exception Fehler)
                                        {
                                            LogError(msLog + ".DatenSchreibenNachrichten.Update", Fehler.Message);
                                            FehlerSpeichernNachrichten = "Exception Update Nachrichten in GarraRio: " + Fehler.Message;
                                            bDatenSchreibenNachrichten = false;
                                        }
                                    }
                                    else
                                    {
                                        LogError(msLog + ".DatenSchreibenNachrichten.IsSuccessStatusCode", "ResponseMessage nicht erfolgreich.");
                                        FehlerSpeichernNachrichten = "Nachrichten konnte nicht übermittelt werden.";
                                        bDatenSchreibenNachrichten = false;
                                    }
                                }).Unwrap();

                            }
                            // Reset after the using block, and reset again in the catch when an
                            // exception is thrown.
                            WartenAufSchreibenPushNachricht = false;
                        }
                    }
                }
            }
            catch (Exception Fehler)
            {
                LogError(msLog + ".DatenSchreibenNachrichten", Fehler.Message);
                bDatenSchreibenNachrichten = false;
                WartenAufSchreibenPushNachricht = false;
                FehlerSpeichernNachrichten = "Exception Nachrichten in GarraRio: " + Fehler.Message;
                mbOfflineWgFehler = true;
            }

            return bDatenSchreibenNachrichten;
        }

        public async Task<Boolean> DatenSchreibenNachrichtenAnlage(Models.NachrichtenAnlage na)
        {
            // Same flow as DatenSchreibenNachrichten, here for message attachments: version ≥
            // 60003107, a non-empty guid, a post to /putsmsnachrichtanlage, and sync = 'T' in
            // sys_message_anlage for each confirmed guid. With na null, the first row from
            // GetNachrichtenAnlage(firm, personnel number, false) is used. The outcome text goes
            // to FehlerSpeichernNachrichtenAnlage.
            bool bDatenSchreibenNachrichtenAnlage = true;

            try
            {
                FehlerSpeichernNachrichtenAnlage = "";
                if (NullCut.Integer_(benutzerEinstellungen!.VersionWebService.Replace(".", "")) >= 60003107)
                {
                    if (na == null)
                    {
                        na = new Models.NachrichtenAnlage();
                        Collection<Models.NachrichtenAnlage>? posts = mdb!.GetNachrichtenAnlage(benutzerEinstellungen!.Firma, benutzerEinstellungen.Personalnummer, false);
                        if (posts != null && posts.Any())
                        {
                            foreach (Models.NachrichtenAnlage p in posts)
                            {
                                na = p;
                                break;
                            }
                        }
                    }

                    if ((na.guid.Length > 0) && (benutzerEinstellungen != null) && (benutzerEinstellungen.Benutzername.Length > 0) & (benutzerEinstellungen.Kennwort.Length > 0) & (benutzerEinstellungen.Server.Length > 0) & (benutzerEinstellungen.Portnummer.Length > 0))
                    {
                        if ((getInternet(true)) & (benutzerEinstellungen!.Server.Length > 0))
                        {
                            HttpClient client = getHttpClient();
                            WartenAufSchreibenPushNachrichtAnlage = true;

                            using (client)
                            {
                                string url = benutzerEinstellungen.Uri() + "/firma/" + benutzerEinstellungen.Firma + "/pnr/" + ((benutzerEinstellungen.Personalnummer.Length > 0) ? (benutzerEinstellungen.Personalnummer) : ("0")) + "/putsmsnachrichtanlage";

                                string json = JsonConvert.SerializeObject(na);

                                // Unwrap makes the awaited task cover the async continuation, for
                                // the same reason as in DatenSchreibenNachrichten.
                                await client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).ContinueWith(async (oHttpResponseMessage) =>
                                {
                                    if (oHttpResponseMessage.Result.IsSuccessStatusCode)
                                    {
                                        try
                                        {
                                            var result = await oHttpResponseMessage.Result.Content.ReadAsStringAsync();
                                            if (result != null)
                                            {
                                                FehlerSpeichernNachrichtenAnlage = "";
                                                IEnumerable<Models.NachrichtSync> s = JsonConvert.DeserializeObject<List<Models.NachrichtSync>>(result)!;
                                                if (s.ElementAt(0).Fehler.Length == 0)
                                                {
                                                    foreach (Models.NachrichtSync p in s)
                                                    {
                                                        if (p.Ok)
                                                        {
                                                            String sql = " Update  sys_message_anlage set sync = 'T' " +
                                                                         "  WHERE guid = ? ";

                                                            // Unlike the message upload, no timer flag is set
                                                            // here; a changed row only keeps the result true.
                                                            if (mdb!.dbConnection.Execute(sql, p.Guid) > 0)
                                                            {
                                                                bDatenSchreibenNachrichtenAnlage = true;
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    FehlerSpeichernNachrichtenAnlage = s.ElementAt(0).Fehler;
                                                }
                                            }
                                        }
                                        catch (Exception Fehler)
                                        {
                                            LogError(msLog + ".DatenSchreibenNachrichten.Update", Fehler.Message);
                                            FehlerSpeichernNachrichtenAnlage = "Exception Update Nachrichten-Anlage in GarraRio: " + Fehler.Message;
                                            bDatenSchreibenNachrichtenAnlage = false;
                                        }
                                    }
                                    else
                                    {
                                        LogError(msLog + ".DatenSchreibenNachrichten.IsSuccessStatusCode", "ResponseMessage nicht erfolgreich.");
                                        bDatenSchreibenNachrichtenAnlage = false;
                                        FehlerSpeichernNachrichtenAnlage = "Nachrichten-Anlage konnte nicht übermittelt werden.";
                                    }
                                }).Unwrap();

                            }
                            WartenAufSchreibenPushNachrichtAnlage = false;
                        }
                    }
                }
            }
            catch (Exception Fehler)
            {
                LogError(msLog + ".DatenSchreibenNachrichten", Fehler.Message);
                bDatenSchreibenNachrichtenAnlage = false;
                WartenAufSchreibenPushNachrichtAnlage = false;
                FehlerSpeichernNachrichtenAnlage = "Exception Update Nachrichten-Anlage in GarraRio: " + Fehler.Message;
                mbOfflineWgFehler = true;
            }

            return bDatenSchreibenNachrichtenAnlage;
        }

        public async Task<Boolean> DatenSchreibenNotification()
        {
            // Sends the shared Token to /putpushnachricht when TokenSchreiben is set and the
            // server version is ≥ 60003014. On success the token is saved in the settings if it is
            // non-empty and different, and TokenSchreiben is cleared so the upload is not
            // repeated. After a failure the flag stays set for the next call.
            Boolean bDatenSchreibenNotification = true;

            try
            {
                if ((TokenSchreiben == true) & (NullCut.Integer_(benutzerEinstellungen!.VersionWebService.Replace(".", "")) >= 60003014) && (benutzerEinstellungen != null) && (benutzerEinstellungen.Benutzername.Length > 0) & (benutzerEinstellungen.Kennwort.Length > 0) & (benutzerEinstellungen.Server.Length > 0) & (benutzerEinstellungen.Portnummer.Length > 0))
                {
                    if ((getInternet(true)) & (benutzerEinstellungen!.Server.Length > 0))
                    {
                        HttpClient client = getHttpClient();
                        WartenAufSchreibenNotification = true;

                        using (client)
                        {
                            string url = benutzerEinstellungen.Uri() + "/firma/" + benutzerEinstellungen.Firma + "/pnr/" + ((benutzerEinstellungen.Personalnummer.Length > 0) ? (benutzerEinstellungen.Personalnummer) : ("0")) + "/putpushnachricht";

                            string json = JsonConvert.SerializeObject(new Models.PushNachricht { Token = Token });

                            // Plain lambda continuation, so the await covers it. A failed post
                            // rethrows through .Result into the outer catch.
                            await client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).ContinueWith((oHttpResponseMessage) =>
                            {
                                if (oHttpResponseMessage.Result.IsSuccessStatusCode)
                                {
                                    try
                                    {
                                        bDatenSchreibenNotification = true;
                                        // Example: Token "b" and stored "a" means the stored value
                                        // becomes "b" and setBenutzer saves it. An empty Token
                                        // saves nothing, but TokenSchreiben is still cleared.
                                        if ((NullCut.String_(Token).Length > 0) && (!(NullCut.String_(benutzerEinstellungen!.Token)!.Equals(NullCut.String_(Token)))))
                                        {
                                            benutzerEinstellungen!.Token = Token;
                                            mdb!.setBenutzer(benutzerEinstellungen!);
                                        }
                                        TokenSchreiben = false;
                                    }
                                    catch (Exception Fehler)
                                    {
                                        LogError(msLog + ".DatenSchreibenNotification.Update", Fehler.Message);
                                        bDatenSchreibenNotification = false;
                                    }
                                }
                                else
                                {
                                    LogError(msLog + ".DatenSchreibenNotification.1", "ResponseMessage nicht erfolgreich.");
                                    bDatenSchreibenNotification = false;
                                }
                            });
                        }
                        WartenAufSchreibenNotification = false;
                    }
                }
            }
            catch (Exception Fehler)
            {
                LogError(msLog + ".DatenSchreibenNotification.1", Fehler.Message);
                bDatenSchreibenNotification = false;
                WartenAufSchreibenNotification = false;
                mbOfflineWgFehler = true;
            }

            return bDatenSchreibenNotification;
        }

        public async Task<Boolean> DatenSchreibenUrlaubKrank()
        {
            // Uploads the pending rows that GetAnlage(firm, personnel number, false, true) returns
            // to /anlage/{pnr} and sets sync = 'T' in cr_kontakte_dokum for each confirmed guid.
            // With matching t666 settings, every row of the firm and personnel number is marked
            // synced without a request. Results are reported in FehlerSpeichernUrlKrank and
            // WartenAufSchreibenUrlaubKrank.
            Boolean bDatenSchreibenUrlaubKrank = true;

            try
            {
                // Cleared first, so only this call's error text remains.
                FehlerSpeichernUrlKrank = "";
                if ((benutzerEinstellungen != null) && (benutzerEinstellungen.Benutzername.Length > 0) & (benutzerEinstellungen.Kennwort.Length > 0) & (benutzerEinstellungen.Server.Length > 0) & (benutzerEinstellungen.Portnummer.Length > 0))
                {
                    if (t666())
                    {
                        String sql = " Update  cr_kontakte_dokum set sync = 'T'  " +
                                     "  WHERE fa = ? and pnr= ?";
                        mdb!.dbConnection.Execute(sql, benutzerEinstellungen!.Firma, ((benutzerEinstellungen.Personalnummer.Length > 0) ? (benutzerEinstellungen.Personalnummer) : ("0")));
                        bDatenSchreibenUrlaubKrank = true;
                        WartenAufSchreibenUrlaubKrank = false;
                    }
                    else
                    {
                        if (getInternet(true))
                        {
                            Datenbank.DB db = new();
                            // A separate Datenbank.DB instance reads the pending rows, while the
                            // sync updates run on mdb.
                            IEnumerable<Models.Anlage>? posts = db.GetAnlage(benutzerEinstellungen.Firma, benutzerEinstellungen.Personalnummer, false, true);

                            // With nothing pending there is no request, the result stays true and
                            // the busy flag is not touched.
                            if (posts.Count() > 0)
                            {
                                HttpClient client = getHttpClient();

                                using (client)
                                {
                                    string url = benutzerEinstellungen.Uri() + "/firma/" + benutzerEinstellungen.Firma + "/anlage/" + ((benutzerEinstellungen.Personalnummer.Length > 0) ? (benutzerEinstellungen.Personalnummer) : ("0"));

                                    string json = JsonConvert.SerializeObject(posts);

                                    WartenAufSchreibenUrlaubKrank = true;
                                    // Async continuation with Unwrap, so the await covers reading
                                    // the reply and every update, including the failure counter.
                                    await client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).ContinueWith(async (oHttpResponseMessage) =>
                                {
                                string sql = "";
                                if (oHttpResponseMessage.Result.IsSuccessStatusCode)
                                {
                                    try
                                    {
                                        String result = await oHttpResponseMessage.Result.Content.ReadAsStringAsync();
                                        // A null or empty reply body marks every row of the firm
                                        // and personnel number as synced, not only the rows sent.
                                        if ((result != null) && (result.Length > 0))
                                        {
                                            IEnumerable<Models.ZeiterfassungSync>? s = JsonConvert.DeserializeObject<List<Models.ZeiterfassungSync>>(result);
                                            if (s != null)
                                            {
                                                if (s.Count() > 0)
                                                {
                                                    // When the first element's Fehler is empty, each Ok
                                                    // entry marks its own guid synced. Entries without
                                                    // Ok stay pending for the next call.
                                                    if (s.ElementAt(0).Fehler.Length == 0)
                                                    {
                                                        foreach (Models.ZeiterfassungSync p in s)
                                                        {
                                                            if (p.Ok == true)
                                                            {
                                                                sql = " Update  cr_kontakte_dokum set sync = 'T'  WHERE fa = ? and guid= ?";
                                                                mdb!.dbConnection.Execute(sql, benutzerEinstellungen!.Firma, p.Guid);
                                                            }
                                                        }
                                                        bDatenSchreibenUrlaubKrank = true;
                                                        WartenAufSchreibenUrlaubKrank = false;
                                                    }
                                                    else
                                                    {
                                                        LogError(msLog + ".DatenSchreibenUrlaubKrank_Test", "13!");
                                                        bDatenSchreibenUrlaubKrank = false;
                                                        // Error replies leave WartenAufSchreibenUrlaubKrank
                                                        // true, unlike HTTP failures and exceptions, which
                                                        // reset it.
                                                        WartenAufSchreibenUrlaubKrank = true;
                                                        FehlerSpeichernUrlKrank = s.ElementAt(0).Fehler;
                                                    }
                                                }
                                                else
                                                {
                                                    LogError(msLog + ".DatenSchreibenUrlaubKrank", "Anlage konnte nicht übermittelt werden. Fehler DeserializeObject");
                                                    bDatenSchreibenUrlaubKrank = false;
                                                    WartenAufSchreibenUrlaubKrank = true;
                                                    FehlerSpeichernUrlKrank = "Anlage konnte nicht übermittelt werden. Fehler DeserializeObject";
                                                }
                                            }
                                            else
                                            {
                                                LogError(msLog + ".DatenSchreibenUrlaubKrank_Test", "Anlage konnte nicht übermittelt werden. Fehler DeserializeObject posts");
                                                bDatenSchreibenUrlaubKrank = false;
                                                WartenAufSchreibenUrlaubKrank = true;
                                                FehlerSpeichernUrlKrank = "Anlage konnte nicht übermittelt werden. Fehler DeserializeObject posts";
                                            }
                                        }
                                         else
                                        {
                                            LogError(msLog + ".DatenSchreibenUrlaubKrank_Test", "14!");
                                            sql = " Update  cr_kontakte_dokum set sync = 'T'  WHERE fa = ? and pnr= ?";
                                            mdb!.dbConnection.Execute(sql, benutzerEinstellungen!.Firma, ((benutzerEinstellungen.Personalnummer.Length > 0) ? (benutzerEinstellungen.Personalnummer) : ("0")));
                                            bDatenSchreibenUrlaubKrank = true;
                                            WartenAufSchreibenUrlaubKrank = false;
                                        }
                                    }
                                    catch (Exception Fehler)
                                    {
                                        LogError(msLog + ".DatenSchreibenUrlaubKrank.1", Fehler.Message);
                                        bDatenSchreibenUrlaubKrank = false;
                                        WartenAufSchreibenUrlaubKrank = false;
                                        FehlerSpeichernUrlKrank = Fehler.Message;
                                    }
                                }
                                else
                                {
                                    LogError(msLog + ".DatenSchreibenUrlaubKrank.2", "ResponseMessage nicht erfolgreich.");
                                    bDatenSchreibenUrlaubKrank = false;
                                    WartenAufSchreibenUrlaubKrank = false;
                                    FehlerSpeichernUrlKrank = "Anlage konnte nicht übermittelt werden";
                                }

                                if (bDatenSchreibenUrlaubKrank == false)
                                {
                                    // The failure counter lives in shared state, so it carries
                                    // over between calls. Each failed attempt increments it, and
                                    // once it exceeds 5, every row of the firm and personnel
                                    // number is marked synced and the counter resets. Example:
                                    // after five earlier failures the counter is 5; this failure
                                    // makes it 6, which is more than 5, so the rows are marked and
                                    // the counter returns to 0.
                                    FehlerSpeichernUrlKrnkAnzahl++;
                                    if (FehlerSpeichernUrlKrnkAnzahl > 5)
                                    {
                                        sql = " Update  cr_kontakte_dokum set sync = 'T'  WHERE fa = ? and pnr= ?";
                                        mdb!.dbConnection.Execute(sql, benutzerEinstellungen!.Firma, ((benutzerEinstellungen.Personalnummer.Length > 0) ? (benutzerEinstellungen.Personalnummer) : ("0")));
                                        FehlerSpeichernUrlKrnkAnzahl = 0;
                                    }
                                }
                                }).Unwrap();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Fehler)
            {
                LogError(msLog + ".DatenSchreibenUrlaubKrank.3", Fehler.Message);
                bDatenSchreibenUrlaubKrank = false;
                WartenAufSchreibenUrlaubKrank = false;
                FehlerSpeichernUrlKrank = Fehler.Message;
                mbOfflineWgFehler = true;
            }

            return bDatenSchreibenUrlaubKrank;
        }

        public async Task<Boolean> DatenSchreibenZeiterfassung()
        {
            // Uploads every pending time entry from getZeiterfassung with these arguments as one
            // JSON array, and sets sync = true in Neg_ZErf_Imp for each guid the server confirms.
            // WartenAufSchreibenZeit acts as a busy flag: a call made while it is true does
            // nothing and returns true. ZeiterfassungCount holds the number of pending rows, or 0
            // when no rows were read.
            Boolean bDatenSchreibenZeiterfassung = true;

            try
            {
                ZeiterfassungCount = 0;

                if ((WartenAufSchreibenZeit == false) && (benutzerEinstellungen != null) && (benutzerEinstellungen.Benutzername.Length > 0) & (benutzerEinstellungen.Kennwort.Length > 0) & (benutzerEinstellungen.Server.Length > 0) & (benutzerEinstellungen.Portnummer.Length > 0))
                {
                    // Set before any work so an overlapping call skips. Each path below clears it
                    // again, including the catch.
                    WartenAufSchreibenZeit = true;

                    // With matching settings, every row of the firm and personnel number is marked
                    // synced without sending anything.
                    if (t666())
                    {
                        String sql = " Update Neg_ZErf_Imp set sync = true  " +
                                     "  WHERE fa = ? AND pnr = ?";
                        mdb!.dbConnection.Execute(sql, benutzerEinstellungen!.Firma, ((benutzerEinstellungen.Personalnummer.Length > 0) ? (benutzerEinstellungen.Personalnummer) : ("0")));
                        bDatenSchreibenZeiterfassung = true;
                        WartenAufSchreibenZeit = false;
                    }
                    else
                    {
                        if (getInternet(true))
                        {
                            Datenbank.DB db = new();
                            IEnumerable<Models.Zeiterfassung>? posts = db.getZeiterfassung(benutzerEinstellungen.Firma, 0, "", new DateTime(), true, "", false, false);

                            // Counted before the post, so callers can read the number of pending
                            // rows even when the upload fails.
                            ZeiterfassungCount = posts.Count();

                            if (posts.Count() > 0)
                            {
                                HttpClient client = getHttpClient();

                                using (client)
                                {
                                    // The bulk upload uses cost center 0 and the fixed date
                                    // segment 01-01-2000 in its path.
                                    string url = benutzerEinstellungen.Uri() + "/firma/" + benutzerEinstellungen.Firma + "/kostenstelle/0" + "/putzeiterfassung/01-01-2000";

                                    string json = JsonConvert.SerializeObject(posts);
                                    var oTaskHttpResponseMessage = client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
                                    string content_prot = "";
                                    // Async continuation with Unwrap, so the await waits for the
                                    // reply and the updates. The updates run on db, the same
                                    // instance that read the rows.
                                    await oTaskHttpResponseMessage.ContinueWith(async (oHttpResponseMessage) =>
                                    {
                                        if (oHttpResponseMessage.Result.IsSuccessStatusCode)
                                        {
                                            try
                                            {
                                                var result = await oHttpResponseMessage.Result.Content.ReadAsStringAsync();

                                                // content_prot keeps the raw reply so the catch can
                                                // log it together with the JSON that was sent.
                                                content_prot = result;
                                                if ((result != null))
                                                {
                                                    FehlerSpeichernZeiten = "";
                                                    IEnumerable<Models.ZeiterfassungSync> s = JsonConvert.DeserializeObject<List<Models.ZeiterfassungSync>>(result)!;
                                                    // An error text on the first element fails the whole
                                                    // batch and is stored in FehlerSpeichernZeiten; no
                                                    // row is marked.
                                                    if (s.ElementAt(0).Fehler.Length == 0)
                                                    {
                                                        foreach (Models.ZeiterfassungSync p in s)
                                                        {
                                                            if (p.Ok)
                                                            {
                                                                String sql = " Update Neg_ZErf_Imp set sync = true  " +
                                                                             "  WHERE fa = ? and guid= ?";

                                                                db.dbConnection.Execute(sql, benutzerEinstellungen.Firma, p.Guid);
                                                            }
                                                        }

                                                        bDatenSchreibenZeiterfassung = true;
                                                        WartenAufSchreibenZeit = false;
                                                    }
                                                    else
                                                    {
                                                        bDatenSchreibenZeiterfassung = false;
                                                        WartenAufSchreibenZeit = true;
                                                        FehlerSpeichernZeiten = s.ElementAt(0).Fehler;
                                                    }
                                                }
                                                else
                                                {
                                                    bDatenSchreibenZeiterfassung = true;
                                                    WartenAufSchreibenZeit = false;
                                                }
                                            }
                                            catch (Exception Fehler)
                                            {
                                                LogError(msLog + ".DatenSchreibenZeiterfassung.Update", "Fehler:" + Fehler.Message + " ----- Antwort-Server: " + NullCut.String_(content_prot) +  " -----  Json-App:" + NullCut.String_(json));
                                                bDatenSchreibenZeiterfassung = false;
                                                WartenAufSchreibenZeit = false;
                                                mbOfflineWgFehler = true;
                                            }
                                        }
                                        else
                                        {
                                            LogError(msLog + ".DatenSchreibenZeiterfassung.1", "ResponseMessage nicht erfolgreich.");
                                            bDatenSchreibenZeiterfassung = false;
                                            WartenAufSchreibenZeit = false;
                                            mbOfflineWgFehler = true;
                                        }
                                        // Runs after all the branches above, so the busy flag is
                                        // false once the continuation ends, whatever the reply.
                                        WartenAufSchreibenZeit = false;
                                    }).Unwrap();
                                }
                            }
                            else
                                WartenAufSchreibenZeit = false;
                        }
                        else
                            WartenAufSchreibenZeit = false;
                    }
                }
            }
            catch (Exception Fehler)
            {
                LogError(msLog + ".DatenSchreibenZeiterfassung.2", Fehler.Message);
                bDatenSchreibenZeiterfassung = false;
                WartenAufSchreibenZeit = false;
                mbOfflineWgFehler = true;
            }

            return bDatenSchreibenZeiterfassung;
        }

        public async Task<Boolean> DatenSchreibenZeiterfassung(int kst, string datum, Models.Zeiterfassung zerf)
        {
            // Sends a single time entry for cost center kst and the given date. It returns true
            // only when the reply contains an Ok entry whose Guid equals zerf.guid. It shares the
            // WartenAufSchreibenZeit busy flag with the bulk upload, so while either is running
            // this call skips and returns false. With matching t666 settings it returns true
            // without sending.
            String result;
            Boolean bDatenSchreibenZeiterfassung = false;

            try
            {
                if ((WartenAufSchreibenZeit == false) && (benutzerEinstellungen != null) && (benutzerEinstellungen.Benutzername.Length > 0) & (benutzerEinstellungen.Kennwort.Length > 0) & (benutzerEinstellungen.Server.Length > 0) & (benutzerEinstellungen.Portnummer.Length > 0))
                {
                    WartenAufSchreibenZeit = true;

                    if (t666())
                    {
                        bDatenSchreibenZeiterfassung = true;
                        WartenAufSchreibenZeit = false;
                    }
                    else
                    {
                        if (getInternet(true))
                        {
                            HttpClient client = getHttpClient();

                            using (client)
                            {
                                // Dots and slashes in datum are turned into dashes for the path,
                                // e.g. "dd.MM.yyyy" or "dd/MM/yyyy" becomes "dd-MM-yyyy".
                                Uri url = new Uri(benutzerEinstellungen.Uri() + "/firma/" + benutzerEinstellungen.Firma + "/kostenstelle/" + kst.ToString() + "/putzeiterfassung/" + datum.Replace(".", "-").Replace("/", "-"));
                                new Datenbank.DB();

                                List<Models.Zeiterfassung> posts = new List<Models.Zeiterfassung>();
                                posts.Add(zerf);

                                if (posts.Count() > 0)
                                {
                                    bDatenSchreibenZeiterfassung = false;
                                    string json = JsonConvert.SerializeObject(posts);
                                    var oTaskPostAsync = client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
                                    // The post is awaited and its body read before the status is
                                    // checked. ContinueWith then runs on the already finished
                                    // task, and its plain lambda completes inside the await below.
                                    result = await (await oTaskPostAsync).Content.ReadAsStringAsync();

                                    await oTaskPostAsync.ContinueWith((oHttpResponseMessage) =>
                                    {
                                        if (oHttpResponseMessage.Result.IsSuccessStatusCode)
                                        {
                                            // The reply is parsed only for a success status. Any
                                            // Ok entry with a matching guid sets the result, and
                                            // other entries are ignored. Example: [{other guid,
                                            // Ok}, {zerf.guid, Ok}] gives true, while a reply
                                            // holding only {zerf.guid, not Ok} gives false.
                                            IEnumerable<Models.ZeiterfassungSync> s = JsonConvert.DeserializeObject<List<Models.ZeiterfassungSync>>(result)!;
                                            foreach (Models.ZeiterfassungSync si in s)
                                            {
                                                if ((si.Ok == true) & (zerf.guid.Equals(si.Guid)))
                                                    bDatenSchreibenZeiterfassung = true;
                                            }
                                        }
                                        else
                                        {
                                            LogError(msLog + ".DatenSchreibenZeiterfassungMitKst.1", "ResponseMessage nicht erfolgreich.");
                                            bDatenSchreibenZeiterfassung = false;
                                        }
                                        // Cleared inside the continuation for both status
                                        // outcomes. An exception reaches the catch, which clears
                                        // it as well.
                                        WartenAufSchreibenZeit = false;
                                    });
                                }
                                else
                                    WartenAufSchreibenZeit = false;
                            }
                        }
                        else
                            WartenAufSchreibenZeit = false;
                    }
                }
            }
            catch (Exception Fehler)
            {
                bDatenSchreibenZeiterfassung = false;
                LogError(msLog + ".DatenSchreibenZeiterfassungMitKst.2", Fehler.Message);
                WartenAufSchreibenZeit = false;
                mbOfflineWgFehler = true;
            }

            return bDatenSchreibenZeiterfassung;
        }
    }
}

/*
 * Holds the login data and app settings of one user as a row of SQLite table Ben_Einst, keyed by
 * the user name in column f1. Uri combines Server, an optional Portnummer and a fixed service path
 * with the JSON from AnmeldungJson. That JSON packs name, password, IMEI, staff number, app
 * version, platform and module into an Anmelden object. Löschen resets the login fields and part
 * of the settings in place.
 */
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using CaltaRo.Services;
using SQLite;

#pragma warning disable CA1416

namespace CaltaRo.Models
{
    /// <summary>
    /// Model Klasse für die Benutzereinstellungen
    /// </summary>
    [Table("Ben_Einst")]
    internal class BenutzerEinstellungen

    {
        #region Anmeldedaten
        [Column("fa")]
        public string Firma { get; set; } = "";
        /// <summary>
        /// Benutzername is the primary key, so the table holds at most one row per user name.
        /// </summary>
        [Column("f1"), PrimaryKey]
        public string Benutzername { get; set; } = "";
        [Column("pnr")]
        public string Personalnummer { get; set; } = "";
        [Column("pnr_name")]
        public string Personalnummer_Name { get; set; } = "";
        [Column("f2")]
        public string Kennwort { get; set; } = "";
        [Column("server")]
        public string Server { get; set; } = "";
        [Column("portnummer")]
        public string Portnummer { get; set; } = "";
        [Column("imei")]
        public string IMEI { get; set; } = "";

        #endregion Anmeldedaten
        #region Einstellungen
        [Column("vers_web")]
        public string VersionWebService { get; set; } = "";
        [Column("Pnr_gelesen_am")]
        public string ArbeitnehmerGelesenAm { get; set; } = "";
        [Column("nfc_gelesen_am")]
        public string NFCGelesenAm { get; set; } = "";
        [Column("kst_gelesen_am")]
        public string KostenstelleGelesenAm { get; set; } = "";
        [Column("anmeldungerfolgreich")]
        public bool AnmeldungErfolgreich { get; set; }
        [Column("anmeldungerfolgreich_datum")]
        public DateTime AnmeldungErfolgreichdatum { get; set; }
        [Column("neulesen")]
        public bool NeuLesen { get; set; }
        [Column("benutzerrecht_nfc_anlage")]
        public int BenutzerrechtNFCAnlage { get; set; }
        [Column("bcd_blitz")]
        public bool BarcodeQRScannerBlitz { get; set; } = true;
        [Column("bcd")]
        public bool BarcodeQRScanner { get; set; } = true;
        [Column("bcd_ende")]
        public bool ScanEndeErforderlich { get; set; }
        [Column("bcd_nfc")]
        public bool ScanNFC { get; set; }
        [Column("bcd_gps")]
        public bool GPS { get; set; }
        [Column("bcd_kstmodus")]
        public bool KstModus { get; set; }
        [Column("bcd_form_start")]
        public int FormStart { get; set; }
        [Column("bcd_kstmodus_kst")]
        public string KstModusKostenstelle { get; set; } = "";
        [Column("zeit_beenden_auto")]
        public int ZeitBeendenAuto { get; set; }
        [Column("anzeige_ist")]
        public bool AnzeigeIst { get; set; }
        [Column("anzeigearbeitsplan")]
        public bool anzeigearbeitsplan { get; set; } = true;
        [Column("krankfoto")]
        public bool KrankFoto { get; set; }
        [Column("krankzusatz")]
        public bool krankzusatz { get; set; }
        /// <summary>
        /// The ten krkgrund and ten urlgrund slots are separate columns, so an eleventh reason
        /// needs a new property and a new column.
        /// </summary>
        [Column("krkgrund1")]
        public string krkgrund1 { get; set; } = "";
        [Column("krkgrund2")]
        public string krkgrund2 { get; set; } = "";
        [Column("krkgrund3")]
        public string krkgrund3 { get; set; } = "";
        [Column("krkgrund4")]
        public string krkgrund4 { get; set; } = "";
        [Column("krkgrund5")]
        public string krkgrund5 { get; set; } = "";
        [Column("krkgrund6")]
        public string krkgrund6 { get; set; } = "";
        [Column("krkgrund7")]
        public string krkgrund7 { get; set; } = "";
        [Column("krkgrund8")]
        public string krkgrund8 { get; set; } = "";
        [Column("krkgrund9")]
        public string krkgrund9 { get; set; } = "";
        [Column("krkgrund10")]
        public string krkgrund10 { get; set; } = "";
        [Column("urlaubzusatz")]
        public bool urlaubzusatz { get; set; }
        [Column("urlgrund1")]
        public string urlgrund1 { get; set; } = "";
        [Column("urlgrund2")]
        public string urlgrund2 { get; set; } = "";
        [Column("urlgrund3")]
        public string urlgrund3 { get; set; } = "";
        [Column("urlgrund4")]
        public string urlgrund4 { get; set; } = "";
        [Column("urlgrund5")]
        public string urlgrund5 { get; set; } = "";
        [Column("urlgrund6")]
        public string urlgrund6 { get; set; } = "";
        [Column("urlgrund7")]
        public string urlgrund7 { get; set; } = "";
        [Column("urlgrund8")]
        public string urlgrund8 { get; set; } = "";
        [Column("urlgrund9")]
        public string urlgrund9 { get; set; } = "";
        [Column("urlgrund10")]
        public string urlgrund10 { get; set; } = "";
        [Column("monatssummearbeitsplan")]
        public bool MonatssummeArbeitsplan { get; set; }
        [Column("monatszurueckarbeitsplan")]
        public int MonatsZurueckArbeitsplan { get; set; }
        [Column("token")]
        public string Token { get; set; } = "";
        [Column("modul")]
        public string Modul { get; set; } = Deklarationen.ModulGarraRio;
        [Column("silent_modus")]
        public bool SilentModus { get; set; }
        [Column("anzeigepsw")]
        public string AnzeigePsw { get; set; } = "";
        [Column("anzeige_genehmigt")]
        public bool AnzeigeGenehmigt { get; set; }
        /// <summary>
        /// Has no Column attribute, so sqlite-net maps it to a column named nachricht_namean; the
        /// default text is stored unless it is changed.
        /// </summary>
        public string nachricht_namean { get; set; } = "mobile Einstellungen";
        [Column("foto_zoom")]
        public double foto_zoom { get; set; } = 1;
        /// <summary>
        /// Ignore keeps Fehler and the following siMoID out of the table; both exist only on the
        /// loaded object.
        /// </summary>
        [Ignore]
        public string Fehler { get; set; } = "";
        [Ignore]
        public string siMoID { get; set; } = "";
        #endregion Einstellungen
        #region Methoden
        /// <summary>
        /// Gibt die Adresse des Webservice mit den Anmeldedaten zurück
        /// </summary>
        /// <returns></returns>
        public string Uri()
        {
            return "https://" + Server + (Portnummer != null && Portnummer.Length > 0 ? (":" + Portnummer) : "") + "/IxrorioWebCtrl/garrario/" + AnmeldungJson();
        }
        public string UriOhnrAnmeldung()
        {
            // Same host and optional port as Uri, without the service path and the login JSON.
            return "https://" + Server + (Portnummer != null && Portnummer.Length > 0 ? (":" + Portnummer) : "");
        }

        /// <summary>
        /// Löscht die Felder
        /// </summary>
        public void Löschen()
        {
            // Only the fields set here are reset; the krkgrund and urlgrund reasons, foto_zoom,
            // SilentModus, AnzeigePsw and AnmeldungErfolgreichdatum keep their values. The two
            // scanner flags and Modul go back to their property defaults rather than to false or
            // empty.
            Firma = "";
            Benutzername = "";
            Personalnummer = "";
            Personalnummer_Name = "";
            Kennwort = "";
            Server = "";
            Portnummer = "";
            IMEI = "";
            VersionWebService = "";
            AnmeldungErfolgreich = false;
            ArbeitnehmerGelesenAm = "";
            NFCGelesenAm = "";
            KostenstelleGelesenAm = "";
            NeuLesen = false;
            BenutzerrechtNFCAnlage = 0;
            BarcodeQRScannerBlitz = true;
            BarcodeQRScanner = true;
            ScanEndeErforderlich = false;
            Token = "";
            FormStart = 0;
            KstModusKostenstelle = "";
            this.KstModus = false;
            GPS = false;
            ScanNFC = false;
            ZeitBeendenAuto = 0;
            Modul = Deklarationen.ModulGarraRio;
            AnzeigeIst = false;
            AnzeigeGenehmigt = false;
        }

        /// <summary>
        /// Suffix appended to the function name when this class logs an error.
        /// </summary>
        private static string msLog="BenutzerEinstellungen";
        /// <summary>
        /// Zusammenbauen des Strings zum Anmelden
        /// </summary>
        /// <returns></returns>
        public string AnmeldungJson()
        {
            // Stays null if serialization or parseJson throws, and that null is what the caller
            // receives.
            string sJson = null;
            string sSchnittstelle = "";
            try
            {
                // Every platform other than iOS is reported as "Android". If reading DeviceInfo
                // throws, the empty catch leaves the platform text empty and the login JSON is
                // still built.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    sSchnittstelle = "iOS";
                }
                else
                {
                    sSchnittstelle = "Android";
                }

            }
            catch (Exception)
            {

            }
            try
            {
                // An empty or null Modul is replaced with the default module and written back to
                // the property, so the object itself changes, not only the JSON.
                if (Modul == null || Modul.Length == 0)
                    Modul = Deklarationen.ModulGarraRio;
                // The JSON keys are the Anmelden property names: f1 user name, f2 password, f3
                // IMEI, f4 staff number, f5 app version string, f6 platform, f7 module.
                // Formatting.None yields one line without whitespace.
                sJson = JsonConvert.SerializeObject(new Anmelden { f1 = Benutzername, f2 = Kennwort, f3 = IMEI, f4 = Personalnummer, f5 = Microsoft.Maui.ApplicationModel.AppInfo.VersionString, f6 = sSchnittstelle, f7 = Modul }, Newtonsoft.Json.Formatting.None);
                // The serialized text goes through base_.parseJson before Uri appends it to the
                // URL.
                sJson = base_.parseJson(sJson);
            }
            catch (Exception e)
            {
                // The log entry name becomes "AnmeldungJsonBenutzerEinstellungen".
                base_.LogError("AnmeldungJson" + msLog, e.Message);
            }
            return sJson;
        }

        #endregion Methoden
    }
}

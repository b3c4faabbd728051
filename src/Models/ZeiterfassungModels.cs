/*
 * Defines the time-tracking records that the app stores through sqlite-net attributes, plus a
 * display model and a sync result. Zeiterfassung and ZeiterfassungSoll are mapped to named tables,
 * and properties marked [Ignore] hold UI-only state that is never saved. ZeiterfassungArbeitsplan
 * has no table mapping and holds one day's view as fixed 15-slot parallel arrays.
 * ZeiterfassungSync is a plain status record with a flag, a guid and an error text.
 */
using SQLite;
using System;

namespace CaltaRo.Models
{
    /// <summary>
    /// Zeiterfassung-Daten (REST-API Format)
    /// </summary>
    [Table ("Neg_ZErf_Imp")]
    internal class Zeiterfassung
    {
        /// <summary>
        /// Five properties (kst, pnr, datum, guid, fa) carry PrimaryKey and give explicit column
        /// names. Properties without a Column attribute use their own property name as the column
        /// name.
        /// </summary>
        [Column ("kst"), PrimaryKey] public int kst { get; set; } = 0; //Primärschlüssel
        [Column ("pnr"), PrimaryKey] public double pnr { get; set; } = 0; //Primärschlüssel
        /// <summary>
        /// Has no initialiser, so a new record holds DateTime.MinValue here until it is assigned.
        /// </summary>
        [Column ("datum"), PrimaryKey] public DateTime datum { get; set; } //Primärschlüssel
        /// <summary>
        /// The text key fields start as empty strings rather than null on a freshly created
        /// instance.
        /// </summary>
        [Column ("guid"), PrimaryKey] public string guid { get; set; } = ""; //Primärschlüssel (Provisorische Guid im Device)
        [Column ("fa"), PrimaryKey] public string fa { get; set; } = ""; //Primärschlüssel
        public string beginn { get; set; } = "";
        public string ende { get; set; } = "";
        /// <summary>
        /// The break start is a DateTime, while the break itself (pause) and beginn/ende are kept
        /// as text.
        /// </summary>
        public DateTime pause_beginn { get; set; }
        public string pause { get; set; } = "";
        /// <summary>
        /// Numeric fields default to 0, so a record that was never filled reads as zero duration
        /// and zero quantity.
        /// </summary>
        public double dauer { get; set; } = 0;
        public bool korrektur { get; set; }
        public double menge { get; set; } = 0;
        public string symbol { get; set; } = "";
        public string bemerkung { get; set; } = "";
        public string pnr_name { get; set; } = "";
        /// <summary>
        /// Both export and sync (below) start false on a new instance.
        /// </summary>
        public bool export { get; set; } = false;
        public string angelegt_von { get; set; } = "";
        public DateTime angelegt_am { get; set; }
        public string geaendert_von { get; set; } = "";
        public DateTime geaendert_am { get; set; }
        /// <summary>
        /// All four coordinates default to -1 rather than 0. The start position
        /// (latitude/longitude) and the end position (latitude_ende/longitude_ende) are stored as
        /// separate pairs.
        /// </summary>
        public double latitude { get; set; } = -1;
        public double longitude { get; set; } = -1;
        public double latitude_ende { get; set; } = -1;
        public double longitude_ende { get; set; } = -1;
        public bool zeitmanipulation { get; set; }
        public bool sync { get; set; }
        public string programm { get; set; } = "";
        public string rev { get; set; } = "";
        public string grund { get; set; } = "";
        /// <summary>
        /// Five numbered break slots. Each text slot pause1 to pause5 is matched by the DateTime
        /// pause_beginn1 to pause_beginn5 with the same number.
        /// </summary>
        public string pause1 { get; set; } = "";
        public string pause2 { get; set; } = "";
        public string pause3 { get; set; } = "";
        public string pause4 { get; set; } = "";
        public string pause5 { get; set; } = "";
        /// <summary>
        /// Like datum, these have no initialiser and stay DateTime.MinValue until set.
        /// </summary>
        public DateTime pause_beginn1 { get; set; }
        public DateTime pause_beginn2 { get; set; }
        public DateTime pause_beginn3 { get; set; }
        public DateTime pause_beginn4 { get; set; }
        public DateTime pause_beginn5 { get; set; }
        /// <summary>
        /// jahr and asnr are plain ints that default to 0.
        /// </summary>
        public int jahr { get; set; }
        public int asnr { get; set; }
        public bool qr_code { get; set; }
        /// <summary>
        /// QR text for start and end, kept next to the qr_code flag.
        /// </summary>
        public string qrcode_beginn { get; set; } = "";
        public string qrcode_ende { get; set; } = "";

        //Nur für Softwareinterne Zwecke (werden in SQLite aufgrund von [Ignore] nicht gespeichert)
        [Ignore] public string fehler { get; set; } = ""; //Nur interner Gebrauch, Fehlermeldung (für das UI)
        /// <summary>
        /// guid_negsoi is not stored for this type, but ZeiterfassungSoll does store a guid_negsoi
        /// column.
        /// </summary>
        [Ignore] public string guid_negsoi { get; set; } = ""; //Nur intern
        /// <summary>
        /// Starts as White until a colour is assigned.
        /// </summary>
        [Ignore] public Microsoft.Maui.Graphics.Color farbe { get; set; } = Microsoft.Maui.Graphics.Colors.White; //Nur interner Gebrauch, Einreihung in Kachel-Farbe
        /// <summary>
        /// Both display strings stay empty until they are filled.
        /// </summary>
        [Ignore] public string dauer_uhrdarstelung { get; set; } = ""; //Nur interner Gebrauch, für das UI
        [Ignore] public string pause_uhrdarstelung { get; set; } = ""; //Nur interner Gebrauch, für das UI
    }

    /// <summary>
    /// Arbeitsplan-Daten für die Tagesansicht
    /// </summary>
    internal class ZeiterfassungArbeitsplan
    {
        /// <summary>
        /// The rest of this class is not mapped to a table. Most per-entry values are arrays of 15
        /// slots, and index i in one array belongs to index i in the others.
        /// </summary>
        public int kostenstelle { get; set; } = 0;
        public DateTime datum { get; set; }
        /// <summary>
        /// The initialiser fixes the starting length at 15. Assigning another array through the
        /// setter replaces it entirely, which can change the valid index range for this array only.
        /// </summary>
        private string[] beginn_ = { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
        /// <summary>
        /// The getter returns the stored array itself, not a copy, so writing beginn[i] changes
        /// this model in place.
        /// </summary>
        public string[] beginn { get { return beginn_; } set { beginn_ = value; } }
        private string[] ende_ = { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
        public string[] ende { get { return ende_; } set { ende_ = value; } }
        public string pause { get; set; } = "";
        public DateTime pause_beginn { get; set; }
        private string[] dauer_ = { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
        public string[] dauer { get { return dauer_; } set { dauer_ = value; } }
        public bool korrektur { get; set; }
        public double menge { get; set; } = 0;
        public string symbol { get; set; } = "";
        public string pnr_name { get; set; } = "";
        public bool export { get; set; } = false;
        public string angelegt_von { get; set; } = "";
        public DateTime angelegt_am { get; set; }
        public string geaendert_von { get; set; } = "";
        public DateTime geaendert_am { get; set; }
        public double latitude { get; set; } = -1;
        public double longitude { get; set; } = -1;
        public double latitude_ende { get; set; } = -1;
        public double longitude_ende { get; set; } = -1;
        public bool sync { get; set; }
        public string programm { get; set; } = "";
        public string rev { get; set; } = "";
        private string[] kstbez_ = { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
        public string[] kstbez { get { return kstbez_; } set { kstbez_ = value; } }
        /// <summary>
        /// guid, fa and pnr are single strings, not per-slot arrays. pnr here is text, while the
        /// stored records use a double.
        /// </summary>
        public string guid { set; get; } = "";
        public string fa { set; get; } = "";
        public string pnr { set; get; } = "";
        public string monat { set; get; } = "";
        /// <summary>
        /// The day background defaults to Green, and ColorBackgroundTag below defaults to White.
        /// </summary>
        public Microsoft.Maui.Graphics.Color ColorBackground { set; get; } = Microsoft.Maui.Graphics.Colors.Green;
        /// <summary>
        /// All 15 sync colours start Black.
        /// </summary>
        private Microsoft.Maui.Graphics.Color[] ColorSync_ = { Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black };
        public Microsoft.Maui.Graphics.Color[] ColorSync { set { ColorSync_ = value; } get { return ColorSync_; } }
        public bool kstmodus { set; get; }
        public bool monatvisible { set; get; }
        public bool werktag { set; get; }
        /// <summary>
        /// Every slot is labelled "Beginn" by default, so no slot needs its label set before
        /// display.
        /// </summary>
        private string[] beginn_bez_ = { "Beginn", "Beginn", "Beginn", "Beginn", "Beginn", "Beginn", "Beginn", "Beginn", "Beginn", "Beginn", "Beginn", "Beginn", "Beginn", "Beginn", "Beginn" };
        public string[] beginn_bez { get { return beginn_bez_; } set { beginn_bez_ = value; } }
        private string[] pause_gesamt_ = { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
        public string[] pause_gesamt { get { return pause_gesamt_; } set { pause_gesamt_ = value; } }
        /// <summary>
        /// Only slot 0 carries a label ("Soll", and "Ist" in ist_bez below), and the other 14 slots
        /// are empty. A label therefore appears only on the first row unless the array is replaced.
        /// </summary>
        private string[] soll_bez_ = { "Soll", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
        public string[] soll_bez { get { return soll_bez_; } set { soll_bez_ = value; } }
        private string[] ist_bez_ = { "Ist", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
        public string[] ist_bez { get { return ist_bez_; } set { ist_bez_ = value; } }
        public Microsoft.Maui.Graphics.Color ColorBackgroundTag { set; get; } = Microsoft.Maui.Graphics.Colors.White;
        /// <summary>
        /// All soll text colours start Black.
        /// </summary>
        private Microsoft.Maui.Graphics.Color[] ColorTextSoll_ = { Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black, Microsoft.Maui.Graphics.Colors.Black };
        public Microsoft.Maui.Graphics.Color[] ColorTextSoll { set { ColorTextSoll_ = value; } get { return ColorTextSoll_; } }
        /// <summary>
        /// All 15 actual-duration colours start Green.
        /// </summary>
        private Microsoft.Maui.Graphics.Color[] ColorDauerIstSync_ = { Microsoft.Maui.Graphics.Colors.Green, Microsoft.Maui.Graphics.Colors.Green, Microsoft.Maui.Graphics.Colors.Green, Microsoft.Maui.Graphics.Colors.Green, Microsoft.Maui.Graphics.Colors.Green, Microsoft.Maui.Graphics.Colors.Green, Microsoft.Maui.Graphics.Colors.Green, Microsoft.Maui.Graphics.Colors.Green, Microsoft.Maui.Graphics.Colors.Green, Microsoft.Maui.Graphics.Colors.Green, Microsoft.Maui.Graphics.Colors.Green, Microsoft.Maui.Graphics.Colors.Green, Microsoft.Maui.Graphics.Colors.Green, Microsoft.Maui.Graphics.Colors.Green, Microsoft.Maui.Graphics.Colors.Green };
        public Microsoft.Maui.Graphics.Color[] ColorDauerIstSync { set { ColorDauerIstSync_ = value; } get { return ColorDauerIstSync_; } }
        /// <summary>
        /// new bool[15] gives 15 false entries. The zeit and grund_sichtbar flags below start the
        /// same way, so every flag is off until set.
        /// </summary>
        private bool[] kst_ = new bool[15];
        public bool[] kst { get { return kst_; } set { kst_ = value; } }
        private bool[] zeit_ = new bool[15];
        public bool[] zeit { get { return zeit_; } set { zeit_ = value; } }
        /// <summary>
        /// Planned duration text per slot, parallel to dauer.
        /// </summary>
        private string[] dauersoll_ = { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
        public string[] dauersoll { get { return dauersoll_; } set { dauersoll_ = value; } }
        /// <summary>
        /// Per-slot separator text, empty by default.
        /// </summary>
        private string[] bindestrich_ = { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
        public string[] bindestrich { get { return bindestrich_; } set { bindestrich_ = value; } }
        private bool[] grund_sichtbar_ = new bool[15];
        public bool[] grund_sichtbar { get { return grund_sichtbar_; } set { grund_sichtbar_ = value; } }
        /// <summary>
        /// Per-slot reason text, with visibility controlled by grund_sichtbar at the same index.
        /// </summary>
        private string[] grund_ = { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
        public string[] grund { get { return grund_; } set { grund_ = value; } }
    }

    /// <summary>
    /// Soll-Zeiterfassung-Daten (REST-API Format)
    /// </summary>
    [Table ("Neg_ZtI_Zeit_Soll")]
    internal class ZeiterfassungSoll
    {
        /// <summary>
        /// Six properties carry PrimaryKey, in the order pnr, kst, loa, datum, fa, guid. This
        /// differs from Zeiterfassung, which has no loa key.
        /// </summary>
        [Column ("pnr"), PrimaryKey] public double pnr { get; set; } = 0; //Primärschlüssel
        [Column ("kst"), PrimaryKey] public int kst { get; set; } = 0; //Primärschlüssel
        [Column ("loa"), PrimaryKey] public int loa { get; set; } = 0; //Primärschlüssel
        [Column ("datum"), PrimaryKey] public DateTime datum { get; set; } //Primärschlüssel
        [Column ("fa"), PrimaryKey] public string fa { get; set; } = ""; //Primärschlüssel
        [Column ("guid"), PrimaryKey] public string guid { get; set; } = ""; //Primärschlüssel (Provisorische Guid im Device)
        /// <summary>
        /// rev is declared right after the keys here, whereas Zeiterfassung places it near the end.
        /// </summary>
        public string rev { get; set; } = "";
        public string beginn { get; set; } = "";
        public string ende { get; set; } = "";
        /// <summary>
        /// As in Zeiterfassung, the break start is a DateTime and the break length is text.
        /// </summary>
        public DateTime pause_beginn { get; set; }
        public string pause { get; set; } = "";
        public double dauer { get; set; } = 0;
        public bool korrektur { get; set; }
        public double menge { get; set; } = 0;
        /// <summary>
        /// Stored as a column here, unlike the [Ignore] field of the same name in Zeiterfassung.
        /// </summary>
        public string guid_negsoi { get; set; } = "";
        public string symbol { get; set; } = "";
        public bool export { get; set; } = false;
        public string angelegt_von { get; set; } = "";
        public DateTime angelegt_am { get; set; }
        public string geaendert_von { get; set; } = "";
        public DateTime geaendert_am { get; set; }
        /// <summary>
        /// A single cost-centre label per row, where ZeiterfassungArbeitsplan keeps one per slot in
        /// kstbez.
        /// </summary>
        public string kstbez { get; set; } = "";
        public string grund { get; set; } = "";
        /// <summary>
        /// ist and zeit_freigegeben are persisted flags that default to false.
        /// </summary>
        public bool ist { get; set; }
        public bool zeit_freigegeben { get; set; }
        /// <summary>
        /// Second link guid, stored as text, that defaults to an empty string.
        /// </summary>
        public string guid_negzerfzeit { get; set; } = "";

        //Nur für Softwareinterne Zwecke (werden in SQLite aufgrund von [Ignore] nicht gespeichert)
        [Ignore] public string fehler { get; set; } = ""; //Nur interner Gebrauch, Fehlermeldung (für das UI)
        /// <summary>
        /// Not persisted and false on every newly created or loaded instance until code sets it.
        /// </summary>
        [Ignore] public bool ist_gebucht { get; set; } = false;
    }

    /// <summary>
    /// Synchronisation-Daten (REST-API Format)
    /// </summary>
    internal class ZeiterfassungSync
    {
        /// <summary>
        /// Ok starts false, so an instance whose Ok is never set reads as not ok. Guid and Fehler
        /// default to empty strings.
        /// </summary>
        public bool Ok { get; set; } = false;
        public string Guid { get; set; } = "";
        public string Fehler { get; set; } = "";
    }
}

using SQLite;

namespace CaltaRo.Models
{
    /// <summary>
    /// Nachricht (lokale Tabelle sys_message, REST-API Format)
    /// </summary>
    [Table("sys_message")]
    internal class Nachrichten
    {
        /// <summary>
        /// Guid is the only key, so no two messages may share one. New rows need their own Guid
        /// rather than the empty default.
        /// </summary>
        [Column("Guid"), PrimaryKey]
        public string Guid { get; set; } = "";
        /// <summary>
        /// Firma and Personalnummer map to the columns Fa and Pnr. The other properties use their
        /// own names as columns.
        /// </summary>
        [Column("Fa")]
        public string Firma { get; set; } = "";
        [Column("Pnr")]
        public string Personalnummer { get; set; } = "";
        public string Kst { get; set; } = "";
        public string Art { get; set; } = "";
        public string Gelesen { get; set; } = "";
        public string Status { get; set; } = "";
        public string Von_Fa { get; set; } = "";
        /// <summary>
        /// Von_Pnr is an int, while Personalnummer is a string, so sender and recipient numbers
        /// differ in type.
        /// </summary>
        public int Von_Pnr { get; set; }
        public string Geloescht { get; set; } = "";
        public string Angelegt_von { get; set; } = "";
        public DateTime Angelegt_Am { get; set; }
        public DateTime Datum { get; set; }
        public DateTime Datum_Von { get; set; }
        public DateTime Datum_Bis { get; set; }
        public string An_Name { get; set; } = "";
        public string Von_Name { get; set; } = "";
        public string Guid_Von { get; set; } = "";
        public string Bezeichnung { get; set; } = "";
        public string Bemerkung { get; set; } = "";

        //Nur für Softwareinterne Zwecke (werden in SQLite aufgrund von [Ignore] nicht gespeichert)
        [Ignore] public string Fehler { get; set; } = ""; //Fehlermeldung des Servers ("KEINSATZ" = keine Daten)
        [Ignore] public string monat { get; set; } = ""; //Nur für das UI
        [Ignore] public bool monatvisible { get; set; }
        [Ignore] public bool Nachricht { get; set; } = true; //Vorlage: alle Einträge außer "MSG" zeigen die Nachricht-Zeilen
        [Ignore] public bool PushNachricht { get; set; }
        [Ignore] public Microsoft.Maui.Graphics.Color ColorBackground { get; set; } = Microsoft.Maui.Graphics.Colors.White;
        [Ignore] public Microsoft.Maui.Graphics.Color ColorBackgroundTag { get; set; } = Microsoft.Maui.Graphics.Colors.White;
        [Ignore] public string Datum_Von_ { get; set; } = "";
        [Ignore] public string Datum_Bis_ { get; set; } = "";
        [Ignore] public string bindestrich { get; set; } = "";
    }

    /// <summary>
    /// Anlage zu einer Nachricht (lokale Tabelle sys_message_anlage)
    /// </summary>
    [Table("sys_message_anlage")]
    internal class NachrichtenAnlage
    {
        [Column("guid"), PrimaryKey]
        public string guid { get; set; } = "";
        [Column("fa")]
        public string fa { get; set; } = "";
        [Column("pnr")]
        public string pnr { get; set; } = "";
        /// <summary>
        /// A string flag that starts as "F" when the attachment is created, not a bool.
        /// </summary>
        [Column("sync")]
        public string sync { get; set; } = "F";
        /// <summary>
        /// Holds the Guid of the Nachrichten row this attachment belongs to.
        /// </summary>
        [Column("guid_sys_message")]
        public string guid_sys_message { get; set; } = "";
        /// <summary>
        /// Raw bytes, stored as a blob and null until set.
        /// </summary>
        [Column("daten")]
        public byte[] daten { get; set; }
    }

    /// <summary>
    /// Antwort des Servers auf gesendete Nachrichten (REST-API Format)
    /// </summary>
    internal class NachrichtSync
    {
        public bool Ok { get; set; } = false;
        public string Guid { get; set; } = "";
        public string Fehler { get; set; } = "";
    }

    /// <summary>
    /// Token für Push-Nachrichten (REST-API Format)
    /// </summary>
    internal class PushNachricht
    {
        public string Token { get; set; } = "";
    }
}

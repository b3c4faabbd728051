/*
 * Maps one NFC chip per row of the SQLite table mob_nfc, keyed by the chip text in nfc. Fehler is
 * not stored.
 */
using SQLite;

namespace CaltaRo.Models
{
    /// <summary>
    /// NFC-Chip (lokale Tabelle mob_nfc, REST-API Format)
    /// </summary>
    [Table("mob_nfc")]
    internal class NearFieldCommunication
    {
        /// <summary>
        /// nfc is the only key, so saving a second row with the same chip text replaces or clashes
        /// with the first.
        /// </summary>
        [Column("nfc"), PrimaryKey]
        public string nfc { get; set; } = "";
        public string bez { get; set; } = "";
        public string fa { get; set; } = "";
        public int kst { get; set; }
        public string kst_bez { get; set; } = "";
        public double pnr { get; set; }
        public bool gesperrt { get; set; }
        public string angelegt_von { get; set; } = "";
        public DateTime angelegt_am { get; set; }
        public string geaendert_von { get; set; } = "";
        public DateTime geaendert_am { get; set; }
        /// <summary>
        /// sync is a bool here, while the text column sync in sys_message_anlage defaults to "F".
        /// </summary>
        public bool sync { get; set; }
        [Ignore]
        public string Fehler { get; set; } = "";
    }
}

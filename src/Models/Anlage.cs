/*
 * SQLite row type for table cr_kontakte_dokum: one attachment of a contact, linked through
 * guid_kontakte and optionally guid_dokument or guid_nachricht. It carries the binary content, a
 * validity range, creator and editor stamps and a capture position. The text columns start as
 * empty strings, so a new object can be inserted without null checks on them.
 */
using SQLite;

namespace CaltaRo.Models
{
    /// <summary>
    /// Model Klasse für lokales SQLite Kontakte
    /// </summary>
    [Table("cr_kontakte_dokum")]
    internal class Anlage
    {
        [Column("datum_von")]
        public DateTime datum_von { get; set; }
        [Column("datum_bis")]
        public DateTime datum_bis { get; set; }
        [Column("geaendert_am")]
        public DateTime geaendert_am { get; set; }
        [Column("angelegt_am")]
        public DateTime angelegt_am { get; set; }
        [Column("guid")]
        public string guid { get; set; } = "";
        [Column("guid_kontakte")]
        public string guid_kontakte { get; set; } = "";
        [Column("anhang")]
        public string anhang { get; set; } = "";
        [Column("anlage_bez")]
        public string anlage_bez { get; set; } = "";
        [Column("anlage_dat_name")]
        public string anlage_dat_name { get; set; } = "";
        [Column("angelegt_von")]
        public string angelegt_von { get; set; } = "";
        [Column("geaendert_von")]
        public string geaendert_von { get; set; } = "";
        [Column("fa")]
        public string fa { get; set; } = "";
        [Column("pnr")]
        public string pnr { get; set; } = "";
        /// <summary>
        /// Every newly constructed attachment starts with sync set to "F".
        /// </summary>
        [Column("sync")]
        public string sync { get; set; } = "F";
        /// <summary>
        /// Latitude and longitude default to -1 rather than 0, so an attachment saved without a
        /// position keeps -1 in both columns.
        /// </summary>
        [Column("latitude")]
        public double latitude { get; set; } = -1;
        [Column("longitude")]
        public double longitude { get; set; } = -1;
        [Column("bem")]
        public string bem { get; set; } = "";
        /// <summary>
        /// The property grund is stored in the column named formular, so SQL against this table
        /// must use formular.
        /// </summary>
        [Column("formular")]
        public string grund { get; set; } = "";
        [Column("guid_dokument")]
        public string guid_dokument { get; set; } = "";
        [Column("guid_nachricht")]
        public string guid_nachricht { get; set; } = "";
        [Column("angelegt_von_name")]
        public string angelegt_von_name { get; set; } = "";
        /// <summary>
        /// Raw attachment bytes, stored by sqlite-net as a BLOB; the constructor leaves it null.
        /// </summary>
        [Column("anlage")]
        public byte[] anlage { get; set; }





        public Anlage()
        {
        }
    }
}

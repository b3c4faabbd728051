/*
 * SQLite row type for table var_pst: one employee per company (fa) and staff number (pnr), with
 * name, blocked flag and change stamps. Properties without a Column attribute use their own names
 * as column names, and Fehler is kept out of the table.
 */
using SQLite;

namespace CaltaRo.Models
{
    /// <summary>
    ///  Model Klasse für lokale Datenbank
    /// </summary>
    [Table("var_pst")]
    internal class Arbeitnehmer
    {
        [Column("pnr"), PrimaryKey]
        public double Personalnummer { get; set; }
        [Column("fa"), PrimaryKey]
        public string Firma { get; set; } = "";
        public string vorname { get; set; } = "";
        public string nachname { get; set; } = "";
        public bool Gesperrt { get; set; }
        public DateTime Angelegt_am { get; set; }
        public string Angelegt_von { get; set; } = "";
        public string urlans { get; set; } = "";
        public DateTime Geaendert_am { get; set; }
        public string Geaendert_von { get; set; } = "";
        [Ignore]
        public string Fehler { get; set; } = "";
    }
}

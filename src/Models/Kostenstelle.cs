/*
 * Maps two SQLite tables through sqlite-net attributes. Kostenstelle holds one cost centre per
 * row, and KostenstelleArbetnehmer links a personnel number to a cost centre. In both classes fa,
 * kst and (for the link) pnr carry PrimaryKey. Fehler is not stored and only carries the server's
 * message.
 */
using SQLite;

namespace CaltaRo.Models
{
    /// <summary>
    /// Kostenstelle (lokale Tabelle obk_kst, REST-API Format)
    /// </summary>
    [Table("obk_kst")]
    internal class Kostenstelle
    {
        /// <summary>
        /// Defaults to "" rather than null, so a row built in code has a non-null text key before
        /// it is saved.
        /// </summary>
        [Column("fa"), PrimaryKey]
        public string fa { get; set; } = "";
        [Column("kst"), PrimaryKey]
        public int Kst { get; set; }
        [Column("bez")]
        public string bez { get; set; } = "";
        /// <summary>
        /// Gesperrt, Kst_Modus and GarraRio_Scan have no Column attribute, so sqlite-net stores
        /// them under their property names.
        /// </summary>
        public bool Gesperrt { get; set; }
        public int Kst_Modus { get; set; }
        public int GarraRio_Scan { get; set; }
        [Ignore]
        public string Fehler { get; set; } = "";
    }

    /// <summary>
    /// Zuordnung Kostenstelle - Arbeitnehmer (lokale Tabelle kst_pnr, REST-API Format)
    /// </summary>
    [Table("kst_pnr")]
    internal class KostenstelleArbetnehmer
    {
        [Column("fa"), PrimaryKey]
        public string fa { get; set; } = "";
        [Column("kst"), PrimaryKey]
        public int kst { get; set; }
        /// <summary>
        /// pnr is a double, matching Lizenz.Personalnummer and NearFieldCommunication.pnr, so
        /// numbers from these sources compare without conversion.
        /// </summary>
        [Column("pnr"), PrimaryKey]
        public double pnr { get; set; }
        [Ignore]
        public string Fehler { get; set; } = "";
    }
}

/*
 * Maps a row of the SQLite table sys_err, keyed by a string Guid, with a date and three texts.
 */
using SQLite;

namespace CaltaRo.Models;

[Table("sys_err")]
class Fehler
{
    /// <summary>
    /// Without AutoIncrement, each row's Guid must be assigned before insert, and a plain insert
    /// with a duplicate key fails.
    /// </summary>
    [PrimaryKey, Column("Guid")]
    public string Guid { get; set; } = "";

    public DateTime Datum { get; set; }

    public string Txt1 { get; set; } = "";
    public string Txt2 { get; set; } = "";
    public string Txt3 { get; set; } = "";

}

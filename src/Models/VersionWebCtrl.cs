namespace CaltaRo.Models
{
    /// <summary>
    /// Version des Web-Service (REST-API Format); Akt_datum_uhr ist die Serverzeit (de-DE).
    /// </summary>
    internal class VersionWebCtrl
    {
        public string Fehler { get; set; } = "";
        public string Version { get; set; } = "";
        public string version_akt_app { get; set; } = "";
        public string Akt_datum_uhr { get; set; } = "";
    }
}

namespace CaltaRo.Models
{
    /// <summary>
    /// Inhalt eines QR-Codes ("qrcode"-Objekt): Anmeldung (url, port, fa, pnr, f1-f4),
    /// Kostenstelle/Arbeitsschein (kst, revier, jahr, asnr, zeit) oder Mitarbeiterausweis (bez_pnr).
    /// </summary>
    internal class Qrcode
    {
        public string url { get; set; } = "";
        public string port { get; set; } = "";
        public string fa { get; set; } = "";
        public string pnr { get; set; } = "";
        public string f1 { get; set; } = "";
        public string f2 { get; set; } = "";
        public string f3 { get; set; } = "";
        public string f4 { get; set; } = ""; //Modul
        public string jahr { get; set; } = "";
        public string asnr { get; set; } = "";
        public string kst { get; set; } = "";
        public string revier { get; set; } = "";
        public string zeit { get; set; } = "";
        public string bez_pnr { get; set; } = "";
    }
}

/*
 * Holds the server's answer to the licence check as one flat object filled from the REST response.
 * It carries the employee's identity, switches for scanning, GPS and display, and fixed numbered
 * slots for reasons. It has no SQLite attributes, so it is only read from the response and never
 * kept in a local table here.
 */
namespace CaltaRo.Models
{
    /// <summary>
    /// Antwort der Lizenzprüfung (REST-API Format); Fehler "ERFOLGREICH" = Lizenz gültig.
    /// </summary>
    internal class Lizenz
    {
        /// <summary>
        /// The default "" differs from "ERFOLGREICH", so an object the server never filled does not
        /// count as a valid licence.
        /// </summary>
        public string Fehler { get; set; } = "";
        /// <summary>
        /// Personalnummer is a double, like pnr in the kst_pnr and mob_nfc tables.
        /// </summary>
        public double Personalnummer { get; set; }
        public string PersonalnummerName { get; set; } = "";
        public string Firma { get; set; } = "";
        public int BenutzerrechtNFCAnlage { get; set; }
        public bool ScanEndeErforderlich { get; set; }
        public bool ScanNFC { get; set; }
        public bool GPS { get; set; }
        public int FormStart { get; set; }
        public bool KstModus { get; set; }
        public string AnzeigePsw { get; set; } = "";
        public bool KrankFoto { get; set; }
        public bool KrankZusatz { get; set; }
        public bool UrlaubZusatz { get; set; }
        public bool AnzeigeArbeitsplan { get; set; }
        /// <summary>
        /// KrkGrund1 to KrkGrund10 are ten separate properties, not a list, so at most ten entries
        /// arrive. An unused slot stays "".
        /// </summary>
        public string KrkGrund1 { get; set; } = "";
        public string KrkGrund2 { get; set; } = "";
        public string KrkGrund3 { get; set; } = "";
        public string KrkGrund4 { get; set; } = "";
        public string KrkGrund5 { get; set; } = "";
        public string KrkGrund6 { get; set; } = "";
        public string KrkGrund7 { get; set; } = "";
        public string KrkGrund8 { get; set; } = "";
        public string KrkGrund9 { get; set; } = "";
        public string KrkGrund10 { get; set; } = "";
        /// <summary>
        /// UrlGrund1 to UrlGrund10 follow the same ten-slot rule as the KrkGrund properties.
        /// </summary>
        public string UrlGrund1 { get; set; } = "";
        public string UrlGrund2 { get; set; } = "";
        public string UrlGrund3 { get; set; } = "";
        public string UrlGrund4 { get; set; } = "";
        public string UrlGrund5 { get; set; } = "";
        public string UrlGrund6 { get; set; } = "";
        public string UrlGrund7 { get; set; } = "";
        public string UrlGrund8 { get; set; } = "";
        public string UrlGrund9 { get; set; } = "";
        public string UrlGrund10 { get; set; } = "";
        public bool MonatssummeArbeitsplan { get; set; }
        /// <summary>
        /// This is an int count, while MonatssummeArbeitsplan beside it is only a yes/no switch.
        /// </summary>
        public int MonatsZurueckArbeitsplan { get; set; }
        public string nachricht_namean { get; set; } = "";
        public bool AnzeigeIst { get; set; }
        public bool SilentModus { get; set; }
        public bool AnzeigeGenehmigt { get; set; }
        public int ZeitBeendenAuto { get; set; }
    }
}

using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using CaltaRo.Models;

namespace CaltaRo.Services;

/// <summary>
/// Gemeinsame Hilfsfunktionen der App: Protokoll, Datum in Europa, Internet, GPS, neue Guids,
/// Ver- und Entschlüsselung der QR-Codes, E-Mail und URL-Teile.
/// </summary>
public static class base_
{
    private static readonly string msLog = "base_";

    #region Protokoll
    /// <summary>
    /// Schreibt eine Zeile ins Protokoll der App (LogWriter). Mit bToast wird der Fehler zusätzlich
    /// als Toast gezeigt, sofern Deklarationen.gbLogToast gesetzt ist.
    /// </summary>
    public static Task LogError(string sWo, string sMeldung, string sInhalt = "", bool bToast = false)
    {
        try
        {
            string sText = NullCut.String_(sMeldung);
            if (NullCut.String_(sInhalt).Length > 0)
            {
                sText += " " + Deklarationen.ExceptionContent + sInhalt;
            }
            new LogWriter(NullCut.String_(sWo), sText, true);

            if (bToast && Deklarationen.gbLogToast)
            {
                Deklarationen.gIMessage?.ShortAlert(sWo + Deklarationen.LogTag + sMeldung);
            }
        }
        catch (Exception)
        {
            // Ein Fehler beim Protokollieren darf die App nicht stören.
        }
        return Task.CompletedTask;
    }
    #endregion Protokoll

    #region Datum
    private static TimeZoneInfo mtzEuropa = null;

    /// <summary>
    /// Die aktuelle Uhrzeit in Europa (Europe/Berlin), unabhängig von der Zeitzone des Geräts.
    /// </summary>
    public static DateTime DatumEuropa()
    {
        try
        {
            mtzEuropa ??= TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin");
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, mtzEuropa);
        }
        catch (Exception)
        {
            return DateTime.Now;
        }
    }
    #endregion Datum

    #region NullCut
    /// <summary>
    /// Wandelt Werte um; null, leere oder nicht lesbare Werte ergeben "" bzw. 0.
    /// </summary>
    public static class NullCut
    {
        public static string String_(object wert)
        {
            return (wert == null || wert is DBNull) ? "" : (wert.ToString() ?? "");
        }

        public static int Integer_(object wert)
        {
            try
            {
                if (wert is string s)
                {
                    return int.TryParse(s.Trim(), out int i) ? i : Convert.ToInt32(Math.Truncate(Double_(s)));
                }
                return (wert == null || wert is DBNull) ? 0 : Convert.ToInt32(wert);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static double Double_(object wert)
        {
            try
            {
                if (wert is string s)
                {
                    if (double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out double d) ||
                        double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    {
                        return d;
                    }
                    return 0;
                }
                return (wert == null || wert is DBNull) ? 0 : Convert.ToDouble(wert);
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
    #endregion NullCut

    #region Internet
    private static bool mbOfflineProtokolliert = false;

    /// <summary>
    /// true, wenn das Gerät Internet hat (Connectivity). Mit bProtokoll wird der Wechsel nach
    /// Offline einmal ins Protokoll geschrieben.
    /// </summary>
    public static bool getInternet(bool bProtokoll = true)
    {
        bool bInternet = false;
        try
        {
            bInternet = Connectivity.Current.NetworkAccess == NetworkAccess.Internet;
            if (!bInternet && bProtokoll && !mbOfflineProtokolliert)
            {
                LogError(msLog + ".getInternet", "Keine Internetverbindung");
                mbOfflineProtokolliert = true;
            }
            else if (bInternet)
            {
                mbOfflineProtokolliert = false;
            }
        }
        catch (Exception ex)
        {
            LogError(msLog + ".getInternet", ex.Message);
        }
        return bInternet;
    }
    #endregion Internet

    #region GPS
    /// <summary>
    /// Letzte ermittelte Position; -1, solange keine bekannt ist.
    /// </summary>
    public static double Latitude { get; set; } = -1;
    public static double Longitude { get; set; } = -1;

    /// <summary>
    /// Ermittelt die aktuelle Position (Geolocation) und merkt sie in Latitude/Longitude.
    /// </summary>
    public static async Task GetCurrentLocation_()
    {
        try
        {
            Location location = await Geolocation.Default.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10)));
            PositionSetzen(location);
        }
        catch (Exception ex)
        {
            LogError(msLog + ".GetCurrentLocation_", ex.Message);
        }
    }

    /// <summary>
    /// Übernimmt die zuletzt bekannte Position des Geräts in Latitude/Longitude.
    /// </summary>
    public static async Task GetLastKnownLocationAsync_()
    {
        try
        {
            Location location = await Geolocation.Default.GetLastKnownLocationAsync();
            PositionSetzen(location);
        }
        catch (Exception ex)
        {
            LogError(msLog + ".GetLastKnownLocationAsync_", ex.Message);
        }
    }

    // Nur Positionen innerhalb der Genauigkeit (Deklarationen.GpsGenauigkeit, Meter) werden übernommen.
    private static void PositionSetzen(Location location)
    {
        if (location != null && (location.Accuracy == null || location.Accuracy <= Deklarationen.GpsGenauigkeit))
        {
            Latitude = location.Latitude;
            Longitude = location.Longitude;
        }
    }
    #endregion GPS

    /// <summary>
    /// Bei jedem Lesen eine neue Guid für neue Datensätze.
    /// </summary>
    public static string guid
    {
        get { return Guid.NewGuid().ToString(); }
    }

    #region QR-Code
    // Fester Schlüssel der App für ihre QR-Codes (AES, Text als Base64).
    private static readonly byte[] mabSchluessel = SHA256.HashData(Encoding.UTF8.GetBytes("CaltaRo.GarraRio.QRCode.Schluessel"));
    private static readonly byte[] mabIV = SHA256.HashData(Encoding.UTF8.GetBytes("CaltaRo.GarraRio.QRCode.IV"))[..16];

    /// <summary>
    /// Ver- (bVerschluesseln = true) oder entschlüsselt (false) den Text eines QR-Codes.
    /// Bei einem Fehler wird "" zurückgegeben.
    /// </summary>
    public static string Verentschlüsseln(string sText, bool bVerschluesseln)
    {
        string sErgebnis = "";
        try
        {
            using Aes aes = Aes.Create();
            aes.Key = mabSchluessel;
            if (bVerschluesseln)
            {
                sErgebnis = Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(NullCut.String_(sText)), mabIV));
            }
            else
            {
                sErgebnis = Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(NullCut.String_(sText).Trim()), mabIV));
            }
        }
        catch (Exception ex)
        {
            LogError(msLog + ".Verentschlüsseln", ex.Message);
        }
        return sErgebnis;
    }
    #endregion QR-Code

    /// <summary>
    /// Übergibt eine E-Mail an die Mail-App des Geräts. Mit bBenutzerdaten werden die Anmeldedaten
    /// (ohne Kennwort) angehängt, sInhalt folgt am Ende. Gibt "" zurück oder den Fehlertext.
    /// </summary>
    internal static string EmailSendenAsync(string sBetreff, string sText, WebApi webApi, bool bBenutzerdaten, string sInhalt)
    {
        string sFehler = "";
        try
        {
            StringBuilder sbText = new StringBuilder(NullCut.String_(sText));
            if (bBenutzerdaten && webApi != null && webApi.benutzerEinstellungen != null)
            {
                sbText.Append("\n\nFirma: " + webApi.benutzerEinstellungen.Firma);
                sbText.Append("\nBenutzer: " + webApi.benutzerEinstellungen.Benutzername);
                sbText.Append("\nPersonalnummer: " + webApi.benutzerEinstellungen.Personalnummer + " " + webApi.benutzerEinstellungen.Personalnummer_Name);
                sbText.Append("\nServer: " + webApi.benutzerEinstellungen.Server + ":" + webApi.benutzerEinstellungen.Portnummer);
            }
            if (NullCut.String_(sInhalt).Length > 0)
            {
                sbText.Append("\n\n" + sInhalt);
            }

            Task tMail = Email.Default.ComposeAsync(new EmailMessage { Subject = NullCut.String_(sBetreff), Body = sbText.ToString() });
            if (tMail.IsFaulted)
            {
                sFehler = tMail.Exception?.InnerException?.Message ?? "E-Mail konnte nicht erstellt werden.";
            }
            else
            {
                tMail.ContinueWith(t => LogError(msLog + ".EmailSendenAsync", t.Exception?.InnerException?.Message ?? ""), TaskContinuationOptions.OnlyOnFaulted);
            }
        }
        catch (Exception ex)
        {
            sFehler = ex.Message;
            LogError(msLog + ".EmailSendenAsync", ex.Message);
        }
        return sFehler;
    }

    /// <summary>
    /// Macht einen Text (JSON, Datum) als ein Abschnitt eines URL-Pfads verwendbar.
    /// </summary>
    public static string parseJson(string sJson)
    {
        return Uri.EscapeDataString(NullCut.String_(sJson));
    }

    #region Bestätigung
    private static CancellationTokenSource mctsBestaetigung = new CancellationTokenSource();

    /// <summary>
    /// Eine laufende Bestätigung wird abgelehnt (App geht in den Ruhezustand).
    /// </summary>
    public static void CancellationRequested()
    {
        CancellationTokenSource cts = Interlocked.Exchange(ref mctsBestaetigung, new CancellationTokenSource());
        cts.Cancel();
        cts.Dispose();
    }
    #endregion Bestätigung

    /// <summary>
    /// Service-ID des Testgeräts: dort simuliert der Scan-Knopf im Kostenstellen-Modus einen NFC-Chip.
    /// </summary>
    public static string siMoID_ZalrobexWeb { get; } = "ZalrobexWeb";
}

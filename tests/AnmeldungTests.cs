/*
 * Drives the app from its welcome page to the QR scanner and checks the alerts and the stored
 * settings. It holds either a licence QR code or unreadable text before the camera.
 * ScanSeiteOeffnen is the shared path: it waits for MainPage, taps Anmelden and returns the
 * ScanPage. Each test starts its own AppLauf run and disposes it. The camera picture is cleared in
 * a finally block so it cannot reach the next test.
 */
using Android;
using Camera.MAUI;
using CaltaRo.Models;
using CaltaRo.Services;

namespace CaltaRo.Tests;

/// <summary>Jobs 2 and 3: registering by licence QR code, and the licence gate. The stand-in refuses every licence.</summary>
public class AnmeldungTests
{
    /// <summary>
    /// The first test expects this text at the end of the alert, after "Fehler:"; the start-up test
    /// expects it as the whole message.
    /// </summary>
    const string Ablehnung = "Lizenz abgelehnt: Für Firma 1 liegt keine gültige Lizenz vor.";

    static async Task<ScanPage> ScanSeiteOeffnen()
    {
        await AppLauf.Warten(() => AppLauf.Seite is MainPage, was: "Willkommensseite");
        await Phone.Tap("Anmelden");
        await AppLauf.Warten(() => AppLauf.Seite is ScanPage, was: "ScanPage");
        return (ScanPage)await Phone.OnUi(() => AppLauf.Seite);
    }

    [Fact]
    public async Task Lizenz_QR_Code_speichert_die_Einstellungen_liest_die_Version_und_zeigt_die_Ablehnung()
    {
        await using var lauf = await AppLauf.Starten();
        await ScanSeiteOeffnen();

        // The licence JSON names localhost and this run's port, so the registration talks to the
        // web service of this run. It goes through base_.Verentschlüsseln before it is drawn as a
        // QR code.
        CameraView.PictureBeforeLens = lauf.QrBild(base_.Verentschlüsseln(
            $"{{\"qrcode\":{{\"url\":\"localhost\",\"port\":\"{lauf.Port}\",\"fa\":\"1\",\"pnr\":\"4711\",\"f1\":\"m.muster\",\"f2\":\"geheim\",\"f3\":\"352099001761481\",\"f4\":\"402\"}}}}", true));
        try
        {
            var alert = await Phone.WaitForAlert(20000);
            Assert.Equal("Anmeldung", alert.Title);
            Assert.EndsWith("Fehler:" + Ablehnung, alert.Message);
            Phone.Answer("OK");
        }
        finally { CameraView.PictureBeforeLens = null; }

        // The licence is refused, yet the code's settings and the web-service version are kept in
        // the database, and the login stays marked as not successful.
        var ben = new Datenbank.DB().GetBenutzer("m.muster");
        Assert.Equal(("1", "4711", "localhost", lauf.Port.ToString(), "402"), (ben.Firma, ben.Personalnummer, ben.Server, ben.Portnummer, ben.Modul));
        Assert.Equal("6.0003.107", ben.VersionWebService);
        Assert.False(ben.AnmeldungErfolgreich);
    }

    [Fact]
    public async Task Unlesbarer_QR_Code_sagt_dass_er_nicht_erkannt_wurde()
    {
        await using var lauf = await AppLauf.Starten();
        await ScanSeiteOeffnen();

        CameraView.PictureBeforeLens = lauf.QrBild("kein Lizenzcode");
        try
        {
            var alert = await Phone.WaitForAlert(20000);
            Assert.Equal("QR-Code wurde nicht erkannt.", alert.Message);
            Phone.Answer("OK");
        }
        finally { CameraView.PictureBeforeLens = null; }
        Assert.Null(new Datenbank.DB().GetBenutzer(""));
    }

    [Fact]
    public async Task Gespeicherte_Einstellungen_enden_beim_Start_in_der_Lizenzmeldung_und_Beenden_schliesst_die_App()
    {
        await using var lauf = await AppLauf.Starten("405", lizenzGeprueft: false);

        var alert = await Phone.WaitForAlert(20000);
        Assert.Equal(new[] { "Beenden", "Einstellungen" }, alert.Buttons);
        Assert.Equal(Ablehnung, alert.Message);
        Assert.False(new Datenbank.DB().GetBenutzer("").AnmeldungErfolgreich);

        Phone.Answer("Beenden");
        await Phone.Ended.WaitAsync(TimeSpan.FromSeconds(10));
    }
}

/*
 * Opens the info page from a run behind the licence check with module 402. It checks what the page
 * shows, the privacy link, registering again by QR code, and sending, showing and deleting the app
 * log. InfoOeffnen waits for ItemsPage before it opens the menu. Alert waits for one dialog,
 * answers OK and returns the message. The log tests first write an error with base_.LogError, so
 * the log has text to find.
 */
using Android;
using Camera.MAUI;
using CaltaRo.Models;
using CaltaRo.Services;
using CaltaRo.Views;

namespace CaltaRo.Tests;

/// <summary>Jobs 21 and 22: the info page (menu "Info") and the app's log (AboutPage, FehlerPage).</summary>
public class InfoTests
{
    /// <summary>
    /// Stores the web-service version that the info page is expected to show.
    /// </summary>
    static Task<AppLauf> Starten() => AppLauf.Starten("402", ben => ben.VersionWebService = "6.0003.107");

    static async Task InfoOeffnen()
    {
        await AppLauf.Warten(() => AppLauf.Seite is ItemsPage, was: "ItemsPage");
        await Phone.OpenMenu("Info");
        await AppLauf.Warten(() => AppLauf.Seite is AboutPage, was: "Info");
    }

    static async Task<string> Alert()
    {
        var alert = await Phone.WaitForAlert();
        Phone.Answer("OK");
        return alert.Message;
    }

    [Fact]
    public async Task Info_zeigt_die_gespeicherten_Einstellungen_und_Datenschutz_oeffnet_den_Browser()
    {
        await using var lauf = await Starten();
        await InfoOeffnen();

        // Each expected value is wrapped in newlines, so it has to fill a whole line of the screen
        // text, not just part of one.
        string bildschirm = await Phone.OnUi(Phone.ShowScreen);
        var ben = new Datenbank.DB().GetBenutzer("");
        // The login date is read back from the database and formatted to the minute, as the page
        // shows it.
        foreach (string wert in new[] { "1.0", "GarraRio", ben.AnmeldungErfolgreichdatum.ToString("dd.MM.yyyy HH:mm"), "4711 Max Muster", "352099001761481",
                                        "m.muster", "6.0003.107", "https://localhost:" + lauf.Port })
            Assert.Contains("\n" + wert + "\n", bildschirm);

        await Phone.Tap("Datenschutz");
        await AppLauf.Warten(() => Phone.OpenedUris.Count > 0, was: "Browser");
        Assert.Equal("https://www.vendor.example/datenschutzerklaerung-apps/", Phone.OpenedUris[0].ToString());
    }

    [Fact]
    public async Task Info_erscheint_nach_der_Anmeldung_per_QR_Code_wieder()
    {
        await using var lauf = await Starten();
        await InfoOeffnen();

        await Phone.Tap("Mit QR-Code anmelden");
        await AppLauf.Warten(() => AppLauf.Seite is ScanPage, was: "ScanPage");
        CameraView.PictureBeforeLens = lauf.QrBild(base_.Verentschlüsseln(
            $"{{\"qrcode\":{{\"url\":\"localhost\",\"port\":\"{lauf.Port}\",\"fa\":\"1\",\"pnr\":\"4711\",\"f1\":\"m.muster\",\"f2\":\"geheim\",\"f3\":\"352099001761481\",\"f4\":\"402\"}}}}", true));
        // Only the start of the registration alert is fixed; the rest depends on the licence
        // answer.
        try { Assert.StartsWith("Bei der Anmeldung", await Alert()); }
        finally { CameraView.PictureBeforeLens = null; }

        // The ScanPage closes itself; the info page appears again (its XAML is loaded anew).
        await AppLauf.Warten(() => AppLauf.Seite is AboutPage, was: "Info nach der ScanPage");
        // The page reloading after the ScanPage closed must not have crashed the app.
        Assert.Null(Phone.Crash);
        Assert.Contains("[Protokoll anzeigen]", await Phone.OnUi(Phone.ShowScreen));
    }

    [Fact]
    public async Task Protokoll_senden_gibt_das_Protokoll_der_Mail_App_offline_nicht()
    {
        await using var lauf = await Starten();
        await base_.LogError("InfoTests", "Testfehler 4711");
        await InfoOeffnen();

        await Phone.Tap("Protokoll senden");
        Assert.Equal("Protokoll wurde erfolgreich gesendet.", await Alert());
        Assert.Equal("Protokoll", Phone.Mails.Single().Subject);
        Assert.Contains("Testfehler 4711", Phone.Mails[0].Body);

        // With Internet off, the app refuses to send, and the mail list still holds only the
        // earlier mail.
        Phone.Internet = false;
        await Phone.Tap("Protokoll senden");
        Assert.Equal("Bitte überprüfen sie ihr Internetstatus.", await Alert());
        Assert.Single(Phone.Mails);
    }

    [Fact]
    public async Task Protokoll_anzeigen_nur_mit_dem_Tagespasswort_und_loeschen()
    {
        await using var lauf = await Starten();
        await base_.LogError("InfoTests", "Testfehler 4711");
        await InfoOeffnen();

        // The answer is queued before the tap. Tomorrow's day and month as ddMM is wrong, so this
        // tap does not open the log, while the second tap uses today's value.
        Phone.Answer(base_.DatumEuropa().AddDays(1).ToString("ddMM"));
        await Phone.Tap("Protokoll anzeigen");
        Phone.Answer(base_.DatumEuropa().ToString("ddMM"));
        await Phone.Tap("Protokoll anzeigen");
        await AppLauf.Warten(() => AppLauf.Seite is FehlerPage, was: "Protokollseite");
        // Two pages on the stack means the log page was pushed once, on top of the info page; the
        // wrong password pushed nothing.
        Assert.Equal(2, await Phone.OnUi(() => Shell.Current.Navigation.NavigationStack.Count));
        Assert.Contains("Testfehler 4711", await Phone.OnUi(Phone.ShowScreen));

        await Phone.Tap("Protokoll löschen");
        Assert.DoesNotContain("Testfehler", await Phone.OnUi(Phone.ShowScreen));
        // Deleting empties the stored log itself: a fresh LogWriter reads an empty string.
        Assert.Equal("", new LogWriter("", "", false).LogRead());
    }
}

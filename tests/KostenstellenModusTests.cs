/*
 * Runs the app with module 405 as a cost-centre terminal and uses it as a person would. It chooses
 * a cost centre, holds badge QR codes before the camera or NFC tags to the phone, and answers
 * dialogs. It then checks both the terminal's list and the times that reach the web service. Badge
 * codes are JSON passed through base_.Verentschlüsseln, drawn as a PNG, and set as
 * CameraView.PictureBeforeLens by VorDieKamera. Waits go through AppLauf.Warten, and service data
 * is read through Daten.Lesen as copies. Each camera picture is cleared in a finally block.
 */
using Android;
using Camera.MAUI;
using CaltaRo.Models;
using CaltaRo.Services;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace CaltaRo.Tests;

/// <summary>Module 405, the cost-centre terminal (KstModus, MCKostenstelle, KstModusAuswahl): jobs 10 to 14.</summary>
public class KostenstellenModusTests
{
    // With this web-service version the terminal checks the cost-centre assignments (from 60003056).
    const string Version = "6.0003.107";

    /// <summary>
    /// Null whenever another page is on top; the waits use this to tell when the terminal is back.
    /// </summary>
    static KstModus Terminal => AppLauf.Seite as KstModus;

    /// <summary>
    /// Empty while the terminal is not shown or its list has no items yet.
    /// </summary>
    static IEnumerable<Zeiterfassung> Zeilen() =>
        Terminal?.FindByName<ListView>("ListViewKstModus").ItemsSource as IEnumerable<Zeiterfassung> ?? [];

    /// <summary>An employee's badge QR code as the company prints it (encrypted {"qrcode":{fa,pnr,bez_pnr}}).</summary>
    static string Ausweis(string fa, string pnr, string name) =>
        base_.Verentschlüsseln("{\"qrcode\":{\"fa\":\"" + fa + "\",\"pnr\":\"" + pnr + "\",\"bez_pnr\":\"" + name + "\"}}", true);

    /// <summary>Holds the QR code before the camera; it is taken away first and the terminal's 5-second scan lock is waited out.</summary>
    static async Task VorDieKamera(string text)
    {
        // The picture is cleared and 5.5 s pass, beyond the 5-second scan lock, so even the same
        // badge is read again as a new scan.
        CameraView.PictureBeforeLens = null;
        await Task.Delay(5500);
        // Draws a 400 by 400 QR code with margin 2 as BGRA pixels. These are copied straight into
        // a bitmap of the same size and colour type.
        var pixel = new ZXing.BarcodeWriterPixelData
        {
            Format = ZXing.BarcodeFormat.QR_CODE,
            Options = new ZXing.Common.EncodingOptions { Width = 400, Height = 400, Margin = 2 },
        }.Write(text);
        using var bild = new SKBitmap(new SKImageInfo(pixel.Width, pixel.Height, SKColorType.Bgra8888));
        System.Runtime.InteropServices.Marshal.Copy(pixel.Pixels, 0, bild.GetPixels(), pixel.Pixels.Length);
        // Each picture gets its own file, so the path changes even when the text does not.
        string pfad = Path.Combine(Path.GetTempPath(), "caltaro-qr-" + Guid.NewGuid() + ".png");
        using (var datei = File.Create(pfad))
            bild.Encode(datei, SKEncodedImageFormat.Png, 100);
        CameraView.PictureBeforeLens = pfad;
    }

    /// <summary>
    /// Waits up to 15 s for the next alert, checks its message, answers it and returns it so
    /// callers can check the title.
    /// </summary>
    static async Task<Phone.Alert> Dialog(string meldung, string antwort)
    {
        var dialog = await Phone.WaitForAlert(15000);
        Assert.Equal(meldung, dialog.Message);
        Phone.Answer(antwort);
        return dialog;
    }

    /// <summary>
    /// Opens the selection with the cmdkst button and waits until the server's list contains the
    /// name. It then taps it and waits for the terminal to return.
    /// </summary>
    static async Task KostenstelleWaehlen(string bez)
    {
        await AppLauf.Warten(() => Terminal != null, was: "KstModus");
        await Phone.OnUi(() => Terminal.FindByName<Button>("cmdkst").SendClicked());
        await AppLauf.Warten(() => AppLauf.Seite is MCKostenstelle seite
            && seite.FindByName<ListView>("MyListView").ItemsSource is IEnumerable<Kostenstelle> liste && liste.Any(k => k.bez == bez), was: "Kostenstelle " + bez);
        await Phone.Tap(bez);
        await AppLauf.Warten(() => Terminal != null, was: "KstModus nach der Auswahl");
    }

    /// <summary>The assignments of the cost centre that KstModus reads when it appears.</summary>
    static Task ZuordnungenGelesen(int kst, int pnr) =>
        AppLauf.Warten(() => new Datenbank.DB().getKostenstelleArbeitnehmer("1", kst, pnr) != null, was: $"Zuordnung {pnr} zu {kst}");

    /// <summary>
    /// Times the service received for one personnel number; the number is compared as a double.
    /// DeepClone gives the test copies, not the service's own objects.
    /// </summary>
    static JObject[] Gesendet(AppLauf lauf, double pnr) =>
        lauf.Daten.Lesen(d => d.Zeiterfassungen.Where(z => (double)z["pnr"] == pnr).Select(z => (JObject)z.DeepClone()).ToArray());

    [Fact]
    public async Task Kostenstelle_aus_der_Liste_des_Servers_wird_am_Terminal_gezeigt_und_behalten()
    {
        // Module 405 with no stored cost centre.
        await using var lauf = await AppLauf.Starten("405");
        await AppLauf.Warten(() => Terminal != null, was: "KstModus");

        await Phone.OnUi(() => Terminal.FindByName<Button>("cmdkst").SendClicked());
        IEnumerable<Kostenstelle> Liste() => (AppLauf.Seite as MCKostenstelle)?.FindByName<ListView>("MyListView").ItemsSource as IEnumerable<Kostenstelle> ?? [];
        await AppLauf.Warten(() => Liste().Any(), was: "Kostenstellen vom Server");
        var kstAuswahl = AppLauf.Seite;
        // The server's example data has these two cost centres, shown as number and name.
        Assert.Equal(new[] { "100 Verwaltung", "200 Baustelle Nord" }, await Phone.OnUi(() => Liste().Select(k => k.Kst + " " + k.bez).ToArray()));
        await Phone.Tap("Baustelle Nord");
        // The button shows number, two spaces, name.
        await AppLauf.Warten(() => Terminal?.FindByName<Button>("cmdkst").Text == "200  Baustelle Nord", was: "gewählte Kostenstelle");

        // The terminal started without a cost centre: the camera found then reads a badge now.
        try
        {
            // The assignment of 4712 to 200 has to be in the database before the scan, because the
            // terminal checks assignments.
            await ZuordnungenGelesen(200, 4712);
            // Counting the played sounds before the scan lets the later wait notice a new sound
            // only.
            int toene = Plugin.Maui.Audio.AudioManager.Played.Count;
            await Phone.Tap("Kamera einschalten");
            await VorDieKamera(Ausweis("1", "4712", "Erika Musterfrau"));
            await Dialog("Zeit wurde erfasst!", "OK");
            // Times are sent in the background, so this allows 20 s for the time to reach the
            // service.
            await AppLauf.Warten(() => Gesendet(lauf, 4712).Any(z => (int)z["kst"] == 200), 20, "Zeit von 4712 auf 200 beim Server");
            await AppLauf.Warten(() => Plugin.Maui.Audio.AudioManager.Played.Count > toene, was: "Scannerton");
        }
        finally { CameraView.PictureBeforeLens = null; }

        // Leaving for the info page and opening the terminal again shows that 200 is stored in the
        // settings and is shown again.
        await Phone.OpenMenu("Info");
        await AppLauf.Warten(() => AppLauf.Seite is AboutPage, was: "Info");
        Assert.Equal("200", new Datenbank.DB().GetBenutzer("").KstModusKostenstelle);
        await Phone.OpenMenu("Kostenstellenmodus");
        await AppLauf.Warten(() => Terminal?.FindByName<Button>("cmdkst").Text == "200  Baustelle Nord", was: "Kostenstelle beim erneuten Öffnen");

        // The closed selection page no longer follows the network.
        Phone.Internet = false;
        // With Internet off, the terminal's title gains the offline suffix. The selection page
        // left earlier keeps its plain title, because it no longer follows the network.
        await AppLauf.Warten(() => Terminal.Title.EndsWith(Deklarationen.GarraRio_Offline), was: "Terminal offline");
        Assert.Equal("Kostenstellenauswahl", await Phone.OnUi(() => kstAuswahl.Title));
        Phone.Internet = true;
    }

    [Fact]
    public async Task NFC_Ausweis_startet_die_Zeit_oeffnet_beim_zweiten_Mal_die_Auswahl_und_weist_Nichtzugeordnete_ab()
    {
        // NFC on, QR scanner off, and the version with which the terminal checks assignments.
        await using var lauf = await AppLauf.Starten("405", ben => { ben.ScanNFC = true; ben.BarcodeQRScanner = false; ben.VersionWebService = Version; });
        // Adds a tag for 4712, whom no assignment to cost centre 100 covers. Lesen is used only to
        // reach the data; its returned 0 is unused.
        lauf.Daten.Lesen(d =>
        {
            d.NFC.Add(JObject.FromObject(new { nfc = "04-A1-B2-C3-D4-E5-48", bez = "Ausweis Erika Musterfrau", fa = "1", kst = 0, kst_bez = "", pnr = 4712, gesperrt = false, sync = true }));
            return 0;
        });
        await AppLauf.Warten(() => Terminal != null, was: "KstModus");
        // What a passed licence check reads after it (WebApi.Login): the web-service version, then the NFC tags and cost centres.
        Assert.True(await Phone.OnUi(() => Deklarationen.webApi.DatenLesenVersion()));
        await KostenstelleWaehlen("Verwaltung");
        await ZuordnungenGelesen(100, 4711);
        // The first toolbar item names the current scan mode.
        Assert.Equal("NFC", await Phone.OnUi(() => Terminal.ToolbarItems[0].Text));

        // A tag id that matches no known tag only produces a toast.
        await Phone.HoldTag(Convert.FromHexString("04A1B2C3D4E5FF"));
        await AppLauf.Warten(() => Phone.Toasts.Contains("Es konnte kein gültiger NFC gefunden werden."), was: "unbekannter Chip");

        // This tag starts a running time for 4711 on cost centre 100, with an empty end.
        await Phone.HoldTag(Convert.FromHexString("04A1B2C3D4E547"));
        await AppLauf.Warten(() => Zeilen().Any(z => z.pnr == 4711 && z.kst == 100 && z.ende == ""), was: "Zeit von 4711 auf 100");
        await AppLauf.Warten(() => Gesendet(lauf, 4711).Any(), 20, "Zeit beim Server");
        var zeit = Gesendet(lauf, 4711).Single();
        Assert.Equal(100, (int)zeit["kst"]);
        // The time sent carries 405, the module this run started with, as programm.
        Assert.Equal("405", (string)zeit["programm"]);

        await Task.Delay(3500);
        // After 3.5 s the same tag opens KstModusAuswahl for the running time.
        await Phone.HoldTag(Convert.FromHexString("04A1B2C3D4E547"));
        await AppLauf.Warten(() => AppLauf.Seite is KstModusAuswahl, was: "KstModusAuswahl");
        Assert.Contains("Ausweis Max Mustermann", await Phone.OnUi(Phone.ShowScreen));
        var auswahl = AppLauf.Seite;
        await Phone.Back();
        await AppLauf.Warten(() => Terminal != null, was: "zurück am Terminal");
        // The closed selection stops counting the running duration.
        await Task.Delay(1500);
        // lblEnde is read twice, 2 s apart, after the page was closed; equal texts show its
        // duration no longer advances.
        string dauer = await Phone.OnUi(() => auswahl.FindByName<Label>("lblEnde").Text);
        await Task.Delay(2000);
        Assert.Equal(dauer, await Phone.OnUi(() => auswahl.FindByName<Label>("lblEnde").Text));

        // The tag seeded above belongs to 4712, who is not assigned to cost centre 100, so a toast
        // refuses it and no row appears.
        await Phone.HoldTag(Convert.FromHexString("04A1B2C3D4E548"));
        await AppLauf.Warten(() => Phone.Toasts.Contains("Arbeitnehmer 4712 ist nicht in der GarraRio Kostenstellensteuerung zugeordnet"), was: "Abweisung");
        Assert.DoesNotContain(Zeilen(), z => z.pnr == 4712);
    }

    [Fact]
    public async Task QR_Ausweis_startet_die_Zeit_mit_Scannerton_und_ein_Ausweis_einer_anderen_Firma_wird_abgewiesen()
    {
        try
        {
            // A shift forgotten 14 hours ago, with shifts ended automatically after 12 hours.
            DateTime beginn = base_.DatumEuropa().AddHours(-14);
            // The end is empty and sync is true, so the terminal starts with a running time that
            // it has to close itself.
            var vergessen = new Zeiterfassung { guid = Guid.NewGuid().ToString(), fa = "1", kst = 200, pnr = 4713, pnr_name = "Vergessen", datum = beginn.Date,
                beginn = beginn.ToString("HH:mm"), ende = "", symbol = "K", programm = "405", angelegt_am = beginn, angelegt_von = "m.muster", sync = true };
            await using var lauf = await AppLauf.Starten("405", ben =>
            {
                ben.KstModusKostenstelle = "200"; ben.VersionWebService = Version; ben.ZeitBeendenAuto = 12;
                var db = new Datenbank.DB();
                db.Erstellen();
                db.setZeiterfassung(vergessen);
            });
            // "QR-Scan" on the first toolbar item shows the terminal is reading with the camera.
            await AppLauf.Warten(() => Terminal?.ToolbarItems[0].Text == "QR-Scan", was: "QR-Scanner am Terminal");
            await AppLauf.Warten(() => Gesendet(lauf, 4713).Any(), 20, "vergessene Zeit beim Server");
            var beendet = Gesendet(lauf, 4713).Single();
            // The end is the start plus ZeitBeendenAuto, 12 hours: a start at 19:30 is ended at
            // 07:30. The grund text marks it as not clocked out.
            Assert.Equal((beginn.AddHours(12).ToString("HH:mm"), "**nicht ausgestempelt in vorheriger Kst**"), ((string)beendet["ende"], (string)beendet["grund"]));
            await ZuordnungenGelesen(200, 4712);
            int toene = Plugin.Maui.Audio.AudioManager.Played.Count;

            await VorDieKamera(Ausweis("1", "4712", "Erika Musterfrau"));
            await Dialog("Zeit wurde erfasst!", "OK");
            await AppLauf.Warten(() => Zeilen().Any(z => z.pnr == 4712 && z.kst == 200 && z.ende == ""), was: "Zeit von 4712 auf 200");
            await AppLauf.Warten(() => Plugin.Maui.Audio.AudioManager.Played.Count > toene, was: "Scannerton");

            await VorDieKamera(Ausweis("2", "4711", "Max Mustermann"));
            // A badge of company 2 against a cost centre of company 1 is refused with a dialog
            // titled Firma, and no row is added.
            var dialog = await Dialog("Firma Arbeitnehmer (2) stimmt nicht mit der Kostenstelle Firma überein. (1)", "OK");
            Assert.Equal("Firma", dialog.Title);
            Assert.DoesNotContain(Zeilen(), z => z.pnr == 4711);
        }
        finally { CameraView.PictureBeforeLens = null; }
    }

    [Fact]
    public async Task Pause_und_Beenden_in_der_Auswahl_werden_in_der_Zeit_gespeichert_und_gesendet()
    {
        try
        {
            // The cost centre is stored, so the terminal starts ready to scan on 200.
            await using var lauf = await AppLauf.Starten("405", ben => { ben.KstModusKostenstelle = "200"; ben.VersionWebService = Version; });
            await AppLauf.Warten(() => Terminal?.ToolbarItems[0].Text == "QR-Scan", was: "QR-Scanner am Terminal");
            await ZuordnungenGelesen(200, 4711);
            string ausweis = Ausweis("1", "4711", "Max Mustermann");
            await VorDieKamera(ausweis);
            await Dialog("Zeit wurde erfasst!", "OK");

            // Each action needs a new scan of the same badge, which opens KstModusAuswahl for the
            // running time; then a button tap and Ja in the confirmation.
            async Task Auswahl(string taste, string frage)
            {
                await AppLauf.Warten(() => Terminal != null, was: "Terminal");
                await VorDieKamera(ausweis);
                await AppLauf.Warten(() => AppLauf.Seite is KstModusAuswahl, was: "KstModusAuswahl");
                await Phone.Tap(taste);
                await Dialog(frage, "Ja");
            }
            // The buttons are tapped by their image file names.
            await Auswahl("pause75_gelbs.png", "Möchten Sie die Pause starten?");
            // A pause_beginn1 later than DateTime.MinValue marks a started pause on the service.
            await AppLauf.Warten(() => Gesendet(lauf, 4711).Any(z => (DateTime)z["pause_beginn1"] > DateTime.MinValue), was: "Pausenbeginn beim Server");
            await Auswahl("pause75_gelbs_x.png", "Möchten Sie die Pause beenden?");
            await AppLauf.Warten(() => Gesendet(lauf, 4711).Any(z => (string)z["pause1"] != ""), was: "Pausenende beim Server");
            await Auswahl("tuerrein_rot.png", "Möchten sie die Arbeitszeit beenden?");

            await AppLauf.Warten(() => Gesendet(lauf, 4711).Any(z => (string)z["ende"] != ""), was: "Ende beim Server");
            var zeit = Gesendet(lauf, 4711).Single();
            Assert.Equal(200, (int)zeit["kst"]);
            // A pause ended right after it started arrives as "0" in pause1.
            Assert.Equal("0", (string)zeit["pause1"]);
            Assert.Equal("405", (string)zeit["programm"]);

            // Pulling the list after the background sync has run reloads it and ends the spinner.
            await AppLauf.Warten(() => Terminal != null, was: "Terminal");
            // Waits 7 s so the background sync has run before the pull, then checks that the pull
            // still ends with IsRefreshing false.
            await Task.Delay(7000);
            var liste = await Phone.OnUi(() => Terminal.FindByName<ListView>("ListViewKstModus"));
            await Phone.OnUi(() => liste.SendRefreshing());
            await AppLauf.Warten(() => !liste.IsRefreshing, was: "Ende des Ziehens");
        }
        finally { CameraView.PictureBeforeLens = null; }
    }

    [Fact]
    public async Task Umschalten_auf_QR_laesst_die_Kamera_lesen_und_wird_gespeichert()
    {
        try
        {
            // The terminal was last used with NFC, but NFC is switched off on the phone: it falls back to the QR scanner.
            await using var lauf = await AppLauf.Starten("405", ben => { ben.KstModusKostenstelle = "200"; ben.ScanNFC = true; ben.BarcodeQRScanner = false; ben.VersionWebService = Version; Phone.Nfc = false; });
            await AppLauf.Warten(() => Terminal?.ToolbarItems[0].Text == "QR-Scan", was: "QR-Scanner statt NFC");
            await ZuordnungenGelesen(200, 4711);
            await VorDieKamera(Ausweis("1", "4711", "Max Mustermann"));
            await Dialog("Zeit wurde erfasst!", "OK");
            await AppLauf.Warten(() => Zeilen().Any(z => z.pnr == 4711), was: "Zeit von 4711");

            // With NFC back on, the mode button toggles. QR to NFC stores BarcodeQRScanner false,
            // and NFC to QR stores true.
            Phone.Nfc = true;
            await Phone.Tap("QR-Scan");
            await AppLauf.Warten(() => Terminal.ToolbarItems[0].Text == "NFC", was: "NFC");
            Assert.False(new Datenbank.DB().GetBenutzer("").BarcodeQRScanner);
            await Phone.Tap("NFC");
            await AppLauf.Warten(() => Terminal.ToolbarItems[0].Text == "QR-Scan", was: "QR-Scan");
            Assert.True(new Datenbank.DB().GetBenutzer("").BarcodeQRScanner);
            // After switching back to QR, the camera reads the next badge as before.
            await VorDieKamera(Ausweis("1", "4712", "Erika Musterfrau"));
            await Dialog("Zeit wurde erfasst!", "OK");
            await AppLauf.Warten(() => Zeilen().Any(z => z.pnr == 4712), was: "Zeit von 4712");
        }
        finally { CameraView.PictureBeforeLens = null; }
    }
}

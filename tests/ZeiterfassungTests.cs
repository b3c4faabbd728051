/*
 * Drives the app through AppLauf with module 402 and simulates the user through Phone: taps, menu
 * navigation, dialog answers, NFC tags, and QR images fed in via CameraView.PictureBeforeLens.
 * Each test checks the outcome on ItemsPage labels, in the local Datenbank.DB, and in the records
 * the test server received through lauf.Daten. A test usually starts the app, waits in Bereit, and
 * for NFC calls LizenzpruefungBestanden before holding any chip. Dialogs are handled by Antworten,
 * which polls Phone.PendingAlert, so a test moves forward only after the expected question has
 * actually been answered.
 */
using Android;
using Android.Content;
using Camera.MAUI;
using CaltaRo.Models;
using CaltaRo.Services;
using Newtonsoft.Json.Linq;

namespace CaltaRo.Tests;

/// <summary>Modul 402, ItemsPage mit ScanPage: Zeiterfassung per QR-Code und NFC, Pausen, Arbeitsschein, Abgleich, automatisches Beenden, Scanart.</summary>
public class ZeiterfassungTests : IDisposable
{
    /// <summary>
    /// Chip ids passed to Halten. The tests expect the first to start a time on Kst 100 and the
    /// second to be refused with the locked-chip message.
    /// </summary>
    static readonly byte[] Chip100 = Convert.FromHexString("04A1B2C3D4E501"), ChipGesperrt = Convert.FromHexString("04A1B2C3D4E503");

    /// <summary>
    /// PictureBeforeLens is static, so a picture set by one test would otherwise still be in front
    /// of the camera in the next one; xUnit calls Dispose after each test.
    /// </summary>
    public void Dispose() => CameraView.PictureBeforeLens = null;

    /// <summary>Der verschlüsselte QR-Code einer Kostenstelle, wie ScanPage.DatenSchreibenKostenstelleAsync ihn liest.</summary>
    static string KstCode(string kst) => base_.Verentschlüsseln("{\"qrcode\":{\"fa\":\"1\",\"kst\":\"" + kst + "\",\"zeit\":\"\"}}", true);

    /// <summary>
    /// Casts AppLauf.Seite to ItemsPage, which throws while another page is shown, so polling
    /// conditions test AppLauf.Seite is ItemsPage first where the page may change.
    /// </summary>
    static T Feld<T>(string name) where T : Element => ((ItemsPage)AppLauf.Seite).FindByName<T>(name);

    /// <summary>
    /// FindByName returns null for an unknown name, so a mistyped label name fails here with a
    /// NullReferenceException.
    /// </summary>
    static string Text(string label) => Feld<Label>(label).Text;

    /// <summary>ItemsPage hat ihre Daten gelesen und wartet auf den ersten Scan.</summary>
    static Task Bereit() => AppLauf.Warten(() => AppLauf.Seite is ItemsPage && Text("txtNameKst") == "Bitte scannen...", 20, "ItemsPage bereit");

    /// <summary>Was eine bestandene Lizenzprüfung nach den Einstellungen tut (WebApi.Login): Version, dann NFC-Chips und Kostenstellen lesen.</summary>
    static Task<bool> LizenzpruefungBestanden() => Phone.OnUi(() => Deklarationen.webApi.DatenLesenVersion());

    /// <summary>Der Benutzer beantwortet die Frage mit diesem Titel; Hinweise, die sich davorschieben (nur "OK"), schließt er.</summary>
    static async Task<Phone.Alert> Antworten(string titel, string antwort)
    {
        // The 20-second deadline is only checked when neither the wanted dialog nor an OK-only
        // hint is open. While hints keep appearing they are dismissed and the loop goes on; on
        // timeout the message includes the open dialog and a dump of the screen.
        var ende = DateTime.UtcNow.AddSeconds(20);
        while (true)
        {
            var dialog = Phone.PendingAlert;
            // With no dialog open, dialog is null and the title comparison is false.
            if (dialog?.Title == titel)
            {
                Phone.Answer(antwort);
                // Returns only once the dialog reports Answered; otherwise the same dialog is
                // answered again after the next 100 ms pause.
                if (dialog.Answered) return dialog;
            }
            else if (dialog != null && dialog.Buttons.SequenceEqual(["OK"]))
                Phone.Answer("OK");
            else if (DateTime.UtcNow > ende)
                throw new TimeoutException($"Kein Dialog \"{titel}\"; offen: {dialog}\n" + await Phone.OnUi(Phone.ShowScreen));
            await Task.Delay(100);
        }
    }

    /// <summary>Den Chip ans Telefon halten, nachdem die drei Sekunden vergangen sind, die ItemsPage nach einem Chip (und ihrem Start) nichts annimmt.</summary>
    static async Task Halten(byte[] chip)
    {
        // 3000 ms of the blocking window plus 100 ms of margin.
        await Task.Delay(3100);
        await Phone.HoldTag(chip);
    }

    /// <summary>
    /// Reads a snapshot list of the server's records through lauf.Daten.Lesen; later changes on the
    /// server do not appear in it, so each check calls it again.
    /// </summary>
    static List<JObject> ZeitenAmServer(AppLauf lauf) => lauf.Daten.Lesen(d => d.Zeiterfassungen.ToList());

    /// <summary>
    /// Opens a new database connection on each call. FirstOrDefault yields null when no row has
    /// that guid, so Zeit(...).sync throws until the row exists.
    /// </summary>
    static Zeiterfassung Zeit(string guid) => new Datenbank.DB().dbConnection.Table<Zeiterfassung>().FirstOrDefault(z => z.guid == guid);

    /// <summary>Eine Zeit, die schon auf dem Telefon gespeichert ist, bevor die App startet.</summary>
    static void Gespeichert(Zeiterfassung z)
    {
        var db = new Datenbank.DB();
        // Erstellen runs before setZeiterfassung so that the tables exist on a fresh device.
        db.Erstellen();
        db.setZeiterfassung(z);
    }

    /// <summary>
    /// Example: beginn yesterday at 07:00 with ende "15:00" gives datum yesterday, beginn "07:00",
    /// ende "15:00", Kst 100. Passing ende "" leaves the time open.
    /// </summary>
    static Zeiterfassung NeueZeit(DateTime beginn, string ende, bool sync) => new()
    {
        guid = Guid.NewGuid().ToString(), fa = "1", kst = 100, pnr = 4711, pnr_name = "Max Muster", datum = beginn.Date,
        beginn = beginn.ToString("HH:mm"), ende = ende, symbol = "S", programm = "402", angelegt_am = beginn, angelegt_von = "m.muster", sync = sync,
    };

    [Fact]
    public async Task QR_Code_der_Kostenstelle_startet_und_beendet_die_Zeit_ein_anderer_fragt_vorher()
    {
        await using var lauf = await AppLauf.Starten("402", ben => { ben.ScanEndeErforderlich = true; ben.GPS = true; });
        // The same coordinates are checked later on the server record, so this location is the one
        // stored with the time.
        Phone.Location = new Microsoft.Maui.Devices.Sensors.Location(48.137, 11.575) { Accuracy = 10 };
        await Bereit();

        // The picture must be in place before the tap, because the scan reads whatever CameraView
        // currently shows.
        CameraView.PictureBeforeLens = lauf.QrBild(KstCode("100"));
        await Phone.Tap("tuerrein_gruen.png");
        await AppLauf.Warten(() => AppLauf.Seite is ItemsPage && Text("lblScan") == "Stop" && Text("txtNameKst") == "100 Verwaltung", 20, "Zeit auf Kst 100");

        // Der Arbeitsschein-Code einer anderen Kostenstelle: erst fragen, "Nein" lässt die Zeit laufen.
        CameraView.PictureBeforeLens = lauf.QrBild("V1.1.2026.4711.200");
        await Phone.Tap("tuerrein_rot.png");
        var frage = await Antworten("Kostenstelle schreiben", "Nein");
        Assert.StartsWith("Möchten Sie die Zeitmessung auf Kst 100 Verwaltung beenden?", frage.Message);
        Assert.Contains("Jahr/Arbeitsschein: 0/0 / 2026/4711", frage.Message);
        await AppLauf.Warten(() => AppLauf.Seite is ItemsPage && Text("lblScan") == "Stop", 20, "Zeit läuft weiter");

        // The same Kst code again ends the running time, as ScanEndeErforderlich is set.
        CameraView.PictureBeforeLens = lauf.QrBild(KstCode("100"));
        await Phone.Tap("tuerrein_rot.png");
        // Sending to the server is asynchronous, so the test polls until one record has a
        // non-empty ende.
        await AppLauf.Warten(() => ZeitenAmServer(lauf).Any(z => (string)z["ende"] != ""), 20, "beendete Zeit am Server");

        // Single also proves that declining the other code's question created no extra record.
        var zeit = Assert.Single(ZeitenAmServer(lauf));
        Assert.Equal(100, (int)zeit["kst"]);
        Assert.Matches(@"^\d\d:\d\d$", (string)zeit["beginn"]);
        Assert.Matches(@"^\d\d:\d\d$", (string)zeit["ende"]);
        Assert.Equal((48.137, 11.575), ((double)zeit["latitude"], (double)zeit["longitude"]));
    }

    [Fact]
    public async Task NFC_Chip_der_Kostenstelle_startet_und_beendet_die_Zeit_ein_gesperrter_wird_abgewiesen()
    {
        // NFC on and the QR scanner off, so chips are the only scan path.
        await using var lauf = await AppLauf.Starten("402", ben => { ben.ScanNFC = true; ben.BarcodeQRScanner = false; ben.ScanEndeErforderlich = true; });
        await Bereit();
        // Holding a chip before this has nothing to check it against; the test also requires the
        // call to report true.
        Assert.True(await LizenzpruefungBestanden());

        await Halten(ChipGesperrt);
        Assert.Equal("Dieser NFC-Chip ist gesperrt.", (await Antworten("NFC", "OK")).Message);
        // The refused chip must leave the page idle with no time started.
        Assert.Equal("Start", await Phone.OnUi(() => Text("lblScan")));

        await Halten(Chip100);
        await AppLauf.Warten(() => Text("lblScan") == "Stop" && Text("txtNameKst") == "100 Verwaltung", 20, "Zeit auf Kst 100");
        // The second hold of the same chip ends the time.
        await Halten(Chip100);
        await AppLauf.Warten(() => ZeitenAmServer(lauf).Any(z => (string)z["ende"] != ""), 20, "beendete Zeit am Server");

        var zeit = Assert.Single(ZeitenAmServer(lauf));
        Assert.Equal(100, (int)zeit["kst"]);
    }

    [Fact]
    public async Task Pausen_werden_mit_Beginn_und_Dauer_gespeichert_und_ein_Chip_beendet_erst_die_Pause()
    {
        await using var lauf = await AppLauf.Starten("402", ben => { ben.ScanNFC = true; ben.BarcodeQRScanner = false; ben.ScanEndeErforderlich = true; });
        await Bereit();
        await LizenzpruefungBestanden();
        await Halten(Chip100);
        await AppLauf.Warten(() => Text("lblScan") == "Stop", 20, "Zeit läuft");

        // Pauses 1 to 3 are started and ended; the break leaves the fourth running so that
        // reloading the page can be checked with an open pause. The label counts them, e.g. n = 2
        // gives "2. Pause".
        for (int n = 1; n <= 4; n++)
        {
            await Phone.Tap("pause75_gelbs.png");
            Assert.Equal("Möchten Sie die Pause starten?", (await Antworten("Pause", "Ja")).Message);
            await AppLauf.Warten(() => Text("lblScan") == "Pause beenden" && Text("lblPauseStartText") == n + ". Pause", 10, n + ". Pause läuft");
            if (n == 4) break;
            await Phone.Tap("pause75_gelbs_x.png");
            Assert.Equal("Möchten Sie die Pause beenden?", (await Antworten("Pause", "Ja")).Message);
            await AppLauf.Warten(() => Text("lblScan") == "Stop", 10, n + ". Pause beendet");
        }

        // Die Seite liest die laufende Pause neu, wenn sie wieder erscheint.
        await Phone.OpenMenu("Nachrichten");
        // Leaving for another page and coming back makes ItemsPage appear again and read the
        // running pause from storage.
        await Phone.OpenMenu("Zeiterfassung");
        await AppLauf.Warten(() => AppLauf.Seite is ItemsPage && Text("lblScan") == "Pause beenden" && Text("lblPauseStartText") == "4. Pause", 10, "4. Pause nach dem Neulesen");

        // Der Chip während der Pause beendet erst die Pause, der nächste die Arbeitszeit.
        await Halten(Chip100);
        // The chip asks about the pause instead of ending the time.
        Assert.Equal("Möchten Sie die Pause beenden?", (await Antworten("Pause", "Ja")).Message);
        await AppLauf.Warten(() => Text("lblScan") == "Stop", 10, "Pause beendet, Zeit läuft");
        await Halten(Chip100);
        await AppLauf.Warten(() => ZeitenAmServer(lauf).Any(z => (string)z["ende"] != ""), 20, "beendete Zeit am Server");

        var zeit = Assert.Single(ZeitenAmServer(lauf));
        // The test expects every pause_beginn field from the unnumbered one through pause_beginn4
        // to be set with a pause value of 0, and pause_beginn5 to stay at its default.
        foreach (string n in new[] { "", "1", "2", "3", "4" })
        {
            Assert.NotEqual(default, (DateTime)zeit["pause_beginn" + n]);
            Assert.Equal(0, (double)zeit["pause" + n]);
        }
        Assert.Equal(default, (DateTime)zeit["pause_beginn5"]);
    }

    [Fact]
    public async Task Arbeitsschein_aus_der_anderen_App_startet_nach_Ja_und_ruft_sie_am_Ende_mit_Jahr_und_Nummer_auf()
    {
        // Launch intent with firm, year, number, cost center and position extras plus a MIME type;
        // Starten hands it to the app at start.
        var intent = new Intent("android.intent.action.RUN").PutExtra("fa", "1").PutExtra("jahr", "2026").PutExtra("as", "4711").PutExtra("kostenstelle", "200").PutExtra("pos", "1");
        intent.SetType("application/de.obvelix_software.garrario_ext");
        await using var lauf = await AppLauf.Starten("402", intent: intent);

        var frage = await Antworten("Zeit mobiler Arbeitsschein starten", "Ja");
        Assert.Equal("Möchten sie die Zeit für den Arbeitsschein: 4711 - Jahr: 2026 für Kostenstelle: 200 starten", frage.Message);
        // The page shows the year and number with two leading spaces in txtNameRevier.
        await AppLauf.Warten(() => AppLauf.Seite is ItemsPage && Text("lblScan") == "Stop" && Text("txtNameRevier") == "  Arbeitsschein: 2026/4711", 20, "Zeit des Arbeitsscheins läuft");

        await Phone.Tap("tuerrein_rot.png");
        await Antworten("Beenden", "Ja");
        // Phone.StartedActivities records the activities the app launches, so this waits for the
        // outgoing call.
        await AppLauf.Warten(() => Phone.StartedActivities.Any(), 20, "die andere App wird aufgerufen");

        var aufruf = Assert.Single(Phone.StartedActivities);
        Assert.Equal("android.intent.action.RUN", aufruf.Action);
        Assert.Equal("application/de.obvelix.proteammobile.proteammobile", aufruf.Type);
        // The outgoing intent carries the number as "asnr", while the incoming one used "as".
        Assert.Equal(("1", "2026", "4711"), (aufruf.GetStringExtra("fa"), aufruf.GetStringExtra("jahr"), aufruf.GetStringExtra("asnr")));
        await AppLauf.Warten(() => ZeitenAmServer(lauf).Any(z => (string)z["ende"] != ""), 20, "beendete Zeit am Server");
        var zeit = Assert.Single(ZeitenAmServer(lauf));
        // A time started from the intent is stored with qr_code true and the intent's cost center,
        // year and number.
        Assert.Equal((200, 2026, 4711, true), ((int)zeit["kst"], (int)zeit["jahr"], (int)zeit["asnr"], (bool)zeit["qr_code"]));

        // Die andere App startet die laufende App (singleTop) erneut, mit dem nächsten Arbeitsschein; die Seite fragt, wenn sie wieder erscheint.
        await Phone.OnUi(() => Phone.Activity.StartActivity(new Intent(Phone.Activity, typeof(MainActivity))
            .PutExtra("fa", "1").PutExtra("jahr", "2027").PutExtra("as", "4712").PutExtra("kostenstelle", "100").PutExtra("pos", "1")));
        // The menu round trip makes the page appear again, which is when it reads the new launch
        // extras. The test answers "Nein", so no time starts.
        await Phone.OpenMenu("Nachrichten");
        await Phone.OpenMenu("Zeiterfassung");
        Assert.Equal("Möchten sie die Zeit für den Arbeitsschein: 4712 - Jahr: 2027 für Kostenstelle: 100 starten",
            (await Antworten("Zeit mobiler Arbeitsschein starten", "Nein")).Message);
    }

    [Fact]
    public async Task Abgleich_sendet_ungesendete_Zeiten_und_zeigt_Nachrichten_der_Art_SMS()
    {
        // An unsent, finished time from 07:00 to 15:00 on the day before base_.DatumEuropa().
        var gestern = NeueZeit(base_.DatumEuropa().Date.AddDays(-1).AddHours(7), "15:00", sync: false);
        // Stored in the settings callback, so the record is on the device before the app starts.
        await using var lauf = await AppLauf.Starten("402", ben => Gespeichert(gestern));
        await Bereit();
        await LizenzpruefungBestanden();

        // The expected message is the dialog title followed by the message body.
        var sms = await Antworten("Baustelle Nord", "OK");
        Assert.Equal("Baustelle Nord Bitte ab Montag Schutzkleidung mitbringen.", sms.Message);
        // Polls the local row until the sync flag is set after sending.
        await AppLauf.Warten(() => Zeit(gestern.guid).sync, 20, "Zeit als gesendet markiert");
        var zeit = Assert.Single(ZeitenAmServer(lauf));
        Assert.Equal((gestern.guid, "07:00", "15:00"), ((string)zeit["guid"], (string)zeit["beginn"], (string)zeit["ende"]));
    }

    [Fact]
    public async Task Vergessene_Zeiten_werden_nach_ZeitBeendenAuto_Stunden_beendet_markiert_und_gesendet()
    {
        DateTime jetzt = base_.DatumEuropa();
        // Both times are open and began 12 and 14 hours ago, so both are past the 10-hour limit
        // set below.
        var vergessen = new[] { NeueZeit(jetzt.AddHours(-12), "", sync: true), NeueZeit(jetzt.AddHours(-14), "", sync: true) };
        await using var lauf = await AppLauf.Starten("402", ben => { ben.ZeitBeendenAuto = 10; Array.ForEach(vergessen, Gespeichert); });

        Assert.StartsWith("Bitte vergessen sie nicht die Kostenstelle 100", (await Antworten("GarraRio Nachricht", "OK")).Message);
        await AppLauf.Warten(() => ZeitenAmServer(lauf).Count == 2, 20, "beide Zeiten am Server");
        foreach (var z in vergessen)
        {
            var amServer = ZeitenAmServer(lauf).Single(s => (string)s["guid"] == z.guid);
            // Convert.ToDateTime on an "HH:mm" string gives today at that time. Adding 10 hours
            // and formatting only HH:mm wraps past midnight, e.g. "20:30" becomes "06:30".
            Assert.Equal(Convert.ToDateTime(z.beginn).AddHours(10).ToString("HH:mm"), (string)amServer["ende"]);
            Assert.Equal("**nicht ausgestempelt / App**", (string)amServer["grund"]);
        }
    }

    [Fact]
    public async Task Umschalten_zwischen_QR_Scan_und_NFC_wird_in_den_Einstellungen_gespeichert()
    {
        await using var lauf = await AppLauf.Starten("402", ben => ben.ScanNFC = true);
        await Bereit();
        // Reads the stored setting through a fresh connection, which shows the toggle was saved
        // and not only displayed.
        static bool QrGespeichert() => new Datenbank.DB().GetBenutzer("").BarcodeQRScanner;

        await Phone.Tap("QR-Scan");
        // The toolbar item shows the other scan mode: after tapping "QR-Scan" it reads "NFC" and
        // BarcodeQRScanner is stored as false.
        Assert.Equal("NFC", await Phone.OnUi(() => Feld<ToolbarItem>("ScanArt").Text));
        Assert.False(await Phone.OnUi(QrGespeichert));

        await Phone.Tap("NFC");
        Assert.Equal("QR-Scan", await Phone.OnUi(() => Feld<ToolbarItem>("ScanArt").Text));
        Assert.True(await Phone.OnUi(QrGespeichert));
    }

    [Fact]
    public async Task Fremder_Code_beendet_eine_Minute_frueher_und_die_Pause_der_naechsten_Zeit_bleibt_stehen()
    {
        await using var lauf = await AppLauf.Starten("402", ben => { ben.ScanEndeErforderlich = true; ben.ZeitBeendenAuto = 10; });
        await Bereit();
        CameraView.PictureBeforeLens = lauf.QrBild(KstCode("100"));
        await Phone.Tap("tuerrein_gruen.png");
        await AppLauf.Warten(() => AppLauf.Seite is ItemsPage && Text("lblScan") == "Stop", 20, "Zeit auf Kst 100");
        // Kept for the third allowed end time, beginn plus the 10-hour ZeitBeendenAuto.
        string beginn = await Phone.OnUi(() => Text("lblStart"));

        CameraView.PictureBeforeLens = lauf.QrBild(KstCode("200"));
        await Phone.Tap("tuerrein_rot.png");
        // vorher and nachher bracket the answer so that a minute boundary in between still
        // matches. Example: answering at 10:00:59 and saving at 10:01:02 allows "09:59" or
        // "10:00".
        var vorher = DateTime.Now;
        await Antworten("Kostenstelle schreiben", "ja");
        await AppLauf.Warten(() => ZeitenAmServer(lauf).Any(z => (string)z["ende"] != ""), 20, "beendete Zeit am Server");
        var nachher = DateTime.Now;
        // Eine Minute vor dem Scan, oder Beginn + ZeitBeendenAuto (ZeitSetzen).
        Assert.Contains((string)ZeitenAmServer(lauf).Single()["ende"],
            new[] { vorher.AddMinutes(-1).ToString("HH:mm"), nachher.AddMinutes(-1).ToString("HH:mm"), Convert.ToDateTime(beginn).AddHours(10).ToString("HH:mm") });

        // Nach dem Beenden leert die Seite sich; eine neue Zeit mit Pause bleibt danach stehen.
        await Bereit();
        // No new picture is set, so the camera still shows the Kst 200 code and the new time
        // starts on 200.
        await Phone.Tap("tuerrein_gruen.png");
        await AppLauf.Warten(() => AppLauf.Seite is ItemsPage && Text("lblScan") == "Stop" && Text("txtNameKst") == "200 Baustelle Nord", 20, "Zeit auf Kst 200");
        await Phone.Tap("pause75_gelbs.png");
        await Antworten("Pause", "Ja");
        // Waits 11 seconds before checking that the cost center and the running pause are still
        // shown.
        await Task.Delay(11000);
        Assert.Equal(("200 Baustelle Nord", "Pause beenden"), await Phone.OnUi(() => (Text("txtNameKst"), Text("lblScan"))));
    }
}

/*
 * Covers the leave request and sick note forms of module 402, whose submissions arrive at the fake
 * service as documents in lauf.Daten.Anlagen. Helpers open a form, submit it answering the
 * question and the result alert, find a document by the start of its title, check the local sync
 * flag and decode its Base64 image. The tests cover a signed leave request and its cancellation
 * from the plan, a sick note with a camera photo, a refused sick note that must not block sending
 * times, and the date and login checks.
 */
using Android;
using CaltaRo.Models;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace CaltaRo.Tests;

public class UrlaubKrankTests
{
    /// <summary>
    /// Captured once per test process, so every date in these tests is relative to the same day.
    /// </summary>
    static readonly DateTime Heute = DateTime.Today;

    static T Feld<T>(string name) where T : Element => AppLauf.Seite.FindByName<T>(name);

    static async Task<AppLauf> Oeffnen(string menue, Action<BenutzerEinstellungen> einstellungen)
    {
        var lauf = await AppLauf.Starten("402", einstellungen);
        await AppLauf.Warten(() => AppLauf.Seite is ItemsPage, was: "ItemsPage");
        await Phone.OpenMenu(menue);
        await AppLauf.Warten(() => AppLauf.Seite is UrlaubPage or KrankPage, was: menue);
        return lauf;
    }

    /// <summary>"Ja" to the question, then the answer to the upload; returns that message.</summary>
    static async Task<string> Abschicken(string knopf)
    {
        // The "Ja" is queued before the tap so the question is answered the moment it shows.
        Phone.Answer("Ja");
        await Phone.Tap(knopf);
        var alert = await Phone.WaitForAlert();
        Phone.Answer("OK");
        return alert.Message;
    }

    static JObject Dokument(AppLauf lauf, string bezeichnung) =>
        lauf.Daten.Lesen(d => d.Anlagen.FirstOrDefault(a => ((string)a["anlage_bez"]).StartsWith(bezeichnung)));

    /// <summary>
    /// A document counts as sent when its local record, looked up by the server's guid, has sync
    /// "T".
    /// </summary>
    static bool Gesendet(JObject dokument) => new Datenbank.DB().GetAnlage((string)dokument["guid"]).sync == "T";

    static SKBitmap Bild(JObject dokument) => SKBitmap.Decode(Convert.FromBase64String((string)dokument["anlage"]));

    /// <summary>
    /// Draws three points on the signature pad. A signature is what enables the send button of the
    /// leave form.
    /// </summary>
    static Task Unterschreiben() => Phone.OnUi(() =>
        Feld<Maui.FreakyControls.FreakySignaturePadView>("svgPad").Draw(new[] { new Point(20, 80), new Point(60, 30), new Point(120, 90) }));

    [Fact]
    public async Task Urlaubsantrag_mit_Resturlaub_Grund_und_Unterschrift_und_Stornierung_aus_dem_Arbeitsplan()
    {
        await using var lauf = await Oeffnen("Urlaubsantrag", ben =>
        {
            ben.urlaubzusatz = true; ben.urlgrund1 = "Erholung"; ben.urlgrund3 = "Familienfeier";
        });
        await AppLauf.Warten(() => Feld<Label>("txtUrlans").Text == "30.0 Tage", was: "Resturlaub vom Server");
        // Only the configured reasons 1 and 3 follow "kein Grund". The unset second reason gives
        // no entry.
        Assert.Equal(new[] { "kein Grund", "Erholung", "Familienfeier" }, await Phone.OnUi(() => Feld<Picker>("cmbKrankGrund").Items.ToArray()));
        await Phone.OnUi(() =>
        {
            Feld<DatePicker>("dpDatumVon").Date = Heute.AddDays(7);
            Feld<DatePicker>("dpDatumBis").Date = Heute.AddDays(9);
            Feld<Picker>("cmbKrankGrund").SelectedItem = "Erholung";
        });
        // Without a signature the send button stays disabled, even with dates and a reason filled
        // in.
        Assert.False(await Phone.OnUi(() => Feld<Button>("cmdSend").IsEnabled));
        await Unterschreiben();
        await AppLauf.Warten(() => Feld<Button>("cmdSend").IsEnabled, was: "Senden nach der Unterschrift");

        Assert.Equal("Urlaubsantrag wurde erfolgreich übertragen.", await Abschicken("Urlaubsantrag abschicken"));
        var antrag = Dokument(lauf, "Urlaubsantrag vom");
        Assert.Equal((Heute.AddDays(7), Heute.AddDays(9), "Erholung", "unterschrift_urlaubsantrag"),
            ((DateTime)antrag["datum_von"], (DateTime)antrag["datum_bis"], (string)antrag["grund"], (string)antrag["anlage_dat_name"]));
        using (var unterschrift = Bild(antrag))
            Assert.Contains(unterschrift.Pixels, p => p.Red < 100 && p.Alpha > 200);
        await AppLauf.Warten(() => Gesendet(antrag), was: "Antrag als gesendet markiert");
        await AppLauf.Warten(() => AppLauf.Seite is ItemsPage, was: "zurück zur Zeiterfassung");

        // The cancellation, from the plan's leave day.
        lock (lauf.Daten) ArbeitsplanTests.Soll(lauf, Heute.AddDays(2), "", "", "U");
        await Phone.OpenMenu("Arbeitsplan");
        await AppLauf.Warten(() => AppLauf.Seite is Zeitenanzeige && ArbeitsplanTests.ZeileText(Heute.AddDays(2)).Contains("Urlaub"), was: "Urlaub im Arbeitsplan");
        // The cancellation opens the leave form with a changed heading, and it needs a fresh
        // signature.
        await ArbeitsplanTests.Kontextaktion(Heute.AddDays(2), "stornieren");
        await AppLauf.Warten(() => AppLauf.Seite is UrlaubPage, was: "Stornierung");
        Assert.Equal("Urlaubsantrag stornieren", await Phone.OnUi(() => Feld<Label>("lblUrlaubsantrag").Text));
        await Unterschreiben();
        await AppLauf.Warten(() => Feld<Button>("cmdSend").IsEnabled, was: "Senden nach der Unterschrift");
        Assert.Equal("Urlaubsantrag stornieren wurde erfolgreich übertragen.", await Abschicken("Urlaubsantrag abschicken"));

        var storno = Dokument(lauf, "Urlaubsantrag stornieren");
        await AppLauf.Warten(() => Gesendet(storno), was: "Stornierung als gesendet markiert");
        // A cancellation covers the single plan day, so from and to are both that day, and its
        // file name gains the word stornieren.
        Assert.Equal((Heute.AddDays(2), Heute.AddDays(2), "unterschrift_urlaubsantrag stornieren"),
            ((DateTime)storno["datum_von"], (DateTime)storno["datum_bis"], (string)storno["anlage_dat_name"]));

        // The form sent from the plan is gone from the plan's stack: the menu shows the plan again.
        await AppLauf.Warten(() => AppLauf.Seite is ItemsPage, was: "zurück zur Zeiterfassung nach der Stornierung");
        await Phone.OpenMenu("Arbeitsplan");
        await AppLauf.Warten(() => AppLauf.Seite is Zeitenanzeige, was: "Arbeitsplan statt des gesendeten Formulars");
    }

    [Fact]
    public async Task Krankmeldung_mit_Foto_Grund_und_Kommentar()
    {
        await using var lauf = await Oeffnen("Krankmeldung", ben => { ben.KrankFoto = true; ben.krankzusatz = true; ben.krkgrund1 = "Erkältung"; ben.krkgrund2 = "Unfall"; });
        string foto = Path.Combine(lauf.Ordner, "krankmeldung.png");
        // A 64 by 48 PNG in one solid colour is written as the picture the camera will return, so
        // its size and colour can be checked after the upload.
        using (var bild = new SKBitmap(64, 48))
        {
            bild.Erase(new SKColor(200, 30, 30));
            using var f = File.Create(foto);
            bild.Encode(f, SKEncodedImageFormat.Png, 100);
        }
        // This camera setting is static, so the finally block resets it and later tests do not get
        // this picture.
        Camera.MAUI.CameraView.PictureBeforeLens = foto;
        try
        {
            await AppLauf.Warten(() => Feld<Picker>("cmbKrankGrund").Items.Count == 3, was: "Gründe");
            await Phone.OnUi(() => { Feld<Picker>("cmbKrankGrund").SelectedItem = "Unfall"; Feld<Editor>("txtKommentar").Text = "Treppe im Lager"; });
            Assert.False(await Phone.OnUi(() => Feld<Button>("cmdSend").IsEnabled));

            await Phone.Tap("Krankmeldung Fotografieren");
            await AppLauf.Warten(() => Feld<Button>("cmdSend").IsEnabled, was: "Senden nach dem Foto");
            Assert.Equal("Krankmeldung wurde erfolgreich übertragen.", await Abschicken("Krankmeldung abschicken"));
        }
        finally { Camera.MAUI.CameraView.PictureBeforeLens = null; }

        var meldung = Dokument(lauf, "Krankmeldung vom");
        Assert.Equal(("Unfall", "Treppe im Lager"), ((string)meldung["grund"], (string)meldung["bem"]));
        using (var bild = Bild(meldung))
            Assert.Equal((64, 48, new SKColor(200, 30, 30)), (bild.Width, bild.Height, bild.GetPixel(10, 10)));
        await AppLauf.Warten(() => Gesendet(meldung), was: "Krankmeldung als gesendet markiert");
    }

    [Fact]
    public async Task Eine_abgelehnte_Krankmeldung_haelt_das_Senden_der_Zeiten_nicht_auf()
    {
        // An employee the service does not know: it refuses his documents.
        await using var lauf = await Oeffnen("Krankmeldung", ben => { ben.Personalnummer = "4799"; });
        // Without internet the sick note is not sent right away and the form returns. Once online
        // again, a background sync sends it and the service's refusal lands in
        // FehlerSpeichernUrlKrank.
        Phone.Internet = false;
        await Abschicken("Krankmeldung abschicken");
        await AppLauf.Warten(() => AppLauf.Seite is ItemsPage, was: "zurück zur Zeiterfassung");
        Phone.Internet = true;
        await AppLauf.Warten(() => Deklarationen.FehlerSpeichernUrlKrank == "Arbeitnehmer 4799 ist nicht angelegt.", 20, "Krankmeldung im Hintergrund abgelehnt");

        await Phone.OpenMenu("Arbeitsplan");
        await AppLauf.Warten(() => AppLauf.Seite is Zeitenanzeige, was: "Arbeitsplan");
        var zeit = new Zeiterfassung { fa = "1", pnr = 4799, kst = 100, datum = Heute, guid = Guid.NewGuid().ToString(), beginn = "07:00", ende = "11:00" };
        // The time is written to the local database and Senden is tapped in one UI-thread call.
        await Phone.OnUi(() => { new Datenbank.DB().setZeiterfassung(zeit); return Phone.Tap("Senden"); });
        Assert.Equal("Es wurde/n 1 Zeit/en erfolgreich gesendet.", (await Phone.WaitForAlert()).Message);
        Phone.Answer("OK");
        // The refused sick note must not be on the server, even though the one time was sent.
        Assert.Empty(lauf.Daten.Lesen(d => d.Anlagen.ToList()));

        // The service cannot be reached: the sick note is not reported as sent.
        await lauf.Server.StopAsync();
        await Phone.OpenMenu("Krankmeldung");
        await AppLauf.Warten(() => AppLauf.Seite is KrankPage, was: "Krankmeldung");
        // With the server stopped, the submission answers with a failure message instead of
        // success.
        Assert.StartsWith("Krankmeldung konnte nicht gesendet werden.", await Abschicken("Krankmeldung abschicken"));
    }

    [Theory]
    [InlineData("Urlaubsantrag")]
    [InlineData("Krankmeldung")]
    public async Task Bis_vor_Von_wird_auf_Von_gesetzt_und_ohne_Anmeldung_wird_nichts_gesendet(string menue)
    {
        // The stored login was refused: the licence alert, "Einstellungen", then the menu.
        await using var lauf = await AppLauf.Starten("402", ben => ben.AnmeldungErfolgreich = false);
        // The licence alert offers Beenden and Einstellungen. Answering Einstellungen lets the
        // test go on to the menu.
        Assert.Equal(new[] { "Beenden", "Einstellungen" }, (await Phone.WaitForAlert(20000)).Buttons);
        Phone.Answer("Einstellungen");
        await Phone.OpenMenu(menue);
        await AppLauf.Warten(() => AppLauf.Seite is UrlaubPage or KrankPage, was: menue);

        // Setting Bis before Von triggers the check. Here Von is 3 days ahead and Bis 1 day ahead,
        // so Bis is reset to Von, 3 days ahead.
        await Phone.OnUi(() => { Feld<DatePicker>("dpDatumVon").Date = Heute.AddDays(3); Feld<DatePicker>("dpDatumBis").Date = Heute.AddDays(1); });
        var alert = await Phone.WaitForAlert();
        Assert.Equal(("Bitte prüfen Sie das Bis-Datum", "Bis-Datum war kleiner als Von-Datum"), (alert.Title, alert.Message));
        Phone.Answer("OK");
        Assert.Equal(Heute.AddDays(3), await Phone.OnUi(() => Feld<DatePicker>("dpDatumBis").Date.Value));

        if (menue == "Urlaubsantrag")
            await Unterschreiben();
        await AppLauf.Warten(() => Feld<Button>("cmdSend").IsEnabled, was: "Senden");
        await Phone.Tap(menue + " abschicken");
        alert = await Phone.WaitForAlert();
        // Without a successful login, the submission stops with a request to log in, and nothing
        // reaches the server.
        Assert.Equal((menue, "Bitte melden Sie sich an!"), (alert.Title, alert.Message));
        Phone.Answer("OK");
        Assert.Empty(lauf.Daten.Lesen(d => d.Anlagen.ToList()));
    }
}

/*
 * Tests the messages list and the message form against the fake service in lauf.Daten, starting
 * with settings that stand for a passed licence check. Helpers open the list, open the modal form
 * by tapping a text, and send with the confirmation answered in advance. The form is found as the
 * current page of the top modal navigation page, so it becomes null once the form closes. Server
 * state is read through lauf.Daten.Lesen and local state through Datenbank.DB.
 */
using Android;
using CaltaRo.Models;
using GarraRio.Views;
using Newtonsoft.Json.Linq;

namespace CaltaRo.Tests;

/// <summary>Job 20: the messages (menu "Nachrichten") and the message form, behind the licence check.</summary>
public class NachrichtenTests
{
    /// <summary>Behind the licence check with what a passed check leaves: the service's version and the recipient's name.</summary>
    static Task<AppLauf> Starten() =>
        AppLauf.Starten("402", ben => { ben.VersionWebService = "6.0003.107"; ben.nachricht_namean = "Personalbüro"; });

    static NeueNachrichtenPage Formular =>
        (Shell.Current.Navigation.ModalStack.LastOrDefault() as NavigationPage)?.CurrentPage as NeueNachrichtenPage;

    static async Task NachrichtenOeffnen()
    {
        await AppLauf.Warten(() => AppLauf.Seite is ItemsPage, was: "ItemsPage");
        await Phone.OpenMenu("Nachrichten");
        await AppLauf.Warten(() => AppLauf.Seite is NachrichtenPage p && p.FindByName<ListView>("MyListView").ItemsSource != null, was: "Nachrichtenliste");
    }

    static async Task<NeueNachrichtenPage> FormularOeffnen(string antippen)
    {
        await Phone.Tap(antippen);
        await AppLauf.Warten(() => Formular != null, was: "Nachrichtenformular");
        return await Phone.OnUi(() => Formular);
    }

    static async Task Senden(NeueNachrichtenPage formular, string editor, string text)
    {
        // The editor name differs between a new message (txtNachricht) and a reply (txtAntwort).
        // The "Ja" is queued before the tap so the send question is answered as soon as it
        // appears.
        await Phone.OnUi(() => formular.FindByName<Editor>(editor).Text = text);
        Phone.Answer("Ja");
        await Phone.Tap("Senden");
        await AppLauf.Warten(() => Formular == null, was: "Formular geschlossen");
    }

    /// <summary>
    /// Finds the first server message whose Bemerkung equals the text exactly, or null if there is
    /// none.
    /// </summary>
    static JObject AmServer(AppLauf lauf, string bemerkung) =>
        lauf.Daten.Lesen(d => d.Nachrichten.FirstOrDefault(n => (string)n["Bemerkung"] == bemerkung));

    [Fact]
    public async Task Liste_zeigt_die_Nachrichten_des_Servers_unter_ihrem_Monat_eigene_an_andere_von()
    {
        await using var lauf = await Starten();
        // The seeded message was sent by the device user, so it is expected under its own month
        // with "an". The other expected lines come from messages the fake server already holds.
        // Lesen needs a return value, hence the 0.
        lauf.Daten.Lesen(d =>
        {
            d.Nachrichten.Add(JObject.FromObject(new
            {
                Guid = "msg-eigen", Firma = "1", Personalnummer = "0", Art = "MSG", Gelesen = "T", Status = "", Von_Fa = "1", Von_Pnr = 4711,
                Von_Name = "Max Muster", An_Name = "Personalbüro", Geloescht = "F", Angelegt_Am = new DateTime(2026, 11, 20, 9, 0, 0),
                Datum = new DateTime(2026, 11, 20), Datum_Von = new DateTime(2026, 11, 20), Datum_Bis = new DateTime(2026, 11, 20), Bemerkung = "Bin krank.",
            }));
            return 0;
        });
        await NachrichtenOeffnen();

        string[] zeilen = (await Phone.OnUi(Phone.ShowScreen)).Split('\n');
        // Month names come from DateTime formatting, so this check follows the current culture.
        Assert.Contains(zeilen, z => z.Contains(new DateTime(2026, 12, 1).ToString("MMMM")) && z.Contains("von Personalbüro") && z.Contains("Ihr Urlaubsantrag für den 28.12. ist genehmigt."));
        Assert.Contains(zeilen, z => z.Contains(new DateTime(2026, 11, 1).ToString("MMMM")) && z.Contains("an Personalbüro") && z.Contains("Bin krank."));
        // Any other kind than "MSG" (the service's SMS) shows its date range and its text.
        string tag = new DateTime(2026, 12, 1).ToShortDateString();
        // The range renders as the short date, a separator and the same short date again, because
        // here from and to are the same day.
        Assert.Contains(zeilen, z => z.Contains($"{tag} | - | {tag}") && z.Contains("Baustelle Nord"));
    }

    [Fact]
    public async Task Neue_Nachricht_und_Antwort_gehen_an_den_Server_leerer_Text_wird_abgewiesen()
    {
        await using var lauf = await Starten();
        await NachrichtenOeffnen();

        var formular = await FormularOeffnen("Neue Nachricht");
        await Phone.Tap("Senden");
        Assert.Equal("Bitte geben Sie einen Text ein.", (await Phone.WaitForAlert()).Message);
        Phone.Answer("OK");

        await Senden(formular, "txtNachricht", "Komme heute später.");
        await AppLauf.Warten(() => AmServer(lauf, "Komme heute später.") != null, was: "neue Nachricht am Server");
        var neu = AmServer(lauf, "Komme heute später.");
        // A new message goes out as kind MSG with personnel number "0", addressed to the
        // configured recipient and sent from number 4711.
        Assert.Equal(("MSG", "0", "Personalbüro", 4711), ((string)neu["Art"], (string)neu["Personalnummer"], (string)neu["An_Name"], (int)neu["Von_Pnr"]));
        // After the upload, the local copy with the server's Guid must have an empty Status.
        await AppLauf.Warten(() => new Datenbank.DB().getNachrichten("1", "", default, false).Any(n => n.Guid == (string)neu["Guid"] && n.Status == ""),
            was: "Status der gesendeten Nachricht gelöscht");

        formular = await FormularOeffnen("Ihr Urlaubsantrag");
        await Senden(formular, "txtAntwort", "Danke!");
        await AppLauf.Warten(() => AmServer(lauf, "Danke!") != null, was: "Antwort am Server");
        // A reply carries the Guid of the message it answers in Guid_Von.
        Assert.Equal("msg-0002", (string)AmServer(lauf, "Danke!")["Guid_Von"]);
    }

    [Fact]
    public async Task Angehaengtes_Bild_erreicht_den_Server_mit_der_Synchronisation()
    {
        await using var lauf = await Starten();
        byte[] bild = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
        // The gallery picker returns this file, so the bytes that arrive at the server can be
        // compared with the bytes written here.
        Phone.GalleryPicture = Path.Combine(lauf.Ordner, "foto.png");
        File.WriteAllBytes(Phone.GalleryPicture, bild);
        await NachrichtenOeffnen();

        var formular = await FormularOeffnen("Neue Nachricht");
        await Phone.Tap("Anhang");
        await AppLauf.Warten(() => formular.FindByName<Image>("imageAnlage").Source != null, was: "Bild im Formular");
        await Senden(formular, "txtNachricht", "Schaden am Tor.");

        // The attachment goes up with the synchronisation, so this wait passes an explicit timeout
        // of 30.
        await AppLauf.Warten(() => lauf.Daten.Lesen(d => d.NachrichtenAnlagen.Count) > 0, 30, "Anlage am Server");
        var anlage = lauf.Daten.Lesen(d => d.NachrichtenAnlagen[0]);
        // The attachment is linked to its message by guid_sys_message and carries the picture as
        // Base64 in daten.
        Assert.Equal((string)AmServer(lauf, "Schaden am Tor.")["Guid"], (string)anlage["guid_sys_message"]);
        Assert.Equal(bild, Convert.FromBase64String((string)anlage["daten"]));

        // The service cannot be reached: the sync reports the message and its picture as not sent.
        await lauf.Server.StopAsync();
        formular = await FormularOeffnen("Neue Nachricht");
        await Phone.Tap("Anhang");
        await AppLauf.Warten(() => formular.FindByName<Image>("imageAnlage").Source != null, was: "Bild im Formular");
        await Senden(formular, "txtNachricht", "Tor klemmt.");
        await AppLauf.Warten(() =>
        {
            // Error alerts can queue one after another. Each one is answered so the sync can go on
            // to report the attachment.
            if (Phone.PendingAlert != null) Phone.Answer("OK");
            return Phone.Alerts.Any(a => a.Message.Contains("(Nachrichten-Anlage) ist ein Fehler aufgetreten"));
        }, 30, "Anlage als nicht gesendet gemeldet");
        Assert.Contains(await Phone.OnUi(() => Phone.Alerts.ToList()), a => a.Message.Contains("(Nachrichten) ist ein Fehler aufgetreten"));
    }
}

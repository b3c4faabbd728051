/*
 * Tests the NFC card registration flow of module 405. A hex serial is held to the phone and the
 * label shows it. The employee picker then opens and must load both server employees before any
 * test acts. One test searches, picks, names and saves a card, then checks the server copy, the
 * local record with its sync flag and the cleared form. The other puts a display password in front
 * of the list and checks search by number and by name.
 */
using Android;
using CaltaRo.Models;
using CaltaRo.Views;

namespace CaltaRo.Tests;

/// <summary>Module 405, job 15: an NFC card is read on NFCEinlesen, an employee chosen in MCArbeitnehmer, and the card saved and posted.</summary>
public class NFCEinlesenTests
{
    /// <summary>
    /// Null whenever the current page is not the NFC entry page, so waits can poll it safely during
    /// navigation.
    /// </summary>
    static NFCEinlesen Karte => AppLauf.Seite as NFCEinlesen;

    /// <summary>
    /// Renders each listed employee as number, first name and last name joined by spaces, and gives
    /// an empty array when the picker page or its list source is absent.
    /// </summary>
    static string[] Arbeitnehmer() =>
        ((AppLauf.Seite as MCArbeitnehmer)?.FindByName<ListView>("MyListView").ItemsSource as IEnumerable<Arbeitnehmer> ?? [])
            .Select(a => a.Personalnummer + " " + a.vorname + " " + a.nachname).ToArray();

    /// <summary>From the terminal's start: menu NFCEinlesen, the card held to the phone, then the employee picker.</summary>
    static async Task KarteLesenUndArbeitnehmerAuswahlOeffnen(string seriennummer)
    {
        await AppLauf.Warten(() => AppLauf.Seite is KstModus, was: "KstModus");
        await Phone.OpenMenu("NFCEinlesen");
        await AppLauf.Warten(() => Karte != null, was: "NFCEinlesen");
        // The dashed serial loses its dashes before hex decoding, so 04-A1-B2-C3-D4-E5-49 becomes
        // seven bytes. The label is then expected to show the dashed form again.
        await Phone.HoldTag(Convert.FromHexString(seriennummer.Replace("-", "")));
        await AppLauf.Warten(() => Karte?.FindByName<Label>("lblNFC") is { IsVisible: true } l && l.Text == seriennummer, was: "Seriennummer");
        await Phone.Tap("Bitte clicken Sie hier um eine*n Arbeitnehmer*in auszuwählen.");
        await AppLauf.Warten(() => AppLauf.Seite is MCArbeitnehmer, was: "MCArbeitnehmer");
        // the picker reads the employees from the server into var_pst
        await AppLauf.Warten(() => new Datenbank.DB().getArbeitnehmer("1", true).Count == 2, was: "Arbeitnehmer vom Server");
    }

    [Fact]
    public async Task Karte_wird_gelesen_dem_Arbeitnehmer_zugeordnet_gespeichert_und_an_den_Server_gesendet()
    {
        await using var lauf = await AppLauf.Starten("405", ben => ben.ScanNFC = true);
        await KarteLesenUndArbeitnehmerAuswahlOeffnen("04-A1-B2-C3-D4-E5-49");

        await Phone.Type("Suche ...", "Musterfrau");
        await AppLauf.Warten(() => Arbeitnehmer().SequenceEqual(["4712 Erika Musterfrau"]), was: "Suchergebnis");
        await Phone.Tap("Musterfrau");
        await AppLauf.Warten(() => Karte?.FindByName<Label>("lblNFC_AN").Text == "für Erika Musterfrau", was: "gewählte Arbeitnehmerin");
        await Phone.Type("Bezeichnung NFC-Karte", "Ausweis Erika");
        await Phone.Tap("Speichern NFC");
        var frage = await Phone.WaitForAlert();
        Assert.Equal("Möchten Sie den NFC-Eintrag speichern", frage.Message);
        Phone.Answer("Ja");

        // The server entry's pnr is read as a double, so it is compared with 4712 numerically.
        await AppLauf.Warten(() => lauf.Daten.Lesen(d => d.NFC.Any(n => (string)n["nfc"] == "04-A1-B2-C3-D4-E5-49" && (double)n["pnr"] == 4712 && (string)n["bez"] == "Ausweis Erika")), was: "Karte beim Server (putnfc)");
        var karte = new Datenbank.DB().GetNFC("1", "04-A1-B2-C3-D4-E5-49", 0);
        Assert.Equal(4712, karte.pnr);
        Assert.Equal("Ausweis Erika", karte.bez);
        Assert.True(karte.sync);
        // After saving, the form is cleared, which shows here as the serial label becoming hidden.
        await AppLauf.Warten(() => Karte?.FindByName<Label>("lblNFC").IsVisible == false, was: "Eingabe geleert");
    }

    [Fact]
    public async Task Arbeitnehmerauswahl_mit_Kennwort_zeigt_die_Liste_erst_nach_dem_richtigen_und_die_Suche_findet_Name_oder_Nummer()
    {
        await using var lauf = await AppLauf.Starten("405", ben => { ben.ScanNFC = true; ben.AnzeigePsw = "1234"; });
        await KarteLesenUndArbeitnehmerAuswahlOeffnen("04-A1-B2-C3-D4-E5-50");

        await Phone.Type("********", "0000");
        await Phone.Tap("OK");
        await AppLauf.Warten(() => Phone.Toasts.Contains("Bitte überprüfen Sie das Kennwort."), was: "falsches Kennwort");
        // Read on the UI thread: after a wrong password the list must still be empty.
        Assert.Empty(await Phone.OnUi(Arbeitnehmer));

        await Phone.Type("********", "1234");
        await Phone.Tap("OK");
        await AppLauf.Warten(() => Arbeitnehmer().Length == 2, was: "Liste nach dem richtigen Kennwort");

        await Phone.Type("Suche ...", "4711");
        await AppLauf.Warten(() => Arbeitnehmer().SequenceEqual(["4711 Max Mustermann"]), was: "Suche nach der Nummer");
        await Phone.Type("Suche ...", "Erika");
        await AppLauf.Warten(() => Arbeitnehmer().SequenceEqual(["4712 Erika Musterfrau"]), was: "Suche nach dem Namen");
    }
}

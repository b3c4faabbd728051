/*
 * Checks which start page and which visible menu entries the app shows. With an empty data folder
 * it must show the welcome page, the three always-visible entries and module 402 as the default.
 * With a stored module it must show that module's start page and menu.
 */
using Android;
using CaltaRo.Models;

namespace CaltaRo.Tests;

public class StartTests
{
    /// <summary>
    /// Flattens the shell's items, sections and contents and keeps only the visible titles in shell
    /// order, so the expected arrays are compared in order.
    /// </summary>
    static async Task<string[]> Menue() => await Phone.OnUi(() =>
        Shell.Current.Items.SelectMany(i => i.Items).SelectMany(s => s.Items).Where(c => c.IsVisible).Select(c => c.Title).ToArray());

    [Fact]
    public async Task Leerer_Datenordner_zeigt_die_Willkommensseite_und_nur_die_immer_sichtbaren_Menuepunkte()
    {
        await using var lauf = await AppLauf.Starten();
        await AppLauf.Warten(() => AppLauf.Seite is MainPage, was: "Willkommensseite");

        string bildschirm = await Phone.OnUi(Phone.ShowScreen);
        Assert.Contains("Herzlich Willkommen", bildschirm);
        Assert.Contains("Anmelden", bildschirm);
        Assert.Equal(new[] { "Willkommen", "Nachrichten", "Info" }, await Menue());
        Assert.Equal("402", Deklarationen.Modul);
    }

    [Theory]
    [InlineData("402", typeof(ItemsPage), new[] { "Willkommen", "Urlaubsantrag", "Krankmeldung", "Zeiterfassung", "Arbeitsplan", "Nachrichten", "Info" })]
    [InlineData("405", typeof(KstModus), new[] { "Willkommen", "NFCEinlesen", "Kostenstellenmodus", "Nachrichten", "Info" })]
    public async Task Gespeichertes_Modul_zeigt_seine_Menuepunkte(string modul, Type startseite, string[] menue)
    {
        await using var lauf = await AppLauf.Starten(modul);
        await AppLauf.Warten(() => startseite.IsInstanceOfType(AppLauf.Seite), was: startseite.Name);

        Assert.Equal(menue, await Menue());
    }
}

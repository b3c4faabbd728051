/*
 * Tests the work-plan screen (Zeitenanzeige). Planned times come from the web-service data of the
 * run and recorded times from the phone database. ArbeitsplanOeffnen starts behind the licence
 * check with module 402 and lets a test seed data before the menu is opened. It then waits until
 * the list has items. The row helpers find a cell by the date in its binding context and join its
 * visible label texts with " | ". Assertions can then compare plain strings.
 */
using Android;
using CaltaRo.Models;
using Newtonsoft.Json.Linq;

namespace CaltaRo.Tests;

public class ArbeitsplanTests
{
    /// <summary>
    /// Read once, so every row and month name in these tests is worked out from the same day.
    /// </summary>
    static readonly DateTime Heute = DateTime.Today;

    /// <summary>Behind the licence check, with the web service's version that the passed check read; then menu "Arbeitsplan".</summary>
    static async Task<AppLauf> ArbeitsplanOeffnen(Action<AppLauf> vorher = null)
    {
        // AnzeigeIst and MonatssummeArbeitsplan are set, as the later assertions on recorded times
        // and the month's total expect.
        var lauf = await AppLauf.Starten("402", ben => { ben.AnzeigeIst = true; ben.MonatssummeArbeitsplan = true; });
        await AppLauf.Warten(() => AppLauf.Seite is ItemsPage, was: "ItemsPage");
        // Seeding runs before the menu opens, so the page's first load already finds the data. The
        // lock on the Daten object is held while the seed changes it.
        lock (lauf.Daten) vorher?.Invoke(lauf);
        await Phone.OpenMenu("Arbeitsplan");
        // The page can be current before its data is in; a set ItemsSource marks the end of the
        // first load.
        await AppLauf.Warten(() => AppLauf.Seite is Zeitenanzeige && Liste().ItemsSource != null, was: "Arbeitsplan geladen");
        return lauf;
    }

    /// <summary>
    /// Adds one planned row to the web-service data. The guid carries the date, so each seeded day
    /// has its own. Only symbol "U" gets the reason "Urlaub", which the day's row then shows.
    /// </summary>
    internal static void Soll(AppLauf lauf, DateTime tag, string beginn, string ende, string symbol) =>
        lauf.Daten.Soll.Add(JObject.FromObject(new
        {
            fa = "1", pnr = 4711, kst = 200, loa = 0, datum = tag, guid = "soll-test-" + tag.ToString("yyyyMMdd"), beginn, ende,
            pause = "", dauer = 8.0, symbol, kstbez = "Baustelle Nord", grund = symbol == "U" ? "Urlaub" : "",
        }));

    /// <summary>A time recorded on the phone (as clocking in and out leaves it in Neg_ZErf_Imp).</summary>
    static Zeiterfassung Ist(DateTime tag, string beginn, string ende, bool gesendet) =>
        new() { fa = "1", pnr = 4711, kst = 100, datum = tag, guid = Guid.NewGuid().ToString(), beginn = beginn, ende = ende, sync = gesendet };

    /// <summary>
    /// Takes the first ListView under the current page; like the other visual-tree helpers, it must
    /// run on the UI thread.
    /// </summary>
    internal static ListView Liste() => ((IVisualTreeElement)AppLauf.Seite).GetVisualTreeDescendants().OfType<ListView>().First();

    /// <summary>
    /// Walks the templated cells by index and returns the first whose ZeiterfassungArbeitsplan has
    /// the given date, or null if no cell has it.
    /// </summary>
    internal static ViewCell Zelle(DateTime tag)
    {
        var zellen = ((ITemplatedItemsView<Cell>)Liste()).TemplatedItems;
        return (ViewCell)Enumerable.Range(0, zellen.Count).Select(i => zellen[i]).FirstOrDefault(z => ((ZeiterfassungArbeitsplan)z.BindingContext).datum == tag);
    }

    /// <summary>What the row of the day shows: its visible texts (on the UI thread).</summary>
    internal static string ZeileText(DateTime tag) => Zelle(tag) is { } zelle ? string.Join(" | ", Texte(zelle.View)) : "";

    /// <summary>
    /// Runs ZeileText on the UI thread; an empty string means the day has no row.
    /// </summary>
    static Task<string> Zeile(DateTime tag) => Phone.OnUi(() => ZeileText(tag));

    /// <summary>
    /// Depth-first over the visual tree. A hidden element drops its whole subtree, and each Label
    /// with non-blank text yields that text trimmed, in tree order.
    /// </summary>
    static IEnumerable<string> Texte(Element e)
    {
        if (e is VisualElement { IsVisible: false }) yield break;
        if (e is Label l && !string.IsNullOrWhiteSpace(l.Text)) yield return l.Text.Trim();
        foreach (var kind in ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>())
            foreach (var t in Texte(kind)) yield return t;
    }

    /// <summary>
    /// Counts only labels whose parent is a ContentView inside a visible StackLayout, which is
    /// where the monthly total sits; their texts are joined with spaces.
    /// </summary>
    static Task<string> Monatssumme() => Phone.OnUi(() =>
        string.Join(" ", ((IVisualTreeElement)AppLauf.Seite).GetVisualTreeDescendants().OfType<Label>()
            .Where(l => l.Text != null && l.Parent is ContentView { Parent: StackLayout { IsVisible: true } }).Select(l => l.Text)));

    /// <summary>A long press on the day's row, then its context action.</summary>
    internal static Task Kontextaktion(DateTime tag, string aktion) => Phone.OnUi(() =>
        ((IMenuItemController)Zelle(tag).ContextActions.First(m => m.Text == aktion)).Activate());

    [Fact]
    public async Task Arbeitsplan_zeigt_Soll_und_Ist_Urlaub_und_Monatssumme_und_laedt_beim_Ziehen_den_Vormonat()
    {
        // Gives the first day of the month before. From any day in a month it gives the 1st of the
        // previous month, and from January it gives December of the previous year.
        DateTime vormonat = new DateTime(Heute.Year, Heute.Month, 1).AddMonths(-1);
        await using var lauf = await ArbeitsplanOeffnen(l =>
        {
            // Today 07:00 to 15:00 is 8 hours and the previous month's 08:00 to 12:00 is 4, the
            // two totals asserted below. Tomorrow has a planned shift, and the day after and the
            // 1st of the previous month are Urlaub.
            new Datenbank.DB().setZeiterfassung(Ist(Heute, "07:00", "15:00", true));
            new Datenbank.DB().setZeiterfassung(Ist(vormonat.AddDays(1), "08:00", "12:00", true));
            Soll(l, Heute.AddDays(1), "09:15", "17:45", "");
            Soll(l, Heute.AddDays(2), "", "", "U");
            Soll(l, vormonat, "", "", "U");
        });
        // The list can be shown before the planned times are in it, so this waits for tomorrow's
        // planned start.
        await AppLauf.Warten(() => ZeileText(Heute.AddDays(1)).Contains("09:15"), was: "Soll von morgen");

        // The first row of a month also carries the month name and day 01.
        Assert.StartsWith(Heute.ToString("MMMM") + " | 01 |", await Zeile(new DateTime(Heute.Year, Heute.Month, 1)));
        // A row reads begin, dash, end, then the duration: 07:00 to 15:00 gives 08:00.
        Assert.Contains("07:00 | - | 15:00 | 08:00", await Zeile(Heute));
        Assert.Contains("Baustelle Nord | Beginn | Soll | 09:15 | - | 17:45 | 08:00", await Zeile(Heute.AddDays(1)));
        Assert.Contains("Urlaub", await Zeile(Heute.AddDays(2)));
        Assert.Equal($"Summe Ist-Stunden {Heute:MMMM}: 08:00", await Monatssumme());

        // Pulling the list loads the month before from the server and the database.
        await Phone.OnUi(() => Liste().SendRefreshing());
        // SendRefreshing acts as the pull gesture. The first item becoming the 1st of the previous
        // month shows the older month was put in front.
        await AppLauf.Warten(() => ((ZeiterfassungArbeitsplan)((IEnumerable<object>)Liste().ItemsSource).First()).datum == vormonat, was: "Vormonat");
        Assert.StartsWith(vormonat.ToString("MMMM") + " | 01 |", await Zeile(vormonat));
        Assert.Contains("Urlaub", await Zeile(vormonat));
        Assert.Contains("08:00 | - | 12:00 | 04:00", await Zeile(vormonat.AddDays(1)));
        Assert.Equal($"Summe Ist-Stunden {vormonat:MMMM}: 04:00", await Monatssumme());

        // Scrolled down until today's row leaves the screen: the total is the current month's.
        await Phone.OnUi(() => Liste().SendCellDisappearing(Zelle(Heute)));
        // Once today's cell has disappeared, the total is the current month's again: 08:00 from
        // today's shift alone.
        Assert.Equal($"Summe Ist-Stunden {Heute:MMMM}: 08:00", await Monatssumme());
    }

    [Fact]
    public async Task Senden_schickt_die_ungesendeten_Zeiten_an_den_Server()
    {
        await using var lauf = await ArbeitsplanOeffnen();
        // Two unsent times (sync false) of 2 and 2.5 hours.
        var zeiten = new[] { Ist(Heute, "07:00", "09:00", false), Ist(Heute, "09:30", "12:00", false) };

        // Recorded and sent in one go, before the background sync of the time-recording page takes them.
        await Phone.OnUi(() => { foreach (var z in zeiten) new Datenbank.DB().setZeiterfassung(z); return Phone.Tap("Senden"); });
        // The message counts the times that were found and sent: 2.
        var alert = await Phone.WaitForAlert();
        Assert.Equal("Es wurde/n 2 Zeit/en erfolgreich gesendet.", alert.Message);
        Phone.Answer("OK");
        // The service now holds exactly these two guids; both sides are sorted, so the order of
        // sending does not matter.
        Assert.Equal(zeiten.Select(z => z.guid).Order(), lauf.Daten.Lesen(d => d.Zeiterfassungen.Select(z => (string)z["guid"]).Order().ToList()));
        // Afterwards this database query finds none of the sent times.
        Assert.Empty(new Datenbank.DB().getZeiterfassung("1", 0, "4711", default, true, "", false, false));

        // With nothing left to send, a second Senden only reports that no times were found.
        await Phone.Tap("Senden");
        Assert.Equal("Es wurden keine Zeiten zum Senden gefunden.", (await Phone.WaitForAlert()).Message);
        Phone.Answer("OK");

        // The service cannot be reached: the time is not reported as sent.
        await lauf.Server.StopAsync();
        // The server is stopped, so sending the new unsent time fails, and the alert starts with
        // the failure text.
        await Phone.OnUi(() => { new Datenbank.DB().setZeiterfassung(Ist(Heute, "13:00", "15:00", false)); return Phone.Tap("Senden"); });
        Assert.StartsWith("Zeiten konnten nicht gesendet werden", (await Phone.WaitForAlert()).Message);
        Phone.Answer("OK");
    }

    [Fact]
    public async Task Urlaub_fuer_einen_Tag_beantragen_und_den_zusammenhaengenden_Urlaub_stornieren()
    {
        // The Urlaub days at two and three days from today form one leave block.
        await using var lauf = await ArbeitsplanOeffnen(l => { Soll(l, Heute.AddDays(2), "", "", "U"); Soll(l, Heute.AddDays(3), "", "", "U"); });
        await AppLauf.Warten(() => ZeileText(Heute.AddDays(3)).Contains("Urlaub"), was: "Urlaub im Plan");

        // Tomorrow has no leave, so cancelling there only shows the not-found alert.
        await Kontextaktion(Heute.AddDays(1), "stornieren");
        var alert = await Phone.WaitForAlert();
        Assert.Equal(("Urlaub stornieren", "Es wurde kein Urlaub zum stornieren gefunden."), (alert.Title, alert.Message));
        Phone.Answer("OK");

        // Cancelling from the first leave day opens UrlaubPage with the range from day 2 to day 3,
        // the whole block.
        await Kontextaktion(Heute.AddDays(2), "stornieren");
        await AppLauf.Warten(() => AppLauf.Seite is UrlaubPage, was: "Stornierung");
        Assert.Equal(("Urlaubsantrag stornieren", Heute.AddDays(2), Heute.AddDays(3)), await Phone.OnUi(() =>
            (AppLauf.Seite.FindByName<Label>("lblUrlaubsantrag").Text, AppLauf.Seite.FindByName<DatePicker>("dpDatumVon").Date.Value, AppLauf.Seite.FindByName<DatePicker>("dpDatumBis").Date.Value)));

        await Phone.Back();
        await AppLauf.Warten(() => AppLauf.Seite is Zeitenanzeige, was: "zurück im Arbeitsplan");
        // Day 5 has no seeded plan row; requesting leave there pre-fills a one-day range.
        await Kontextaktion(Heute.AddDays(5), "beantragen");
        await AppLauf.Warten(() => AppLauf.Seite is UrlaubPage, was: "Urlaubsantrag");
        Assert.Equal(("Urlaubsantrag", Heute.AddDays(5), Heute.AddDays(5)), await Phone.OnUi(() =>
            (AppLauf.Seite.FindByName<Label>("lblUrlaubsantrag").Text, AppLauf.Seite.FindByName<DatePicker>("dpDatumVon").Date.Value, AppLauf.Seite.FindByName<DatePicker>("dpDatumBis").Date.Value)));
    }
}

/*
 * Runs the app in NFC mode through sleep and return. The NFC reader must go off on Home and come
 * back on Return, and the back key must ask before closing.
 */
using Android;
using CaltaRo.Models;

namespace CaltaRo.Tests;

/// <summary>Job 24: sleep, resume and the back key in NFC mode.</summary>
public class LebenszyklusTests
{
    [Fact]
    public async Task Schlaf_schaltet_NFC_aus_Rueckkehr_wieder_an_und_Zurueck_schliesst_nach_Frage()
    {
        await using var lauf = await AppLauf.Starten("402", ben => ben.ScanNFC = true);
        await AppLauf.Warten(() => AppLauf.Seite is ItemsPage && Deklarationen.nFCGarraRio != null, was: "ItemsPage im NFC-Modus");

        await Phone.Home();
        Assert.False(Deklarationen.nFCGarraRio.NfcIsEnabled);
        await Phone.Return();
        Assert.True(Deklarationen.nFCGarraRio.NfcIsEnabled);

        Phone.Answer("Ja");
        await Phone.Back();
        // Waits at most ten seconds for the run to end, so a missing close fails the assertion on
        // Ended instead of hanging the test.
        await Task.WhenAny(Phone.Ended, Task.Delay(10000));
        Assert.Equal("Möchten Sie GarraRio schließen?", Phone.Alerts.Single().Message);
        Assert.True(Phone.Ended.IsCompleted);
    }
}

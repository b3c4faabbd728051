/*
 * Calls the app's push service directly, off the UI thread as the push client would, and checks
 * where its results end up. A new token is written to Preferences at once, reaches Deklarationen
 * after a restart and reaches the server after a sync. A received message posts a notification
 * whose tap starts MainActivity with the NavigationID from the message data. This also holds when
 * the message has no title or text.
 */
using Android;
using CaltaRo.Models;
using CaltaRo.Platforms.Android.Services;
using Firebase.Messaging;

namespace CaltaRo.Tests;

/// <summary>Job 23: push notifications through the app's FirebaseService, as the push service hands them over.</summary>
public class PushTests
{
    static async Task<AppLauf> Starten()
    {
        var lauf = await AppLauf.Starten("402", ben => ben.VersionWebService = "6.0003.107");
        await AppLauf.Warten(() => AppLauf.Seite is ItemsPage, was: "ItemsPage");
        return lauf;
    }

    [Fact]
    public async Task Neuer_Token_erreicht_Preferences_die_App_und_mit_der_Synchronisation_den_Server()
    {
        await using var lauf = await Starten();

        await Task.Run(() => new FirebaseService().OnNewToken("token-4711"));
        Assert.Equal("token-4711", Preferences.Get("DeviceToken", ""));

        // Restarting the run is what brings the stored token into Deklarationen.Token here.
        await lauf.Neustart();
        await AppLauf.Warten(() => AppLauf.Seite is ItemsPage, was: "ItemsPage nach dem Neustart");
        Assert.Equal("token-4711", Deklarationen.Token);
        await AppLauf.Warten(() => lauf.Daten.Lesen(d => d.PushNachrichten.Any(p => (string)p["pnr"] == "4711" && (string)p["Token"] == "token-4711")), 30, "Token am Server");
    }

    [Fact]
    public async Task Push_Nachricht_erscheint_als_Benachrichtigung_die_die_App_oeffnet()
    {
        await using var lauf = await Starten();
        // The app is sent to the background first, so the message must arrive as a system
        // notification.
        await Phone.Home();

        await Task.Run(() => new FirebaseService().OnMessageReceived(new RemoteMessage("GarraRio", "Neue Nachricht vom Personalbüro",
            new Dictionary<string, string> { ["NavigationID"] = "Nachrichten" })));
        var benachrichtigung = Phone.Notifications.Single();
        Assert.Equal(("GarraRio", "Neue Nachricht vom Personalbüro"), (benachrichtigung.Title, benachrichtigung.Text));

        await Phone.TapNotification(benachrichtigung);
        // Tapping must start MainActivity, and the message's NavigationID must end up in
        // Preferences.
        await AppLauf.Warten(() => Preferences.Get("NavigationID", "") == "Nachrichten", was: "MainActivity erhält die Benachrichtigung");
        Assert.Equal(typeof(MainActivity), Phone.StartedActivities.Single().Component);

        // A data-only message (no notification part): its data still opens the app where it says.
        await Task.Run(() => new FirebaseService().OnMessageReceived(new RemoteMessage(null, null,
            new Dictionary<string, string> { ["NavigationID"] = "Arbeitsplan" })));
        await Phone.TapNotification(Phone.Notifications.Single());
        await AppLauf.Warten(() => Preferences.Get("NavigationID", "") == "Arbeitsplan", was: "MainActivity erhält die Daten-Nachricht");
    }
}

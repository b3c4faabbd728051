/*
 * Code-behind for a start page that rebuilds its XAML each time it appears and pushes a ScanPage
 * when the WebApi reports no registered user. It also offers buttons to start login through
 * ScanPage, which needs an internet connection. A further button opens FehlerPage behind a
 * password prompt built from the current date, and another emails the combined error logs. The
 * constructor fills the shared static message and SDK services in Deklarationen, and the
 * back-button and log-sending paths later use the message service. On Android, quitting takes two
 * back presses within two seconds.
 */
using System.ComponentModel;
using Microsoft.Extensions.DependencyInjection;

namespace CaltaRo;

[DesignTimeVisible(false)]
public partial class AboutPage : ContentPage
{
    /// <summary>
    /// Prefix for LogError entries, so each one reads as AboutPage.&lt;method&gt;.
    /// </summary>
    string msLog = "";
    /// <summary>
    /// Back-press flag on Android. 1 means a first press happened in the last two seconds, and 0
    /// means no pending press.
    /// </summary>
    int miAppVerlassen = 0;

    /// <summary>
    /// Resolves the services through the current main page's MauiContext, and only when the static
    /// slots are still empty. If any link in that chain is null, the slot stays null. Exceptions
    /// are swallowed.
    /// </summary>
    public AboutPage()
    {
        msLog = "AboutPage";
        try
        {
            if (CaltaRo.Models.Deklarationen.gIMessage == null)
                CaltaRo.Models.Deklarationen.gIMessage = Microsoft.Maui.Controls.Application.Current?.MainPage?.Handler?.MauiContext?.Services.GetService<CaltaRo.Services.IMessage>();
            if (CaltaRo.Models.Deklarationen.gISdk == null)
                CaltaRo.Models.Deklarationen.gISdk = Microsoft.Maui.Controls.Application.Current?.MainPage?.Handler?.MauiContext?.Services.GetService<CaltaRo.Services.ISdk>();

        }
        catch { }
    }

    protected override void OnDisappearing() { }

    protected override void OnAppearing()
    {

        // InitializeComponent runs on every appearance rather than in the constructor, so the XAML
        // tree and its AboutViewModel binding context are rebuilt each time the page shows. The XAML
        // adds the page's resources (Primary, ...) again, so they are cleared first.
        Resources.Clear();
        InitializeComponent();
        base.OnAppearing();

        // Navigiere zu ScanPage, wenn keine Anmeldung besteht.
        CaltaRo.Services.WebApi wbs = new CaltaRo.Services.WebApi();
        // scanp is built only when the user settings or one of the three name/number fields is
        // missing. Otherwise null is passed to PushAsync. The push is not awaited.
        if (!wbs.BenutzerAngelegt)
        {
            ScanPage scanp = null;
            if (wbs.benutzerEinstellungen == null || wbs.benutzerEinstellungen.Personalnummer == null || wbs.benutzerEinstellungen.Personalnummer_Name == null || wbs.benutzerEinstellungen.Benutzername == null)
            {
                scanp = new ScanPage(CaltaRo.Models.Deklarationen.GarraRio_Scan_Lizenz, "", "", "", 0, "", 0, 0);
            }

            Navigation.PushAsync(scanp);
        }

        try
        {
            // The password-protection flag is reset to false every time the page appears.
            CaltaRo.Models.Deklarationen.gbPasswortSchutzANOK = false;
        }
        catch (System.Exception ex)
        {
            CaltaRo.Services.base_.LogError(msLog + ".OnAppearing", ex.Message);
        }
    }

    /// <summary>
    /// Asks the user to confirm deleting the login. On "Ja" it starts AnmeldungVerarbeitenAsync
    /// without awaiting it. It returns true whichever answer is given.
    /// </summary>
    private async Task<bool> FrageAsync()
    {
        var bLoeschen = await DisplayAlert("Anmeldung", "Möchten sie die Anmeldung löschen?", "Ja", "Nein");
        if (bLoeschen == true)
        {
            AnmeldungVerarbeitenAsync();
        }
        return true;
    }

    /// <summary>
    /// Im Android Gerät ist der ZÜrück-Button, wenn Du die App schließen willst.
    /// </summary>
    /// <returns></returns>
    protected override bool OnBackButtonPressed()
    {
        // Returning true consumes the back press, and false lets the platform's default back
        // handling run. If an exception occurs, the value set so far is returned after logging.
        bool rval = true;
        try
        {
            if (Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.Android)
            {
                // Second press inside the two-second window: the app quits and the press is not
                // consumed.
                if (miAppVerlassen >= 1)
                {
                    rval = false;
                    if (Microsoft.Maui.Controls.Application.Current != null) Microsoft.Maui.Controls.Application.Current.Quit();
                }
                else
                {
                    // Meldung ausgeben.
                    CaltaRo.Models.Deklarationen.gIMessage.LongAlert("App verlassen? Nochmal tippen");

                    // After a first press, a background task waits 2000 ms and then clears the
                    // flag on the main thread. A second press must arrive within that window to
                    // quit.
                    miAppVerlassen = 1;
                    Task.Run(async () =>
                                {
                                    await Task.Delay(2000);
                                    Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => miAppVerlassen = 0);
                                });
                }

            }
            else
            {
                // On other platforms the page does not intercept back navigation.
                rval = false;
            }
        }
        catch (System.Exception ex)
        {
            CaltaRo.Services.base_.LogError(msLog + ".OnBackButtonPressed", ex.Message);
        }
        return rval;
    }


    /// <summary>
    /// Vorhandenen Anmeldung suchen und verarbeiten
    /// </summary>
    /// <returns></returns>
    private async Task AnmeldungVerarbeitenAsync()
    {
        try
        {
            // Without internet, an alert is shown instead of opening the ScanPage.
            if (CaltaRo.Services.base_.getInternet())
            {
                // wenn Anmeldung besteht, Anmeldung wird erfolgreich sein
                AufrufScanSeite();
            }
            else
            {
                await DisplayAlert("GarraRio", "Eine Anmledung ohne Internetverbindung ist nicht möglich. Bitte überprüfen sie ihr Internetverbindung.", "OK");
            }
        }
        catch (System.Exception ex)
        {
            CaltaRo.Services.base_.LogError(msLog + "AnmeldungVerarbeitenAsync.Fehler: ", ex.Message);
        }

    }

    // Aufruf der ScanPage
    private void AufrufScanSeite()
    {
        try
        {
            ScanPage scanp = null;
            // The ScanPage gets the license constant and empty or zero values for the remaining
            // arguments. The push is not awaited.
            scanp = new ScanPage(CaltaRo.Models.Deklarationen.GarraRio_Scan_Lizenz, "", "", "", 0, "", 0, 0);
            Navigation.PushAsync(scanp);
        }
        catch (System.Exception ex)
        {
            CaltaRo.Services.base_.LogError(msLog + ".AufrufScanSeite", ex.Message);
        }
    }

    // Aktion
    private async void ProtokollSeiteAufrufenAsync(object sender, EventArgs args)
    {
        try
        {
            string sPasswort = await DisplayPromptAsync("Sicherheitsabfrage", "Bitte geben Sie das Passwort ein.", "OK", "Cancel");
            DateTime jetzt = CaltaRo.Services.base_.DatumEuropa();
            if (sPasswort != null)
            {
                // The entry must equal the two-digit day followed by the two-digit month of
                // DatumEuropa. For example, 5 March gives "0503". A cancelled prompt returns null
                // and does nothing.
                if (sPasswort.Equals(jetzt.Day.ToString("00") + jetzt.Month.ToString("00")))
                {
                    CaltaRo.Views.FehlerPage fehlerp = null;
                    fehlerp = new CaltaRo.Views.FehlerPage();
                    Navigation.PushAsync(fehlerp);
                }
            }
        }
        catch (System.Exception ex)
        {
            CaltaRo.Services.base_.LogError(msLog + ".ProtokollSeiteAufrufenAsync", ex.Message);
        }
    }

    private async void OnFehlerButtonClicked(object sender, EventArgs args)
    {
        try
        {
            if (CaltaRo.Services.base_.getInternet())
            {
                // The report starts with the Android error log, followed by a blank line and the
                // app's own LogWriter log.
                System.Text.StringBuilder msMessage = new System.Text.StringBuilder(CaltaRo.Models.Deklarationen.gIMessage.getLesenAndroidErrorLog());
                CaltaRo.Models.LogWriter log = new CaltaRo.Models.LogWriter("", "", false);
                msMessage.Append("\n\n" + log.LogRead());
                // Protokoll
                string lsMessage = CaltaRo.Services.base_.EmailSendenAsync("Protokoll", "Protokoll anzeigen", null, false, msMessage.ToString());
                // An empty string from EmailSendenAsync means the mail was handed off. Any other
                // text is the error shown to the user.
                if (lsMessage.Length == 0)
                {
                    // The app log is cleared only once the mail app took it, so it is kept when
                    // sending fails.
                    log.LogDelete("");
                    await DisplayAlert("GarraRio", "Protokoll wurde erfolgreich gesendet.", "OK");
                }
                else
                {
                    await DisplayAlert("GarraRio", "Protokoll konnte nicht gesendet werden. Fehler " + lsMessage, "OK");
                }
            }
            else
            {
                await DisplayAlert("GarraRio", "Bitte überprüfen sie ihr Internetstatus.", "OK");
            }
        }
        catch (System.Exception ex)
        {
            CaltaRo.Services.base_.LogError(msLog + ".OnFehlerButtonClicked", ex.Message);
        }
    }

    private void OnScanButtonClicked(object sender, EventArgs args)
    {
        try
        {
            // This try only catches exceptions thrown before the method's first await.
            // AnmeldungVerarbeitenAsync logs its own failures.
            AnmeldungVerarbeitenAsync();
        }
        catch (System.Exception ex)
        {
            CaltaRo.Services.base_.LogError(msLog + ".OnScanButtonClicked", ex.Message);
        }
    }
}

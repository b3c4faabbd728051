/*
 * Runs the start page of the time-tracking app. On construction it loads the stored device token
 * and resolves the message and SDK services into the shared static Deklarationen state. On each
 * appearance it requests camera permission (and sometimes location), sets the title from the
 * network state, and routes a registered user to the Zeiterfassung or Kostenstellenmodus shell
 * route. When no user exists yet on iOS, a one-second timer polls the stored settings until a
 * login succeeds, and then the start sequence runs the license check and may create NFC handling.
 * A two-second timer watches the login result, and the timers stop when OnDisappearing,
 * AktualisierenBenutzer or the license methods clear their shared boolean flags.
 */
using CaltaRo.Datenbank;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using CaltaRo.Services;
using System.Threading.Tasks;
using CaltaRo.Models;
using System.Web;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Devices;
using static Microsoft.Maui.Storage.Preferences;
using System.Numerics;
using Microsoft.Extensions.DependencyInjection;

namespace CaltaRo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class MainPage : ContentPage
    {
        static public string MIME_TYPE = "application/de.obvelix_software.garrario_ext";
        /// <summary>
        /// Prefix for every log entry written by this page; each handler appends its own method
        /// name.
        /// </summary>
        private string msLog = "WillkommenPage";
        private string msTitle = "GarraRio Zeiterfassung";
        private CaltaRo.Services.WebApi webApi = new CaltaRo.Services.WebApi();
        /// <summary>
        /// While true, the iOS polling timer started in OnAppearing keeps running;
        /// AktualisierenBenutzer and OnDisappearing clear it so the timer stops at its next check.
        /// </summary>
        private bool mbTScanTimerBenutzer;
        /// <summary>
        /// Camera permission status from the latest check in PermissionsFotoLocation, which also
        /// returns it.
        /// </summary>
        private PermissionStatus mvPermissionStatusCamera;
        private bool mbSchwererFehlerMeldungNurEinmal = true;
        private string msUnerwarteterFehler = "Es ist ein unerwarteter Fehler aufgetreten. Bitte kontaktieren Sie ihren Systemadministrator.";
        /// <summary>
        /// True while the two-second license timer should keep ticking; AktualisierenLizenz clears
        /// it on a failed login, and LizenzAlertTimerAus clears it as well.
        /// </summary>
        private bool mbTLizenz;
        private DB mdb = new DB();
        /// <summary>
        /// Set once the failed-login dialog has been shown, so later ticks don't stack more
        /// dialogs; only LizenzAlertTimerAus resets it.
        /// </summary>
        private bool mbTLizenzAlert;


        public MainPage()
        {
           
            InitializeComponent();

            // Keeps the title in step with network changes between appearances; OnAppearing sets
            // the first title.
            Microsoft.Maui.Networking.Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            try
            {
                string DeviceToken = "123";

               
                // A missing key yields an empty token instead of the initial value, so
                // Deklarationen.Token ends up as either the stored preference or empty.
                if (Preferences.ContainsKey("DeviceToken"))
                {
                    DeviceToken = Preferences.Get("DeviceToken", ""); //defaultValue
                }
                else
                {
                  
                    DeviceToken = "";
                }

                Deklarationen.Token = DeviceToken;

            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".MainPage", ex.Message);
            }


            try
            {
                // Resolved through the current main page's handler context; any null link in that
                // chain leaves the service null, and because assignment only happens while the
                // shared field is null, a later construction can still fill it in.
                if (Deklarationen.gIMessage == null)
                {
                    Deklarationen.gIMessage = Microsoft.Maui.Controls.Application.Current?.MainPage?.Handler?.MauiContext?.Services.GetService<CaltaRo.Services.IMessage>();
                }

                if (Deklarationen.gISdk == null)
                {
                    Deklarationen.gISdk = Microsoft.Maui.Controls.Application.Current?.MainPage?.Handler?.MauiContext?.Services.GetService<CaltaRo.Services.ISdk>();
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".MainPage Handler " , ex.Message);
            }



        }


        /// <summary>
        /// Returning true marks the back press as handled. mbResult starts as true, so an exception
        /// also swallows the back press.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            bool mbResult = true;
            try
            {

                // A fresh WebApi instance supplies the settings; only on Android with NFC scanning
                // enabled is back intercepted and replaced by a quit confirmation.
                WebApi mWebApi = new WebApi();
                //Force close
                if (mWebApi != null && mWebApi.benutzerEinstellungen != null && (DeviceInfo.Platform == DevicePlatform.Android && mWebApi.benutzerEinstellungen.ScanNFC == true))
                {



                    // The override must answer synchronously, so the confirmation runs later on
                    // the main thread after this method has already returned true.
                    Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        bool snResult = await this.DisplayAlert("GarraRio", "Möchten Sie GarraRio schließen?", "Ja", "Nein");
                        if (snResult == true)
                        {
                            if (Microsoft.Maui.Controls.Application.Current != null)
                            {
                                Microsoft.Maui.Controls.Application.Current.Quit();
                            }
                        }
                    });


                }
                else
                {
                    // Other platforms or settings fall back to the default back navigation.
                    mbResult = false;
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".OnBackButtonPressed", ex.Message);
            }
            return mbResult;

        }
        /// <summary>
        /// Example: with the title "GarraRio Zeiterfassung", losing internet appends
        /// Deklarationen.GarraRio_Offline, and regaining it restores the plain title.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object? sender, Microsoft.Maui.Networking.ConnectivityChangedEventArgs e)
        {
            try
            {

                if (e.NetworkAccess == NetworkAccess.Internet)
                {
                    Title = msTitle;
                }
                else
                {
                    Title = msTitle + Deklarationen.GarraRio_Offline;
                }

            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".Connectivity_ConnectivityChanged", ex.Message);
            }
        }
        private void OnButtonClicked(object sender, EventArgs args)
        {
            try
            {
                // ScanPageAufrufen is async void and not awaited; errors after its first await are
                // handled only by its own catch.
                ScanPageAufrufen();
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".OnButtonClicked", ex.Message);
            }
        }
        private async void ScanPageAufrufen()
        {
            try
            {
                CaltaRo.Services.WebApi mWebApi = new CaltaRo.Services.WebApi();
                ScanPage? sPage = null;

                // All three user fields are tested with non-short-circuit OR; if the settings or
                // any of the fields is null, the scan page gets empty strings for all three,
                // otherwise each value is passed through NullCut.String_.
                if (mWebApi.benutzerEinstellungen == null || (mWebApi.benutzerEinstellungen.Personalnummer == null | mWebApi.benutzerEinstellungen.Personalnummer_Name == null | mWebApi.benutzerEinstellungen.Benutzername == null))
                {
                    sPage = new ScanPage(Deklarationen.GarraRio_Scan_Lizenz, "", "", "", 0, "", 0, 0);
                }
                else
                {
                    sPage = new ScanPage(Deklarationen.GarraRio_Scan_Lizenz, CaltaRo.Services.base_.NullCut.String_(mWebApi.benutzerEinstellungen.Personalnummer), CaltaRo.Services.base_.NullCut.String_(mWebApi.benutzerEinstellungen.Personalnummer_Name), CaltaRo.Services.base_.NullCut.String_(mWebApi.benutzerEinstellungen.Benutzername), 0, "", 0, 0);
                }

                await Navigation.PushAsync(sPage, true);
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".ScanPageAufrufen", ex.Message);
            }

        }
        /// <summary>
        /// Camera is checked first and requested only when not granted; an explicit denial shows a
        /// hint that the permission is needed to scan the QR code.
        /// </summary>
        async Task<PermissionStatus> PermissionsFotoLocation()
        {
            try
            {
                mvPermissionStatusCamera = await Permissions.CheckStatusAsync<Permissions.Camera>();
                if (mvPermissionStatusCamera != PermissionStatus.Granted)
                {
                    if (await Permissions.RequestAsync<Permissions.Camera>() == PermissionStatus.Denied)
                    {
                        await this.DisplayAlert("GarraRio", "Bitte erteilen Sie GarraRio die Fotoberechtigung um den QR-Code zu scannen.", "ok");
                    }
                }
                else if (Microsoft.Maui.Devices.DeviceInfo.Platform != Microsoft.Maui.Devices.DevicePlatform.iOS)
                {
                    // Location is handled only when camera was already granted, the platform is
                    // not iOS and the shared settings enable GPS; it is then requested if not yet
                    // granted, and the outcome is not reported.
                    if (CaltaRo.Models.Deklarationen.webApi != null && CaltaRo.Models.Deklarationen.webApi.benutzerEinstellungen != null && CaltaRo.Models.Deklarationen.webApi.benutzerEinstellungen.GPS)
                    {
                        if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Granted)
                        {
                            await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                CaltaRo.Services.base_.LogError(msLog + ".PermissionsFotoLocation", ex.Message);
            }

            // Returns the status read by the initial check, not the result of any request above;
            // after an exception it returns whatever was last stored.
            return mvPermissionStatusCamera;
        }
        /// <summary>
        /// async void override, so exceptions after the first await reach only the catch below.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {

                // Queued on the main thread and not awaited, so permission prompts can appear
                // while the rest of this method continues.
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await PermissionsFotoLocation();

                });

                // Reads the shared webApi directly; if it is null the access throws and the whole
                // handler ends in the catch.
                if (CaltaRo.Models.Deklarationen.webApi.BenutzerAngelegt == false)
                {
                    // Only iOS polls for a first login; other platforms with no user skip both the
                    // polling and the start sequence here.
                    if (Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS)
                    {
                        mbTScanTimerBenutzer = true;
                        // Ticks every second and calls AktualisierenBenutzer; the timer stops at
                        // the first tick whose check finds mbTScanTimerBenutzer false, which a
                        // successful login or leaving the page sets.
                        var timer = Dispatcher.CreateTimer();

                        timer.Interval = TimeSpan.FromSeconds(1);
                        timer.Tick += (s, e) =>
                        {
                            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                            {
                                AktualisierenBenutzer();
                            });

                            if (mbTScanTimerBenutzer == false)
                            {
                                timer.Stop();
                            }
                        };
                        timer.Start();
                    }
                }
                else
                {
                    // A user already exists, so the start sequence runs directly.
                    EventPage_OnAppearingAnmeldung();
                }




                // Sets the title once here; after that, the ConnectivityChanged handler keeps it
                // current.
                if (Services.base_.getInternet(true))
                {
                    Title = msTitle;
                }
                else
                {
                    Title = msTitle + Deklarationen.GarraRio_Offline;
                }


                Deklarationen.gbPasswortSchutzANOK = false;

                // A fresh WebApi decides routing; its settings are loaded through
                // DatenLesenBenutzer when they start out null.
                CaltaRo.Services.WebApi mWebApi = new CaltaRo.Services.WebApi();
                if (mWebApi.benutzerEinstellungen == null)
                {
                    mWebApi.DatenLesenBenutzer();
                }
                if (mWebApi.BenutzerAngelegt == true)
                {
                    // The module setting picks the route: ModulGarraRio goes to //Zeiterfassung,
                    // any other value to //Kostenstellenmodus. The module is read from the shared
                    // webApi, not from mWebApi.
                    if (CaltaRo.Models.Deklarationen.webApi.benutzerEinstellungen.Modul.Equals(CaltaRo.Models.Deklarationen.ModulGarraRio))
                    {
                        await Shell.Current.GoToAsync("//Zeiterfassung");
                    }
                    else
                    {
                        await Shell.Current.GoToAsync("//Kostenstellenmodus");
                    }

                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".OnAppearing", ex.Message);
            }

        }
        #region Navigate

        private async void ZeitenStechenAufrufen()
        {
            try
            {
                ItemsPage? sPage = null;
                sPage = new ItemsPage();
                await Navigation.PushAsync(sPage, true);
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".ScanPageAufrufen", ex.Message);
            }
        }
        #endregion


        /// <summary>
        /// Tick handler for the iOS polling timer. It replaces the shared webApi with a fresh
        /// instance on every tick. Once that instance reports a successful login, it stops the
        /// timer, builds another fresh instance, loads the settings if absent and runs the start
        /// sequence.
        /// </summary>
        private void AktualisierenBenutzer()
        {
            try
            {

                CaltaRo.Models.Deklarationen.webApi = new CaltaRo.Services.WebApi();
                if (CaltaRo.Models.Deklarationen.webApi.benutzerEinstellungen != null && CaltaRo.Models.Deklarationen.webApi.benutzerEinstellungen.AnmeldungErfolgreich == true)
                {
                    mbTScanTimerBenutzer = false;
                    CaltaRo.Models.Deklarationen.webApi = new CaltaRo.Services.WebApi();
                    if (CaltaRo.Models.Deklarationen.webApi.benutzerEinstellungen == null)
                    {
                        CaltaRo.Models.Deklarationen.webApi.DatenLesenBenutzer();
                    }
                    EventPage_OnAppearingAnmeldung();
                }
            }
            catch (Exception ex)
            {
                CaltaRo.Services.base_.LogError(msLog + ".AktualisierenBenutzer", ex.Message);
            }
        }
        private async void EventPage_OnAppearingAnmeldung()
        {
            try
            {
                mbSchwererFehlerMeldungNurEinmal = false;
                // Deklarationen.AppStart lets the block below run only once while the flag stays
                // set, however often the page appears.
                if (CaltaRo.Models.Deklarationen.AppStart == false)
                {
                    CaltaRo.Models.Deklarationen.AppStart = true;
                    DB mDB = new DB();
                    // After a successful login outside cost-center mode the license check runs in
                    // the background via DatenLesenAsync(false); in every other case it is
                    // awaited, with the blocking failure dialog.
                    if (CaltaRo.Models.Deklarationen.webApi.benutzerEinstellungen.AnmeldungErfolgreich == true & CaltaRo.Models.Deklarationen.webApi.benutzerEinstellungen.Modul.Equals(CaltaRo.Models.Deklarationen.ModulGarraRioKstModus) == false)
                    {
                        //Nach Anmeldung kommt sofort die Liste der Zeiterfassungen, deshalb dieses Mal nicht in die Warteschlange stellen          
#pragma warning disable CS4014 // Dieser Aufruf für nicht abgewartete asynchrone Methoden ist wegzulassen. Der Vorgang wird ausgeführt, bevor der Aufruf abgeschlossen ist.
                        DatenLesenAsync(false);
#pragma warning restore CS4014 // Dieser Aufruf für nicht abgewartete asynchrone Methoden ist wegzulassen. Der Vorgang wird ausgeführt, bevor der Aufruf abgeschlossen ist.
                    }
                    else
                    {
                        await DatenLesenAsync(true);
                    }
                    // When t666() returns true, the first toolbar item is removed.
                    if (CaltaRo.Models.Deklarationen.webApi.t666() == true)
                    {
                        ToolbarItems.RemoveAt(0);
                    }
                    // NFC handling is created only when NFC scanning is enabled outside
                    // cost-center mode, and only if no shared instance exists yet.
                    if (CaltaRo.Models.Deklarationen.webApi.benutzerEinstellungen.ScanNFC == true & CaltaRo.Models.Deklarationen.webApi.benutzerEinstellungen.Modul.Equals(CaltaRo.Models.Deklarationen.ModulGarraRioKstModus) == false)
                    {
                        if (CaltaRo.Models.Deklarationen.nFCGarraRio == null)
                        {
                            CaltaRo.Models.Deklarationen.nFCGarraRio = new CaltaRo.Models.NFCGarraRio();
                        }
                    }
                }
                // When both the end-scan flag and the ScanEndeErforderlich setting are set, the
                // pending end-scan state is reset: the flag and both related strings are cleared.
                if (CaltaRo.Models.Deklarationen.ScanQRCodeKstBeenden == true & CaltaRo.Models.Deklarationen.webApi.benutzerEinstellungen.ScanEndeErforderlich == true)
                {
                    CaltaRo.Models.Deklarationen.ScanQRCodeKstBeenden = false;
                    CaltaRo.Models.Deklarationen.ScanQRCodeKstFalsch = "";
                    CaltaRo.Models.Deklarationen.QRCode_Ende = "";
                }
                // The license timer starts unless this is the first start in cost-center mode; a
                // null webApi or null settings also start it.
                if (CaltaRo.Models.Deklarationen.gbErsterStart == false || (CaltaRo.Models.Deklarationen.webApi == null || CaltaRo.Models.Deklarationen.webApi.benutzerEinstellungen == null || CaltaRo.Models.Deklarationen.webApi.benutzerEinstellungen.Modul != CaltaRo.Models.Deklarationen.ModulGarraRioKstModus))
                {

                    // Every two seconds AktualisierenLizenz runs. mbTLizenz is set right after
                    // Start, before the first tick, and the timer stops at the first tick that
                    // finds it false.
                    var timer = Dispatcher.CreateTimer();
                    timer.Interval = TimeSpan.FromSeconds(2);
                    timer.Tick += (s, e) =>
                    {
                        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            AktualisierenLizenz();
                        });

                        if (mbTLizenz == false)
                        {
                            timer.Stop();
                        }
                    };
                    timer.Start();
                    mbTLizenz = true;
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".EventPage_OnAppearingAnmeldung", ex.Message);
            }

        }
        protected override void OnDisappearing()
        {
            try
            {
                // Resets shared timer and mail state; clearing these flags stops the timers that
                // check them on their next tick.
                CaltaRo.Models.Deklarationen.gbAlleTimerAus = false;
                CaltaRo.Models.Deklarationen.mtimerZeit = null;
                CaltaRo.Models.Deklarationen.mbTScanTimer = false;
                mbTScanTimerBenutzer = false;

                CaltaRo.Models.Deklarationen.mbEMailSchreiben = false;

                // Also resets mbTLizenzAlert, so the failure dialog can appear again on a later
                // visit.
                LizenzAlertTimerAus();
                // With gbErsterStart false, later appearances start the license timer even in
                // cost-center mode.
                CaltaRo.Models.Deklarationen.gbErsterStart = false;
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".OnDisappearing", ex.Message);
            }

            base.OnDisappearing();
        }


        /// <summary>
        /// License-timer tick. It acts only while no failure dialog has been shown and settings
        /// exist. On a failed login it stops the timer and shows the stored error once, and on
        /// success LizenzAlertTimerAus stops the timer.
        /// </summary>
        private async void AktualisierenLizenz()
        {
            try
            {
                if (mbTLizenzAlert == false && CaltaRo.Models.Deklarationen.webApi != null && CaltaRo.Models.Deklarationen.webApi.benutzerEinstellungen != null)
                {
                    if (CaltaRo.Models.Deklarationen.webApi.benutzerEinstellungen.AnmeldungErfolgreich == false)
                    {
                        mbTLizenzAlert = true;

                        mbTLizenz = false;
                        // DisplayAlert returns true for the accept button, here "Beenden", which
                        // quits; "Einstellungen" pushes the AboutPage instead.
                        bool cancel = await DisplayAlert("GarraRio " + AppInfo.VersionString, CaltaRo.Models.Deklarationen.webApi.benutzerEinstellungen.Fehler, "Beenden", "Einstellungen");
                        if (cancel)
                        {
                            if (Microsoft.Maui.Controls.Application.Current != null)
                            {
                                Microsoft.Maui.Controls.Application.Current.Quit();
                                return;
                            }

                        }
                        else
                        {

                            AboutPage? sPage = null;

                            sPage = new AboutPage();
                            await Navigation.PushAsync(sPage, true);

                            return;
                        }
                    }
                    else
                    {
                        LizenzAlertTimerAus();
                    }
                }

            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".AktualisierenLizenz", ex.Message);
            }
        }
        private void LizenzAlertTimerAus()
        {

            try
            {

                // Clearing mbTLizenz stops the license timer at its next tick; clearing
                // mbTLizenzAlert allows another failure dialog.
                mbTLizenz = false;
                mbTLizenzAlert = false;

            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".LizenzAlertTimerAus", ex.Message);
            }
        }
        /// <summary>
        /// Always returns true, whatever the license outcome. With ZwingendeAnmeldung true, the
        /// license check is awaited and a failure is handled here; with false, it is only started
        /// and its result is not inspected.
        /// </summary>
        private async Task<bool> DatenLesenAsync(bool ZwingendeAnmeldung)
        {
            try
            {
                if (CaltaRo.Models.Deklarationen.webApi == null)
                {
                    CaltaRo.Models.Deklarationen.webApi = new CaltaRo.Services.WebApi();
                }

                if (CaltaRo.Models.Deklarationen.webApi != null)
                {
                    try
                    {
                        if (ZwingendeAnmeldung == true)
                        {

                            if (await CaltaRo.Models.Deklarationen.webApi.LizenzPrüfenAsync() == false)
                            {
                                // The shared instance is checked again after the await, because
                                // AktualisierenBenutzer can replace it while the check runs.
                                if (CaltaRo.Models.Deklarationen.webApi == null)
                                {
                                    CaltaRo.Models.Deklarationen.webApi = new CaltaRo.Services.WebApi();
                                }
                                string Meldung = "";
                                // Example: a null or empty Fehler falls back to the generic
                                // msUnerwarteterFehler text.
                                if (CaltaRo.Models.Deklarationen.webApi.benutzerEinstellungen.Fehler != null && CaltaRo.Models.Deklarationen.webApi.benutzerEinstellungen.Fehler.Length > 0)
                                {
                                    Meldung = CaltaRo.Models.Deklarationen.webApi.benutzerEinstellungen.Fehler;
                                }
                                else
                                {
                                    Meldung = msUnerwarteterFehler;
                                }
                                try
                                {
                                    // NFC is switched off and listening stopped before the dialog;
                                    // a failure here is logged and the dialog still appears.
                                    if (Deklarationen.nFCGarraRio != null)
                                    {
                                        Deklarationen.nFCGarraRio.NfcIsEnabled = false;
#pragma warning disable CA1416 // Plattformkompatibilität überprüfen
                                        Deklarationen.nFCGarraRio.StopListening();
#pragma warning restore CA1416 // Plattformkompatibilität überprüfen
                                    }
                                }
                                catch (Exception ex)
                                {
                                    base_.LogError(msLog + ".DatenLesenAsync 3", ex.Message);
                                }
                                // The settings, including the error text, are written to the local
                                // database before the dialog is shown.
                                mdb.setBenutzer(CaltaRo.Models.Deklarationen.webApi.benutzerEinstellungen);
                                bool cancel = await DisplayAlert("GarraRio " + AppInfo.VersionString, Meldung, "Beenden", "Einstellungen");
                                if (cancel)
                                {
                                    if (Microsoft.Maui.Controls.Application.Current != null)
                                    {
                                        Microsoft.Maui.Controls.Application.Current.Quit();
                                        return true;
                                    }

                                }
                                else
                                {
                                    AboutPage? sPage = null;
                                    sPage = new AboutPage();
                                    // Choosing "Einstellungen" leaves the app running and opens
                                    // the AboutPage.
                                    await Navigation.PushAsync(sPage, true);
                                }
                            }
                            else
                            {
                                if (CaltaRo.Models.Deklarationen.webApi == null)
                                {
                                    CaltaRo.Models.Deklarationen.webApi = new CaltaRo.Services.WebApi();
                                }
                            }

                        }
                        else
                        {
#pragma warning disable CS4014 // Dieser Aufruf für nicht abgewartete asynchrone Methoden ist wegzulassen. Der Vorgang wird ausgeführt, bevor der Aufruf abgeschlossen ist.
                            // Fire-and-forget: exceptions thrown inside this task after it starts
                            // are not caught by the surrounding try.
                            CaltaRo.Models.Deklarationen.webApi.LizenzPrüfenAsync();
#pragma warning restore CS4014 // Dieser Aufruf für nicht abgewartete asynchrone Methoden ist wegzulassen. Der Vorgang wird ausgeführt, bevor der Aufruf abgeschlossen ist.
                        }
                    }
                    catch (Exception ex)
                    {
                        CaltaRo.Services.base_.LogError(msLog + ".DatenLesenAsync 2", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".DatenLesenAsync 3", ex.Message);
            }
            return true;
        }
    }
}

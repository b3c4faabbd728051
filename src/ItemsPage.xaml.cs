/*
 * Runs the main time-clock page. It restores the user's open time entry from the local database,
 * shows its start, running duration and breaks, and lets the user start or end work by QR scan,
 * NFC tag or work-order request. Page state lives in fields for the open entry and its six break
 * slots, and is also mirrored in label texts that several methods compare against the ms… strings.
 * EventPage_OnAppearingAnmeldung starts dispatcher timers for uploading, the running clock and the
 * license check, then DatenLesenSource and DatenLesenPause fill the fields. Ending goes through
 * ZeitSetzen and ZeitSetzenAsync, and EingabeLeeren resets the page afterwards.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CaltaRo.Services;
using CaltaRo.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Devices;

namespace CaltaRo
{
    [DesignTimeVisible(false)]

    public partial class ItemsPage : ContentPage, INotifyPropertyChanged
    {
        #region Declarations
        /// <summary>
        /// Prefix for log tags. Most catch blocks append a method name to it, e.g. "ItemsPage" +
        /// ".DatenLesenSource".
        /// </summary>
        private static string msLog = "ItemsPage";
        /// <summary>
        /// Local database used for time entries, cost centers, NFC tags, messages and user
        /// settings. DatenSchreibenKostenstelleNeg_ZtiAsync opens its own instance instead.
        /// </summary>
        private Datenbank.DB mdb = new Datenbank.DB();
        /// <summary>
        /// Today's date as a short date string. EventPage_OnAppearing refreshes it, and so does
        /// AktualisierenZeit every second. Queries turn it back into a DateTime with
        /// Convert.ToDateTime, so both directions use the current culture's short date format.
        /// </summary>
        private string msAktDatum = base_.DatumEuropa().ToShortDateString();
        /// <summary>
        /// Guards OnScanButtonClicked against re-entry. It is set on entry and cleared when the
        /// handler ends without pushing a page. When a scan page was pushed, OnAppearing clears it
        /// on return.
        /// </summary>
        private bool bOnScanButtonClicked = false;
        /// <summary>
        /// msRev, msGuid, msKst_Bez, miKst, miJahr, miAsnr and mbQRCode mirror the open time entry.
        /// DatenLesenSource fills them from mlzeiterfassung[0], ZeitSetzenAsync reads them when
        /// saving, and EingabeLeeren empties them. AbfrageAusProTeamZeitStarten treats any non-zero
        /// or non-empty one as a running entry.
        /// </summary>
        private string msRev = "";
        /// <summary>
        /// Reminder text of the form "cost center [name]". DatenLesenSource sets it when it closes
        /// an entry left open, and NachrichtNichtAusgestempelt shows and empties it on the 5-second
        /// timer. It is static, so the text outlives a page instance.
        /// </summary>
        private static string msNachrichtNichtAusgestempelt = "";
        /// <summary>
        /// Time the last NFC tag was accepted. onStartNfCScanAsync turns away non-empty tags read
        /// less than 3 seconds after it.
        /// </summary>
        private System.DateTime mslsZeit = DateTime.Now;
        private string msGuid = "";
        private string msKst_Bez = "";
        /// <summary>
        /// Gates the time and leave uploads in SchreibenAsync; true blocks them. It starts true,
        /// EventPage_OnAppearingAnmeldung sets it false, and a failed upload of either kind sets it
        /// true again. After one failure both uploads therefore pause until the login flow runs
        /// again.
        /// </summary>
        private bool mbSchwererFehlerMeldungNurEinmal = true;
        /// <summary>
        /// Today's entries for the user as loaded by DatenLesenSource. Element 0 is treated as the
        /// current entry. ZeitSetzenAsync edits or appends to this list before it writes to the
        /// database.
        /// </summary>
        private ObservableCollection<Zeiterfassung> mlzeiterfassung;
        private int miKst, miJahr, miAsnr;
        bool mbQRCode;
        /// <summary>
        /// Open-break flags indexed by break number, written at indices 1 to 5. Any set flag makes
        /// StartStop show only the break-end button, and makes PauseBeendenStarten offer to end a
        /// break instead of starting one.
        /// </summary>
        private bool[] mbPause = new bool[6];
        /// <summary>
        /// Begin and end of six break slots; DateTime.MinValue (the default) means unused. Slots 0
        /// and 1 hold the same first break: PauseBeendenStarten fills both when it starts and both
        /// when it ends. Slots 2 to 5 hold breaks two to five. ZeitSetzenAsync turns each begin/end
        /// pair into a minute count on the entry.
        /// </summary>
        private System.DateTime mdatePauseBeginn = DateTime.MinValue, mdatePauseEnde = DateTime.MinValue;
        private System.DateTime mdatePauseBeginn1 = DateTime.MinValue, mdatePauseEnde1 = DateTime.MinValue;
        private System.DateTime mdatePauseBeginn2 = DateTime.MinValue, mdatePauseEnde2 = DateTime.MinValue;
        private System.DateTime mdatePauseBeginn3 = DateTime.MinValue, mdatePauseEnde3 = DateTime.MinValue;
        private System.DateTime mdatePauseBeginn4 = DateTime.MinValue, mdatePauseEnde4 = DateTime.MinValue;
        private System.DateTime mdatePauseBeginn5 = DateTime.MinValue, mdatePauseEnde5 = DateTime.MinValue;
        private int miAppVerlassen = 0;
        private const int iZeitspanneScanner = 0;
        /// <summary>
        /// These label texts also serve as state. lblScan shows msScanStart when idle, msScanEnde
        /// while work runs and msScanPauseEnde during a break. lblEndeText shows msScanDauer while
        /// the live duration is displayed. Methods compare label text with these strings, so
        /// changing a text changes behavior.
        /// </summary>
        private string msScanEnde = "Stop";
        private string msScanPauseEnde = "Pause beenden";
        /// <summary>
        /// Shown in txtNameKst until the page has loaded; OnScanButtonClicked refuses to scan while
        /// it is visible.
        /// </summary>
        private string msBitteWarten = "Bitte warten ...";
        /// <summary>
        /// EingabeLeeren shows this text once no entry is open. OnScanButtonClicked only starts a
        /// new time while txtNameKst shows exactly this text.
        /// </summary>
        private string msBitteScannen = "Bitte scannen...";
        private string msScanDauer = "Dauer";
        private string msScanStart = "Start";
        /// <summary>
        /// Opening sentence of the alert shown before the license scan page.
        /// LizenzBenutzerPersonalKontrolleAsync appends the failed check's message directly after
        /// it.
        /// </summary>
        private string msAnmeldung = "Zunächst ist für Ihre Anmeldung das Scannen des QR-Codes erforderlich.";
        private string msUnerwarteterFehler = "Es ist ein unerwarteter Fehler aufgetreten. Bitte kontaktieren Sie ihren Systemadministrator.";
        private string msPauseStart = "Pause";
        /// <summary>
        /// mbTLizenz keeps the 1-second license timer running while true. mbTLizenzAlert stops
        /// AktualisierenLizenz from showing its login error more than once per run.
        /// LizenzAlertTimerAus clears both.
        /// </summary>
        private bool mbTLizenz = false;
        private bool mbTLizenzAlert = false;
        /// <summary>
        /// Camera permission as last read by PermissionsFotoLocation. The scan paths push ScanPage
        /// only when it is Granted; otherwise they call PermissionsFotoLocation again.
        /// </summary>
        Microsoft.Maui.ApplicationModel.PermissionStatus mvPermissionStatusCamera;
        bool mbSoundAlle15Minuten = true;
        /// <summary>
        /// Counts consecutive SchreibenAsync ticks in which every upload kind was waiting.
        /// </summary>
        private int miZeit = 0;
        /// <summary>
        /// Set once the 1-second break display timer has been created, so OnTimedEventPause_ never
        /// creates a second one for this page.
        /// </summary>
        private bool mbPauseTimerStart = false;
        /// <summary>
        /// Base page title. TitelSetzen and EventPage_OnAppearing append the offline suffix when
        /// there is no internet.
        /// </summary>
        private string msTitle = "GarraRio";
        #endregion
        #region OptionsMenu / Page / Lader

        public ItemsPage()
        {
            // All setup runs inside one try. A throw only logs, and the steps after it, including
            // the event subscriptions, are skipped.
            try
            {
                InitializeComponent();

                // Clears the server-versus-phone clock mismatch flag and its note. New entries
                // copy the flag into zeitmanipulation, the NFC start path also copies the note,
                // and VersionUeberpruefen alerts while the flag is set.
                Models.Deklarationen.FehlerUhrzeit24h = false;
                Models.Deklarationen.gsFehlerUhrzeit24hBemerkung = "";

                txtNameKst.Text = msBitteWarten;

                // EventPage_OnAppearing runs on every Appearing event, alongside the OnAppearing
                // override. ConnectivityChanged keeps the title's offline suffix current.
                Appearing += EventPage_OnAppearing;
                Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

                // Clears the flags through which a scan page asks this page to end the current
                // time. EventPage_OnAppearingAnmeldung reads them on each load.
                Models.Deklarationen.ScanQRCodeKstFalsch = "";
                Models.Deklarationen.QRCode_Ende = "";
                Models.Deklarationen.ScanQRCodeKstBeenden = false;
                Models.Deklarationen.ScanQRCodeKstBeendenFalscheKSt = false;
                // Stores this instance in Models.Deklarationen.mItemsPage, so other classes can
                // reach the page.
                Models.Deklarationen.mItemsPage = this;
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".ItemsPage", ex.Message, "");
            }
        }

        private void Connectivity_ConnectivityChanged(object sender, Microsoft.Maui.Networking.ConnectivityChangedEventArgs e)
        {
            try
            {
                // The title reads offline when the new access level is anything other than full
                // internet, or while mbOfflineWgFehler is set.
                TitelSetzen(e.NetworkAccess != NetworkAccess.Internet | Models.Deklarationen.mbOfflineWgFehler);
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".EventPage_OnAppearing", ex.Message, "");
            }
        }

        private void TitelSetzen(bool Offline)
        {
            try
            {
                // The title is set through the main thread, so this method can be called from the
                // connectivity event and from the upload timer alike.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        if (!Offline)
                        {
                            Title = msTitle;
                        }
                        else
                        {
                            Title = msTitle + Models.Deklarationen.GarraRio_Offline;
                        }
                    }
                    catch (Exception ex)
                    {
                        base_.LogError(msLog + ".TitelSetzen 1", ex.Message, "");

                    }
                });
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".TitelSetzen 2", ex.Message, "");

            }
        }

        private async void ScanPageAufrufen()
        {
            try
            {
                if (mvPermissionStatusCamera == PermissionStatus.Granted)
                {
                    ScanPage scanQrCodePage=null;
                    if (Models.Deklarationen.webApi.benutzerEinstellungen == null || Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer == null
                   | Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer_Name == null | Models.Deklarationen.webApi.benutzerEinstellungen.Benutzername == null)
                    {
                        scanQrCodePage = new ScanPage(Models.Deklarationen.GarraRio_Scan_Lizenz, "", "", "", miKst, msRev, miJahr, miAsnr);
                    }
                    else
                    {
                        scanQrCodePage = new ScanPage(Models.Deklarationen.GarraRio_Scan_Lizenz, base_.NullCut.String_(Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer), base_.NullCut.String_(Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer_Name), base_.NullCut.String_(Models.Deklarationen.webApi.benutzerEinstellungen.Benutzername),
                miKst, msRev, miJahr, miAsnr);
                    }
                    await Navigation.PushAsync(scanQrCodePage, true);
                }
                else
                {
                    await PermissionsFotoLocation();
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".ScanPageAufrufen", ex.Message, "");

            }
        }

        private void EventPage_OnAppearing(object sender, System.EventArgs e)
        {
            try
            {
                // Refreshes the query date first, so a page shown after midnight loads the new
                // day.
                msAktDatum = base_.DatumEuropa().ToShortDateString();

                // Permission prompts run on the main thread without being awaited; the rest of
                // this method continues while a prompt may still be open.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await PermissionsFotoLocation();
                });


                // webApi is shared through Models.Deklarationen and is only created here if it
                // does not exist yet.
                if (Models.Deklarationen.webApi == null)
                {
                    Models.Deklarationen.webApi = new Services.WebApi();
                }

                // Settings are read from storage only when the WebApi instance has none.
                // BenutzerAngelegt below then chooses between the login prompt and the normal
                // load.
                if (Models.Deklarationen.webApi.benutzerEinstellungen == null)
                {
                    Models.Deklarationen.webApi.DatenLesenBenutzer();
                }

                // With no user stored yet, the page asks for a login instead of loading entries.
                if (!Models.Deklarationen.webApi.BenutzerAngelegt)
                {
                    txtNameKst.Text = "Bitte melden Sie sich an...";

                    #region BenutzeranlageIOS
                    // On iOS a 1-second timer polls AktualisierenBenutzer until a login succeeds.
                    // It stops on the first tick that finds mbTScanTimerBenutzer cleared, which
                    // AktualisierenBenutzer does on success.
                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        Models.Deklarationen.mbTScanTimerBenutzer = true;
                        var timer = Dispatcher.CreateTimer();
                        timer.Interval = TimeSpan.FromSeconds(1);
                        timer.Tick += (s, e) =>
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                AktualisierenBenutzer();
                            });

                            if (!Models.Deklarationen.mbTScanTimerBenutzer) //Wenn bereits gelesen Timer beenden
                            {
                                timer.Stop();
                            }
                        };
                        timer.Start();
                    }
                    #endregion BenutzeranlageIOS
                }
                else
                {
                    // Once a user exists, the normal load starts the timers and restores the open
                    // entry.
                    EventPage_OnAppearingAnmeldung();
                }

                // getInternet(true) decides the initial title. Later changes come from
                // Connectivity_ConnectivityChanged and from SchreibenAsync.
                if (base_.getInternet(true) == true)
                {
                    Title = msTitle;
                }
                else
                {
                    Title = msTitle + Models.Deklarationen.GarraRio_Offline;
                }

                Models.Deklarationen.gbPasswortSchutzANOK = false;
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".EventPage_OnAppearing", ex.Message, "");

            }
        }

        void ShowNotification(string title, string message)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var msg = new Label()
                {
                    Text = $"Notification Received:\nTitle: {title}\nMessage: {message}"
                };
            });
        }
        #endregion OptionsMenu / Page / Lader

        #region Anmeldung siehe auch Timer
        // **********  Abfrage in ProTeam ob die Zeit gestarten werden soll, siehe auch Timer *********

        private async void AbfrageAusProTeamZeitStarten()
        {
            // Polled each second by the license timer. It reads a pending work-order start request
            // (company, cost center, work-order number, year, position, QR value) from gIMessage
            // and acts only when the first five are all non-empty. A request is refused while an
            // entry is open or when its company differs from the user's. Otherwise the user
            // confirms, a new entry is written with the qr_code flag set, and the page reloads.
            try
            {
                string sFa = Models.Deklarationen.gIMessage.getFirma();
                string sKst = Models.Deklarationen.gIMessage.getKostenstelle();
                string sAsnr = Models.Deklarationen.gIMessage.getArbeitsschein();
                string sJahr = Models.Deklarationen.gIMessage.getJahr();
                string sPosition = Models.Deklarationen.gIMessage.getPosition();
                string zeit_qr_code = Models.Deklarationen.gIMessage.getZeit_QR_Code();

                if ((sFa != null && sKst != null && sAsnr != null && sJahr != null && sPosition != null) && (sFa.Length > 0 & sKst.Length > 0 & sAsnr.Length > 0 & sJahr.Length > 0 & sPosition.Length > 0))
                {
                    // The request's company must equal the logged-in user's company.
                    if (sFa.Equals(Models.Deklarationen.webApi.benutzerEinstellungen.Firma))
                    {
                        // Any open-entry field counts as running; EingabeLeeren zeroes them all
                        // when a time ends.
                        if (miKst > 0 | miAsnr > 0 | miJahr > 0 | msGuid.Length > 0)
                        {
                            await DisplayAlert("Zeit mobiler Arbeitsschein starten", "Die Zeit für den Arbeitsschein: " + sAsnr + " - Jahr: " + sJahr + " für Kostenstelle: " + sKst + " kann nicht gestartet werden! Beenden Sie zuerst die laufende Zeitberechnung.", "OK");
                        }
                        else
                        {
                            bool answer = await DisplayAlert("Zeit mobiler Arbeitsschein starten", "Möchten sie die Zeit für den Arbeitsschein: " + sAsnr + " - Jahr: " + sJahr + " für Kostenstelle: " + sKst + " starten", "Ja", "Nein");
                            if (answer == true)
                            {
                                // Writes a start entry with the qr_code flag. Later, ZeitSetzen
                                // calls the work-order callback for it, and OnScanButtonClicked
                                // ends it with a confirmation instead of a scan. The position is
                                // checked above but not stored.
                                DatenSchreibenKostenstelleNeg_ZtiAsync(sFa, base_.NullCut.Integer_(sKst), false, "", sJahr, sAsnr, true, zeit_qr_code);
                                DatenLesenSource(msAktDatum);
                            }
                        }
                    }
                    else
                    {
                        await DisplayAlert("Zeit mobiler Arbeitsschein starten", "Die Zeit für den Arbeitsschein: " + sAsnr + " - Jahr: " + sJahr + " für Kostenstelle: " + sKst + " kann nicht gestartet werden! Firma Arbeitsschein bzw. Firma Arbeitnehmer stimmt nicht überein.", "OK");
                    }

                    // Clearing all six values stops the next tick from asking about the same
                    // request again.
                    Models.Deklarationen.gIMessage.setFirma("");
                    Models.Deklarationen.gIMessage.setKostenstelle("");
                    Models.Deklarationen.gIMessage.setArbeitsschein("");
                    Models.Deklarationen.gIMessage.setJahr("");
                    Models.Deklarationen.gIMessage.setPosition("");
                    Models.Deklarationen.gIMessage.setZeit_QR_Code("");
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".AbfrageAusProTeamZeitStarten", ex.Message, "");
            }
        }

        // **********  Schreiben Timer siehe auch Abfrage in ProTeam - wenn die Zeit gestarten werden soll, siehe auch Timer *********

        private async void EventPage_OnAppearingAnmeldung()
        {
            // Normal load once a user exists. It unblocks uploads, starts the 5-second upload
            // timer unless one is running, restores the open entry, and ends the time if a scan
            // page asked for that. It then chooses QR or NFC and starts the clock, license and GPS
            // timers.
            try
            {
                mbSchwererFehlerMeldungNurEinmal = false;
                // The timer lambdas call through this captured reference.
                ItemsPage itemsPage = this;

                // TimerZeit is shared, so only one upload timer runs across page instances. Each
                // tick sets it to the opposite of Sleep, so the timer stops once the app reports
                // Sleep, and the next load starts a new one.
                if (!Models.Deklarationen.TimerZeit)
                {
                    Models.Deklarationen.TimerZeit = true;

                    var timer1 = Dispatcher.CreateTimer();
                    timer1.Interval = TimeSpan.FromSeconds(5);
                    timer1.Tick += (s, e) =>
                    {
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            itemsPage.SchreibenAsync();
                        });

                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            itemsPage.NachrichtNichtAusgestempelt();
                        });

                        if (Models.Deklarationen.Sleep == true) //Wenn bereits gelesen Timer beenden
                        {
                            Models.Deklarationen.TimerZeit = false;
                        }
                        else
                        {
                            Models.Deklarationen.TimerZeit = true;
                        }

                        if (Models.Deklarationen.TimerZeit == false) //Wenn bereits gelesen Timer beenden
                        {
                            timer1.Stop();
                        }
                    };
                    timer1.Start();
                }

                DatenLesenSource(msAktDatum);

                // A scan page that read a cost center for ending leaves ScanQRCodeKstBeenden set.
                // The end happens here, on return, and only if the settings require an end scan.
                // The flags are cleared so the next appearance does not end again.
                if (Models.Deklarationen.ScanQRCodeKstBeenden && Models.Deklarationen.webApi.benutzerEinstellungen.ScanEndeErforderlich)
                {
                    ZeitSetzen(Models.Deklarationen.ScanQRCodeKstBeendenFalscheKSt); //zeit beenden, wenn aktuell keine zeit berechnet wird, wtäre lblEnde.Text.Equals("Stop") true
                    Models.Deklarationen.ScanQRCodeKstBeenden = false;
                    Models.Deklarationen.ScanQRCodeKstFalsch = "";
                    Models.Deklarationen.QRCode_Ende = "";
                }

                // On iOS the scan type is always QR, and an upload runs at once instead of waiting
                // for the first 5-second tick.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    ScanArt.Text = Models.Deklarationen.QRCode;
                    SchreibenAsync();
                }
                else if (Models.Deklarationen.webApi.benutzerEinstellungen.BarcodeQRScanner || !Models.Deklarationen.webApi.benutzerEinstellungen.ScanNFC)
                {
                    // QR is used when the user chose the QR scanner or NFC is not enabled.
                    ScanArt.Text = Models.Deklarationen.QRCode;
                }
                else
                {
                    // The NFC reader is started only after the first start or outside cost-center
                    // mode, falling back to QR if it fails. In the remaining case the label reads
                    // NFC without the reader being started.
                    if (Models.Deklarationen.gbErsterStart == false || (Models.Deklarationen.webApi != null && Models.Deklarationen.webApi.benutzerEinstellungen != null && Models.Deklarationen.webApi.benutzerEinstellungen.Modul != Models.Deklarationen.ModulGarraRioKstModus))
                    {
                        if (Models.Deklarationen.nFCGarraRio.NFC_StartenAsync()) //Bei NFC wird das Startsignal hier geprüft
                        {
                            ScanArt.Text = Models.Deklarationen.NFC;
                        }
                        else
                        {
                            ScanArt.Text = Models.Deklarationen.QRCode;
                        }
                    }
                    else
                    {
                        ScanArt.Text = Models.Deklarationen.NFC;
                    }
                }

                // The clock and license timers use the same condition as the NFC start above, so a
                // first start in cost-center mode runs neither.
                if (Models.Deklarationen.gbErsterStart == false || (Models.Deklarationen.webApi != null && Models.Deklarationen.webApi.benutzerEinstellungen != null && Models.Deklarationen.webApi.benutzerEinstellungen.Modul != Models.Deklarationen.ModulGarraRioKstModus))
                {

                    #region Zeit anzeigen
                    // Each load creates a new 1-second clock timer. It runs until OnDisappearing
                    // clears mbTScanTimer and a tick sees that.
                    Models.Deklarationen.mbTScanTimer = true;
                    var timer2 = Dispatcher.CreateTimer();
                    timer2.Interval = TimeSpan.FromSeconds(1);
                    timer2.Tick += (s, e) =>
                    {
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            itemsPage.AktualisierenZeit();
                        });

                        if (Models.Deklarationen.mbTScanTimer == false) //Wenn bereits gelesen Timer beenden
                        {
                            timer2.Stop();
                        }
                    };
                    timer2.Start();
                    #endregion Zeit anzeigen

                    #region Lizenz / Benutzer Überprüfung
                    // LizenzAlertTimerAus re-arms the alert, then mbTLizenz lets the new timer
                    // run. AktualisierenLizenz clears mbTLizenz once the login is confirmed or
                    // after its alert. The timer usually runs only a tick or two, and the polling
                    // for work-order start requests runs with it.
                    LizenzAlertTimerAus();
                    mbTLizenz = true;

                    var timer3 = Dispatcher.CreateTimer();
                    timer3.Interval = TimeSpan.FromSeconds(1);
                    timer3.Tick += (s, e) =>
                    {
                        MainThread.BeginInvokeOnMainThread(async () => //Prüft ob auf ProTeam Lizenzen aufgerufen werden soll, wenn der Wert in der Message vorhanden ist
                        {
                            itemsPage.AbfrageAusProTeamZeitStarten();
                        });

                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            itemsPage.AktualisierenLizenz();
                        });

                        if (itemsPage.mbTLizenz == false) //Wenn bereits Timer beendet wurde
                        {
                            timer3.Stop();
                        }
                    };
                    timer3.Start();
                    #endregion

                }

                // A one-shot timer fetches the GPS position once, a second after load, and stops
                // on its first tick.
                var timer = Dispatcher.CreateTimer();
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Tick += (s, e) =>
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        itemsPage.GPSAsync();
                    });
                    timer.Stop();//Timer wird auf jeden Fall gestoppt
                };
                timer.Start();
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".EventPage_OnAppearingAnmeldung", ex.Message, "");

            }

        }
        #endregion Anmeldung siehe auch Timer

        #region Timer
        /// <summary>
        /// Handles one NFC tag read, and only when the user's Modul equals the constant compared
        /// here. The serial is normalized and looked up in the local tag table; a missing or
        /// blocked tag stops with an alert. If a time is running, the tag ends it. Otherwise a new
        /// entry is started for the tag's cost center and the page reloads.
        /// </summary>
        async System.Threading.Tasks.Task onStartNfCScanAsync_(string serialNumber)
        {
            try
            {
                if (Models.Deklarationen.webApi.benutzerEinstellungen.Modul.Equals(Models.Deklarationen.ModulGarraRio))
                {
                    Models.NearFieldCommunication nfc = null;

                    // An empty serial ends here with an alert; the throttle in onStartNfCScanAsync
                    // lets empty serials through.
                    if ((serialNumber == null || serialNumber.Length == 0))
                    {
                        await DisplayAlert("NFC", "Leerer NFC.", "OK");
                        return;
                    }

                    try
                    {
                        if (serialNumber != null)
                        {
                            // Normalizes the serial to the stored form: for example, "04:a1:ff"
                            // becomes "04-A1-FF".
                            serialNumber = serialNumber.ToUpper().Replace(":", "-");
                            if (Models.Deklarationen.webApi == null)
                            {
                                Models.Deklarationen.webApi = new Services.WebApi();
                            }
                            // The lookup uses the user's company and the normalized serial. An
                            // error here only logs and leaves nfc null, which the not-in-database
                            // alert below then reports.
                            nfc = mdb.GetNFC(Models.Deklarationen.webApi.benutzerEinstellungen.Firma, serialNumber, 0);
                        }
                        else
                        {
                            await DisplayAlert("NFC", "Es ist ein Problem beim Lesen des NFC aufgetreten.", "OK");
                        }
                    }
                    catch (Exception ex)
                    {
                        Services.base_.LogError(msLog + ".Current_OnMessageReceived2", ex.Message, "");

                    }

                    if (nfc != null)
                    {
                        // A blocked tag stops with an alert before any time is touched.
                        if (nfc.gesperrt)
                        {
                            await DisplayAlert("NFC", "Dieser NFC-Chip ist gesperrt.", "OK");
                            return;
                        }

                        // Refuses the tag when the latest entry ended in the current minute. The
                        // wait shown is the seconds left in that minute: at 10:15:42 with ende
                        // "10:15" it asks for 18 seconds.
                        ObservableCollection<Zeiterfassung> lZeiterfassung = mdb.getZeiterfassung(nfc.fa, base_.NullCut.Integer_(miKst), Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer, Convert.ToDateTime(msAktDatum), false, Models.Deklarationen.SingleModus, false, false, false, false, false);
                        if (lZeiterfassung.Count > 0)
                        {
                            if (lZeiterfassung.FirstOrDefault().ende.Equals(DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00")))
                            {
                                DisplayAlert("Start GarraRio "+AppInfo.VersionString, "Bitte warten Sie noch " + (60 - base_.DatumEuropa().Second).ToString()
                                    + " Sekunden, bevor Sie erneut die Arbeitszeit starten dürfen.", "OK");
                                return;
                            }
                        }

                        // A Stop or break-end label means an entry is open, so the tag ends it
                        // instead of starting a new one.
                        if (lblScan.Text.ToString().Equals(msScanEnde) | lblScan.Text.ToString().Equals(msScanPauseEnde))
                        {
                            if (ZeitspanneOK((lblPauseStart.Text.Replace(msPauseStart, "").Length > 0), lblStart.Text,
                                lblEndeText.Text.Equals(msScanDauer) ? DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString() : lblEnde.Text))
                            {
                                try
                                {
                                    // PauseBeendetOK(true) returns false while a break is open and
                                    // starts the break-end dialog instead, so a tag never ends
                                    // work during a break.
                                    if (PauseBeendetOK(true))
                                    {
                                        if (Models.Deklarationen.webApi.benutzerEinstellungen.ScanEndeErforderlich)
                                        {
                                            // When an end scan is required but the page is in QR
                                            // mode, an NFC tag does nothing here; the end then
                                            // goes through the QR scan page.
                                            if (ScanArt.Text.Equals(Models.Deklarationen.NFC))
                                            {
                                                // The tag's cost center must match the open entry's.
                                                // A different one cancels with an alert, and the
                                                // time keeps running.
                                                if (nfc.kst == miKst)
                                                {
                                                    ZeitSetzen();
                                                }
                                                else
                                                {
                                                    await DisplayAlert("Beenden", "NFC-Kostenstelle passt nicht zur Kostenstelle die beendet werden soll", "Abbruch");
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Without a mandatory end scan, any valid tag can end
                                            // the time after confirmation.
                                            bool answer = await DisplayAlert("Beenden", "Möchten sie Zeit beenden", "Ja", "Nein");
                                            if (answer == true)
                                            {
                                                ZeitSetzen();
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Services.base_.LogError(msLog + ".Current_OnMessageReceived3", ex.Message, "");

                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // A tag whose cost center is 0 cannot start a time.
                                if (nfc.kst > 0)
                                {
                                    // The new entry gets a fresh guid, today's date, the start as
                                    // HH:mm, the user's data, the clock-mismatch flag and note,
                                    // and the position from base_. sync false marks it as not yet
                                    // sent.
                                    Zeiterfassung z = new Zeiterfassung();
                                    DateTime datHeute = base_.DatumEuropa();
                                    z.guid = base_.guid;
                                    if (Models.Deklarationen.Test)
                                    {
                                        z.fa = "028";
                                        z.kst = 121495001;
                                    }
                                    else
                                    {
                                        z.fa = nfc.fa;
                                        z.kst = nfc.kst;
                                    }
                                    z.pnr = Double.Parse(Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer);
                                    z.datum = datHeute.Date;
                                    z.beginn = datHeute.Hour.ToString("00") + ":" + datHeute.Minute.ToString("00");
                                    z.pnr_name = Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer_Name;
                                    z.angelegt_von = Models.Deklarationen.webApi.benutzerEinstellungen.Benutzername;
                                    z.angelegt_am = base_.DatumEuropa();
                                    z.export = false;
                                    z.zeitmanipulation = Models.Deklarationen.FehlerUhrzeit24h;
                                    z.bemerkung = Models.Deklarationen.gsFehlerUhrzeit24hBemerkung;
                                    // symbol is SingleModus for every start, as in
                                    // DatenSchreibenKostenstelleNeg_ZtiAsync.
                                    z.symbol = Models.Deklarationen.SingleModus;
                                    z.korrektur = false;
                                    z.programm = Models.Deklarationen.Modul;
                                    z.latitude = base_.Latitude;
                                    z.longitude = base_.Longitude;
                                    z.sync = false;

                                    // Saved straight to the database. DatenLesenSource then
                                    // reloads it as the open entry and switches the buttons.
                                    mdb.setZeiterfassung(z);
                                    DatenLesenSource(msAktDatum);
                                }
                                else
                                {
                                    await DisplayAlert("NFC unterschiedliche Kostenstelle ", "Es konnte kein gültiger NFC gefunden werden.", "ok");
                                }
                            }
                            catch (Exception ex)
                            {
                                Services.base_.LogError(msLog + ".Current_OnMessageReceived4", ex.Message, "");

                            }
                        }
                    }
                    else
                    {
                        await DisplayAlert("NFC in DB nicht vorhanden", "Es konnte kein gültiger NFC gefunden werden. ", "ok");
                    }
                }
            }
            catch (Exception ex)
            {
                Services.base_.LogError(msLog + ".Current_OnMessageReceived5", ex.Message, "");

            }
        }

        /// <summary>
        /// Handler for the NFC reader's StartNfCScan event. A non-empty tag read within 3 seconds
        /// of the last accepted one only shows a wait toast. For example, 1.6 seconds later lsDiff
        /// is 1, since the cast drops the fraction, and the toast asks for 2 more seconds. Accepted
        /// tags restart the window and go to onStartNfCScanAsync_, which this handler does not wait
        /// for.
        /// </summary>
        void onStartNfCScanAsync()
        {
            try
            {
                string serialNumber = Models.Deklarationen.nFCGarraRio.serialNumber;
                long lsDiff = (long)DateTime.Now.Subtract(mslsZeit).TotalSeconds;

                if (serialNumber.Length > 0 & lsDiff < 3)
                {
                    Models.Deklarationen.gIMessage.LongAlert("Bitte warten sie noch " + Convert.ToString(3 - lsDiff) + " Sekunden.");
                }
                else
                {
                    mslsZeit = DateTime.Now;
                    onStartNfCScanAsync_(serialNumber);
                }

            }
            catch (Exception ex)
            {
                Services.base_.LogError(msLog + ".onStartNfCScanAsync", ex.Message, "");

            }
        }

        // **********  Bereich Anmeldung **********

        private void AktualisierenBenutzer() //Im Timer
        {
            // Polled each second on iOS while no user exists; it builds a new WebApi on every
            // tick. Once those settings report a successful login, it stops the poll, clears the
            // page, reloads the settings and runs the normal load.
            try
            {
                Models.Deklarationen.webApi = new Services.WebApi();
                if (Models.Deklarationen.webApi.benutzerEinstellungen != null && Models.Deklarationen.webApi.benutzerEinstellungen.AnmeldungErfolgreich == true)
                {
                    Models.Deklarationen.mbTScanTimerBenutzer = false;

                    EingabeLeeren();

                    Models.Deklarationen.webApi = new Services.WebApi();

                    if (Models.Deklarationen.webApi.benutzerEinstellungen == null)
                    {
                        Models.Deklarationen.webApi.DatenLesenBenutzer();
                    }

                    EventPage_OnAppearingAnmeldung();
                }
            }
            catch (Exception ex)
            {
                Services.base_.LogError(msLog + ".AktualisierenBenutzer", ex.Message, "");

            }
        }

        private async void AktualisierenLizenz()  //Im Timer
        {
            // Polled by the license timer; while settings are missing it does nothing and polling
            // continues. Once they exist, a confirmed login stops the timer through
            // LizenzAlertTimerAus. A failed login shows its error once, with a choice between
            // quitting and opening AboutPage. In both cases mbTLizenz ends up false and the timer
            // stops.
            try
            {
                if (mbTLizenzAlert == false && Models.Deklarationen.webApi != null && Models.Deklarationen.webApi.benutzerEinstellungen != null)
                {
                    if (!Models.Deklarationen.webApi.benutzerEinstellungen.AnmeldungErfolgreich)
                    {
                        // Both flags are set before the await. The timer keeps ticking while the
                        // alert is open and would otherwise show it again.
                        mbTLizenzAlert = true;
                        mbTLizenz = false;

                        // DisplayAlert returns true for the first button, so true means quit and
                        // false opens AboutPage.
                        if (await DisplayAlert("GarraRio " + AppInfo.VersionString, Models.Deklarationen.webApi.benutzerEinstellungen.Fehler, "Beenden", "Einstellungen"))
                        {
                            if (Microsoft.Maui.Controls.Application.Current != null)
                            {
                                Microsoft.Maui.Controls.Application.Current.Quit();
                            }
                        }
                        else
                        {
                            AboutPage aboutPage = null;
                            aboutPage = new AboutPage();
                            await Navigation.PushAsync(aboutPage, true);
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
                Services.base_.LogError(msLog + ".AktualisierenLizenz", ex.Message, "");

            }
        }

        private void LizenzAlertTimerAus()
        {
            // Clears the running and alert-shown flags together. A running license timer stops on
            // its next tick, and a later timer can show the alert again.
            try
            {
                mbTLizenz = false;
                mbTLizenzAlert = false;
            }
            catch (Exception ex)
            {
                Services.base_.LogError(msLog + ".LizenzAlertTimerAus", ex.Message, "");

            }
        }

        private void AktualisierenZeit() //Im Timer
        {
            // Clock tick. It refreshes msAktDatum and, while an entry runs (start shown and
            // lblEndeText still reading msScanDauer), shows the time since the start. The start is
            // lblStart's HH:mm parsed as today; a negative span means it began before midnight, so
            // a day is subtracted: 23:50 seen at 00:10 gives -1420 minutes, then 20. Hours appear
            // only from one hour on: 05:07, or 01:05:07.
            try
            {
                msAktDatum = base_.DatumEuropa().ToShortDateString();
                if ((lblStart.Text.Length > 0) && (lblEndeText.Text.Equals(msScanDauer)))
                {
                    DateTime dateTimeStart = Convert.ToDateTime(lblStart.Text);
                    TimeSpan span = base_.DatumEuropa() - dateTimeStart;

                    if (span.TotalMinutes < 0)
                    {
                        dateTimeStart = dateTimeStart.AddDays(-1);
                        span = base_.DatumEuropa() - dateTimeStart;
                    }
                    string s = "";
                    if (span.TotalHours >= 1)
                    {
                        s = span.Hours.ToString("00") + ":";
                    }
                    s = s + span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
                    lblEnde.Text = s;

                    lblEndeText.Text = msScanDauer;
                    lblEndeText.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                Services.base_.LogError(msLog + ".AktualisierenZeit", ex.Message, "");
            }
        }

        public async Task<PermissionStatus> CheckAndRequestLocationPermission()
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            try
            {
                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.Camera>();
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".CheckAndRequestLocationPermission", ex.Message, "");

            }
            return status;
        }

        async Task<PermissionStatus> PermissionsFotoLocation()
        {
            // Makes sure camera access exists for QR scanning. When camera access is already
            // granted outside iOS and GPS is enabled, it requests location access too. The field
            // keeps the status read before any request, and the request's answer is only checked
            // for Denied, so a grant given here is seen on the next call. The stored status is
            // returned.
            try
            {
                mvPermissionStatusCamera = await Permissions.CheckStatusAsync<Permissions.Camera>();
                if (mvPermissionStatusCamera != PermissionStatus.Granted)
                {
                    if (await Permissions.RequestAsync<Permissions.Camera>() == PermissionStatus.Denied)
                    {
                        await DisplayAlert("GarraRio", "Bitte erteilen Sie GarraRio die Fotoberechtigung um den QR-Code zu scannen.", "ok");
                    }
                }
                else
                {
                    // Location is only requested outside iOS and only after camera access is
                    // granted; the location answer is not kept.
                    if (DeviceInfo.Platform != DevicePlatform.iOS)
                    {
                        if (Models.Deklarationen.webApi != null && Models.Deklarationen.webApi.benutzerEinstellungen != null && Models.Deklarationen.webApi.benutzerEinstellungen.GPS == true)
                        {
                            var permissionStatusLocation = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                            if (permissionStatusLocation != PermissionStatus.Granted)
                            {
                                var permissionRequest = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".PermissionsFotoLocation", ex.Message, "");

            }
            return mvPermissionStatusCamera;
        }

        private async System.Threading.Tasks.Task GPSAsync()
        {
            // Asks base_ for the current position only when GPS is enabled in the settings. New
            // and ended entries copy base_.Latitude and base_.Longitude.
            try
            {
                if (Models.Deklarationen.webApi != null && Models.Deklarationen.webApi.benutzerEinstellungen != null && Models.Deklarationen.webApi.benutzerEinstellungen.GPS)
                {
                    await base_.GetCurrentLocation_();
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".DatenLesenAsync GPS", ex.Message, "");

            }
        }

        private async System.Threading.Tasks.Task NachrichtNichtAusgestempelt()
        {
            try
            {
                // The text is copied and the field emptied before the alert is awaited. The
                // 5-second timer can tick while the alert is open and would otherwise show it
                // again.
                if (msNachrichtNichtAusgestempelt.Length > 0)
                {
                    string sMsg = msNachrichtNichtAusgestempelt;
                    msNachrichtNichtAusgestempelt = "";
                    await DisplayAlert("GarraRio Nachricht", "Bitte vergessen sie nicht die Kostenstelle " + sMsg + " auszustempeln!", "OK");
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".NachrichtNichtAusgestempelt", ex.Message, "");

            }
        }

        private async System.Threading.Tasks.Task SchreibenAsync()
        {
            // Upload tick, run every 5 seconds by the upload timer and once on iOS load. Unless
            // LogInNeu is set, it sends times, leave requests, notifications, messages and message
            // attachments for each kind whose WartenAufSchreiben flag is false. It then runs the
            // version and message check. OnAppearing clears all those flags.
            try
            {
                if (Models.Deklarationen.LogInNeu == false)
                {
                    // Uploads run when at least one kind is not waiting; each kind is then checked
                    // again on its own.
                    if (Models.Deklarationen.WartenAufSchreibenZeit == false | Models.Deklarationen.WartenAufSchreibenUrlaubKrank == false
                        | Models.Deklarationen.WartenAufSchreibenNotification == false | Models.Deklarationen.WartenAufSchreibenPushNachricht == false
                        | Models.Deklarationen.WartenAufSchreibenPushNachrichtAnlage == false)
                    {
                        if (Models.Deklarationen.webApi == null)
                        {
                            Models.Deklarationen.webApi = new Services.WebApi();
                        }

                        if (Models.Deklarationen.webApi != null) //Schreibt die Zeiten auf den Server
                        {
                            // Times are sent only while no serious upload error has occurred since
                            // the last load. A failure logs and sets
                            // mbSchwererFehlerMeldungNurEinmal, which blocks this upload and the
                            // leave upload.
                            if (Models.Deklarationen.WartenAufSchreibenZeit == false & mbSchwererFehlerMeldungNurEinmal == false)
                            {
                                if (await Models.Deklarationen.webApi.DatenSchreibenZeiterfassung() == false)
                                {
                                    base_.LogError(msLog + ".SchreibenAsync", "Beim Speichern der Daten auf dem Server (Zeiten) ist ein Fehler aufgetreten. Bitte kontaktieren Sie ihren Systemadministrator." + Models.Deklarationen.FehlerSpeichernZeiten, "");
                                    mbSchwererFehlerMeldungNurEinmal = true;
                                }
                                else
                                {
                                    // After a successful time upload, once per MsgNichtGesynct
                                    // reset, the local database is asked for entries still not
                                    // synced. If there are any, an alert asks the user to check
                                    // the connection.
                                    if (Models.Deklarationen.MsgNichtGesynct == false)
                                    {
                                        Models.Deklarationen.MsgNichtGesynct = true;
                                        ObservableCollection<Zeiterfassung> lstZeiterfassung = mdb.getZeiterfassung(Models.Deklarationen.webApi.benutzerEinstellungen.Firma, 0, Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer, default, true, "", false, false, true, true, false);
                                        if (lstZeiterfassung.Count > 0)
                                        {
                                            string sMsg = "Es konnten noch nicht alle Zeiten gesendet werden. Bitte überprüfen Sie ihre Internetverbindung und senden die Zeiten erneut im Arbeitsplan.";
                                            await DisplayAlert("GarraRio mobile", sMsg, "OK");
                                        }
                                    }
                                }

                                // While mbOfflineWgFehler is set, the title shows offline even
                                // when the device has internet.
                                if (Models.Deklarationen.mbOfflineWgFehler) //Nach einem Schreibfehler einmal Setzen Offline
                                {
                                    TitelSetzen(Models.Deklarationen.mbOfflineWgFehler);
                                }
                            }

                            // Leave uploads share the same gate, so a failure here also blocks
                            // time uploads until the next load.
                            if (Models.Deklarationen.WartenAufSchreibenUrlaubKrank == false & mbSchwererFehlerMeldungNurEinmal == false)
                            {
                                if (await Models.Deklarationen.webApi.DatenSchreibenUrlaubKrank() == false)
                                {
                                    base_.LogError(msLog + ".SchreibenAsync", "Schreiben Urlaub/Krankmeldung--Beim Speichern der Daten auf dem Server (Urlaubsantrag/Krankmeldung) ist ein Fehler aufgetreten. Bitte kontaktieren Sie ihren Systemadministrator. Fehler: " + Models.Deklarationen.FehlerSpeichernUrlKrank, "");
                                    mbSchwererFehlerMeldungNurEinmal = true;
                                }
                            }

                            // The notification upload's result is not checked.
                            if (Models.Deklarationen.WartenAufSchreibenNotification == false)
                            {
                                await Models.Deklarationen.webApi.DatenSchreibenNotification();
                            }

                            // Message and attachment uploads show an alert on failure instead of
                            // blocking later ticks.
                            if (Models.Deklarationen.WartenAufSchreibenPushNachricht == false)
                            {
                                if (await Models.Deklarationen.webApi.DatenSchreibenNachrichten(null) == false)
                                {
                                    await DisplayAlert("Schreiben Nachrichten GarraRio " + AppInfo.VersionString, "Beim Speichern der Daten auf dem Server (Nachrichten) ist ein Fehler aufgetreten. Bitte kontaktieren Sie ihren Systemadministrator. Fehler: " + Models.Deklarationen.FehlerSpeichernNachrichten, "OK");
                                }
                            }

                            if (Models.Deklarationen.WartenAufSchreibenPushNachrichtAnlage == false)
                            {
                                if (await Models.Deklarationen.webApi.DatenSchreibenNachrichtenAnlage(null) == false)
                                {
                                    await DisplayAlert("Schreiben Nachrichten GarraRio " + AppInfo.VersionString, "Beim Speichern der Daten auf dem Server (Nachrichten-Anlage) ist ein Fehler aufgetreten. Bitte kontaktieren Sie ihren Systemadministrator. Fehler: " + Models.Deklarationen.FehlerSpeichernNachrichtenAnlage, "OK");
                                }
                            }

                            // When neither the shared token nor the stored user token has any
                            // text, gIMessage is asked to reset the token.
                            if (base_.NullCut.String_(Models.Deklarationen.Token).Length == 0 & base_.NullCut.String_(Models.Deklarationen.webApi.benutzerEinstellungen.Token).Length == 0)
                            {
                                Models.Deklarationen.gIMessage.ResetToken(true);
                            }
                        }
                        // Any tick that reached the uploads resets the wait counter.
                        miZeit = 0;
                    }
                    else
                    {
                        // When every kind has waited for 11 ticks in a row, about 55 seconds at 5
                        // seconds a tick, the time and leave flags are cleared. The next tick then
                        // sends those two again; the other three kinds keep waiting.
                        miZeit += 1;
                        if (miZeit > 10)
                        {
                            Models.Deklarationen.WartenAufSchreibenZeit = false;
                            Models.Deklarationen.WartenAufSchreibenUrlaubKrank = false;
                        }
                    }

                    // The version and message check runs on every tick, but its own flags let each
                    // part act once.
                    VersionUeberpruefen();
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".SchreibenAsync_ItemPage", ex.Message, "");

            }
        }

        private async void VersionUeberpruefen()
        {
            // Runs from every upload tick and from EingabeLeeren. It shows the clock-mismatch
            // warning, the update notice and new server messages, each guarded by a shared flag.
            // Each flag is set before the first await, so ticks that arrive while an alert is open
            // do not repeat it.
            try
            {
                // Once per MsgUhrzeitServerHandy reset, a clock mismatch between server and phone
                // is logged and shown with both times.
                if (!Models.Deklarationen.MsgUhrzeitServerHandy && Models.Deklarationen.FehlerUhrzeit24h)
                {
                    Models.Deklarationen.MsgUhrzeitServerHandy = true;
                    if (Models.Deklarationen.FehlerUhrzeit24h)
                    {
                        string sMsgLog = "Bitte überprüfen Sie ihre Uhrzeit bzw. das Datum. Die Zeit vom Server (" + Models.Deklarationen.UhrzeitServer + ") weicht von der Smartphonezeit (" + Models.Deklarationen.UhrzeitHandy + ") ab. ";
                        base_.LogError(msLog + ".VersionUeberpruefen", sMsgLog, "");

                        string sMsg = "Bitte überprüfen Sie ihre Uhrzeit bzw. das Datum. Die Zeit vom Server (" + Models.Deklarationen.UhrzeitServer + ") weicht von der Smartphonezeit (" + Models.Deklarationen.UhrzeitHandy + ") ab. ";
                        await DisplayAlert("GarraRio mobile", sMsg, "OK");
                    }
                }

                // The version check and message fetch run once per flag reset. Versions are
                // compared part by part, so "2.10" is greater than "2.9".
                if (Models.Deklarationen.version_akt_app.Length > 0
                    && AppInfo.VersionString.Length > 0
                    && !Models.Deklarationen.version_akt_app_msg)
                {
                    Models.Deklarationen.version_akt_app_msg = true;

                    // Version.TryParse fails on text it cannot read, such as a bare major number
                    // or a suffix like "-beta". Then no update notice appears, but messages are
                    // still fetched.
                    if (Version.TryParse(Models.Deklarationen.version_akt_app, out Version versionAktApp) && Version.TryParse(AppInfo.VersionString, out Version versionApp) && versionAktApp > versionApp)
                    {
                        await DisplayAlert("GarraRio mobile", "Eine aktuellere Version von GarraRio mobile ist im App Store (Version: " + Models.Deklarationen.version_akt_app + ") erhältlich. "
                            + "Ihre Version ist " + AppInfo.VersionString + ". Bitte aktualisieren Sie ihre Version!", "OK");
                    }

                    // Entries whose Fehler equals KEINSATZ are skipped below.
                    IEnumerable<Nachrichten> lnachrichten = await Models.Deklarationen.webApi.DatenLesenAsyncNachrichten();
                    if (lnachrichten != null)
                    {
                        foreach (Nachrichten n in lnachrichten)
                        {
                            if (!n.Fehler.Equals(Models.Deklarationen.KEINSATZ))
                            {
                                // Unread SMS messages are shown one after another and marked as
                                // read in memory.
                                if (n.Art.Equals("SMS") && n.Gelesen.Equals("F"))
                                {
                                    await DisplayAlert(n.Bemerkung, n.Bemerkung + " " + n.Bezeichnung, "OK");
                                    n.Gelesen = "T";
                                }

                                // An unread ZTI message with both dates set marks the user's local
                                // entries in that range as not synced, so the next time upload
                                // sends them again. The datum column is compared with Ticks
                                // values. Single quotes in Firma are doubled inside the SQL
                                // literal, and the personnel number is written with invariant
                                // culture.
                                if (n.Art.Equals("ZTI") && n.Gelesen.Equals("F"))
                                {
                                    n.Gelesen = "T";
                                    if (!(DateTime.MinValue.Equals(n.Datum_Von)) & !(DateTime.MinValue.Equals(n.Datum_Bis)))
                                    {
                                        mdb.SqlDirekt(" Update  Neg_ZErf_Imp set sync = false " +
                                            "WHERE fa='" + base_.NullCut.String_(n.Firma).Replace("'", "''") + "' and pnr=" + base_.NullCut.Double_(n.Personalnummer).ToString(System.Globalization.CultureInfo.InvariantCulture) + " and " +
                                            " datum >= " + n.Datum_Von.Ticks.ToString()
                                            + " AND   datum <= " + n.Datum_Bis.Ticks.ToString());
                                    }
                                }
                            }
                        }
                        // All fetched messages are stored, so the local copy keeps the Gelesen =
                        // "T" changes made above.
                        mdb.InsertOrReplace(lnachrichten);
                    }
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".VersionUeberpruefen", ex.Message, "");

            }
        }

        private async void LesenAsyncKst(bool bNeu)
        {
            // Fetches the cost center in miKst from the server, then reads its name from the local
            // table and shows "number name" in txtNameKst. With bNeu a placeholder text is set
            // first. If the local lookup still has no name, the previous msKst_Bez is used.
            try
            {
                if (bNeu)
                {
                    txtNameKst.Text = "Neue Kostenstelle";
                }

                if (miKst > 0)
                {
                    if (await Models.Deklarationen.webApi.DatenLesenKostenstelle(miKst.ToString(), false))
                    {
                        Kostenstelle k = mdb.GetKostenstelle(Models.Deklarationen.webApi.benutzerEinstellungen.Firma, miKst);
                        if (k != null && k.bez != null)
                        {
                            msKst_Bez = k.bez;
                        }
                        txtNameKst.Text = miKst.ToString() + " " + msKst_Bez;
                    }
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".LesenAsyncKst", ex.Message, "");

            }
        }

        private void DatenLesenSource(string datum)
        {
            // Rebuilds the page from the local database for the given date. It first closes
            // entries that stayed open too long, then loads the user's entries. If the first is
            // still open, it copies that entry into the fields and labels, restores its breaks and
            // switches the buttons; otherwise the page is cleared for a new scan.
            try
            {
                // i is an hour offset added to the query date: -24 by default, or the current hour
                // minus ZeitBeendenAuto when that setting is between 10 and 24. With
                // ZeitBeendenAuto 12, at 14:xx i is 2 (today 02:00); at 08:xx it is -4 (yesterday
                // 20:00).
                int i = -24;

                if (Models.Deklarationen.webApi.benutzerEinstellungen.ZeitBeendenAuto >= 10 && Models.Deklarationen.webApi.benutzerEinstellungen.ZeitBeendenAuto <= 24)
                {
                    i = base_.DatumEuropa().Hour - Models.Deklarationen.webApi.benutzerEinstellungen.ZeitBeendenAuto; //Zeiten welche einen Tag länger aktiv sind, werden beendet
                }

                #region Nicht beende Zeiten werden beendet
                try
                {
                    // Auto-closing runs for any ZeitBeendenAuto of 10 or more; above 24, the
                    // default offset of -24 applies.
                    if (Models.Deklarationen.webApi.benutzerEinstellungen.ZeitBeendenAuto >= 10)
                    {
                        string sPnr = Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer;
                        //Neu KST-Modus bzw SingleModus
                        string sArt = Models.Deklarationen.SingleModus;
                        // Cost-center mode queries with the cost-center kind and an empty
                        // personnel number instead of the user's own.
                        if (Models.Deklarationen.webApi.benutzerEinstellungen.Modul.Equals(Models.Deklarationen.ModulGarraRioKstModus))
                        {
                            sArt = Models.Deklarationen.KostenstellenModus;
                            sPnr = "";
                        }

                        ObservableCollection<Zeiterfassung> lZeiterfassung = mdb.getZeiterfassung(Models.Deklarationen.webApi.benutzerEinstellungen.Firma, 0, sPnr, Convert.ToDateTime(datum).AddHours(i), false, sArt, false, true, true, true, false);

                        if (lZeiterfassung != null && lZeiterfassung.Count > 0)
                        {
                            bool bZeit = false;

                            foreach (Zeiterfassung z in lZeiterfassung)
                            {
                                // The end becomes start plus ZeitBeendenAuto hours, keeping only
                                // the clock time. Start 07:30 with 12 gives 19:30; start 15:00
                                // with 12 gives 03:00.
                                DateTime dt = Convert.ToDateTime(z.beginn).AddHours(Models.Deklarationen.webApi.benutzerEinstellungen.ZeitBeendenAuto);
                                z.ende = dt.Hour.ToString("00") + ":" + dt.Minute.ToString("00");
                                // Every closed entry is marked as "not clocked out" and set to
                                // resync; only the first is used for the reminder text.
                                z.grund = Models.Deklarationen.gsNichtAusgestempelt;
                                z.sync = false;
                                if (!bZeit)
                                {
                                    bZeit = true;
                                    if (z.kst > 0)
                                    {
                                        msNachrichtNichtAusgestempelt = Convert.ToString(z.kst);
                                        Kostenstelle knichtStand = mdb.GetKostenstelle(Models.Deklarationen.webApi.benutzerEinstellungen.Firma, z.kst);
                                        if (knichtStand != null && knichtStand.bez != null)
                                        {
                                            msNachrichtNichtAusgestempelt = msNachrichtNichtAusgestempelt + " " + base_.NullCut.String_(knichtStand.bez);
                                        }
                                    }
                                }
                                // Each closed entry is saved at once; the reminder itself is shown
                                // later by the upload timer.
                                mdb.setZeiterfassung(z);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    base_.LogError(msLog + ".DatenLesenSource_nicht ausgestempelt", ex.Message, "");

                }
                #endregion Nicht beende Zeiten werden beendet


                bool bZTIEingegeben = false;

                // The user's own entries are loaded with the same shifted date; only element 0 is
                // examined below.
                mlzeiterfassung = mdb.getZeiterfassung(Models.Deklarationen.webApi.benutzerEinstellungen.Firma, 0, Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer, Convert.ToDateTime(datum).AddHours(i), false, Models.Deklarationen.SingleModus, false, true, true, false, false);

                // Element 0 counts as open when it has a start and its end is empty or "00:00";
                // 00:00 is read as no end.
                if (mlzeiterfassung != null && mlzeiterfassung.Count > 0
                    && mlzeiterfassung[0].beginn.Length > 0 && (mlzeiterfassung[0].ende.Length == 0 | mlzeiterfassung[0].ende.Equals("00:00")))
                {
                    bZTIEingegeben = true;
                    miKst = mlzeiterfassung[0].kst;
                    msGuid = mlzeiterfassung[0].guid;
                    msRev = mlzeiterfassung[0].rev;
                    miJahr = mlzeiterfassung[0].jahr;
                    miAsnr = mlzeiterfassung[0].asnr;
                    mbQRCode = mlzeiterfassung[0].qr_code;
                    // The name comes from the local table. If it is missing, LesenAsyncKst runs
                    // without being awaited and sets the label again after the server answers.
                    Kostenstelle k = mdb.GetKostenstelle(Models.Deklarationen.webApi.benutzerEinstellungen.Firma, miKst);
                    if (k != null && k.bez != null)
                    {
                        msKst_Bez = k.bez;
                    }
                    else
                    {
                        LesenAsyncKst(true);
                    }

                    // The second line shows msRev. When the year and number are both positive, the
                    // work-order text replaces it.
                    string sRev = "";
                    if (msRev != null && msRev.Length > 0)
                    {
                        sRev = "  Revier: " + msRev;
                    }
                    if ((miJahr > 0) & (miAsnr > 0))
                    {
                        sRev = "  Arbeitsschein: " + miJahr.ToString() + "/" + miAsnr.ToString();
                    }

                    // The name shown may be the previous msKst_Bez until LesenAsyncKst finishes.
                    txtNameKst.Text = miKst.ToString() + " " + msKst_Bez;
                    txtNameRevier.Text = sRev;
                    // lblStart holds the start as HH:mm. AktualisierenZeit and ZeitSetzenAsync
                    // parse it back as today's time.
                    lblStart.Text = mlzeiterfassung[0].beginn;
                    lblStartText.IsVisible = true;

                    if (!mlzeiterfassung[0].ende.Equals("00:00") & !mlzeiterfassung[0].ende.Equals(""))
                    {
                        lblEnde.Text = mlzeiterfassung[0].ende;
                    }
                    else
                    {
                        lblScan.Text = msScanEnde;
                    }

                    // DatenLesenPause restores the break slots. If a break is open, it switches
                    // the label to break-end and starts the break display.
                    DatenLesenPause();

                    // With lblEndeText still reading msScanDauer and no break start shown, the
                    // entry is simply running. Stop is offered, and the break button appears while
                    // at least one break end slot is empty.
                    if (lblEndeText.Text.Equals(msScanDauer) && lblPauseStart.Text.Length == 0)
                    {
                        lblScan.Text = msScanEnde;
                        if (mdatePauseEnde == default(DateTime) || mdatePauseEnde1 == default(DateTime)
                            || mdatePauseEnde2 == default(DateTime) || mdatePauseEnde3 == default(DateTime)
                            || mdatePauseEnde4 == default(DateTime) || mdatePauseEnde5 == default(DateTime))
                        {
                            cmdPause.IsVisible = true;
                        }
                    }

                    // StartStop(false) hides the start button and shows the stop or break-end
                    // button to match the state just set.
                    StartStop(false);
                }

                // With no open entry the page is reset, which also puts msBitteScannen into
                // txtNameKst.
                if (bZTIEingegeben == false)
                {
                    EingabeLeeren();
                }

                // The busy indicator is stopped; OnScanButtonClicked requires that before it
                // accepts a tap.
                indi.IsRunning = false;
                indi.IsEnabled = false;
                indi.IsVisible = true;
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".DatenLesenSource", ex.Message, "");

            }
        }

        private void DatenLesenPause() //DatenAusgabedb in Datenlesen
        {
            // Copies the break data of mlzeiterfassung[0] into the slots; a slot's end is its
            // begin plus its stored minutes. For example, pause_beginn2 10:00 with pause2 "15"
            // gives mdatePauseEnde2 10:15. A slot with a begin but no minutes is an open break,
            // and since slots go from 1 to 5, the last open one sets the label and flag.
            // DatenLesenSource calls this only after checking that the list has an element.
            try
            {
                int iPause = 0;
                DateTime datePauseStart = default(DateTime);
                string sPauseDauer = "";
                for (int i = 1; i <= 5; i++)
                {
                    switch (i)
                    {
                        case 1:
                            // Slot 1 checks the first-break fields and their slot-0 mirror
                            // together. The | operators let either begin and either empty duration
                            // count.
                            if ((mlzeiterfassung[0].pause_beginn != default(DateTime) | mlzeiterfassung[0].pause_beginn1 != default(DateTime))
                                && (mlzeiterfassung[0].pause.Length == 0 | mlzeiterfassung[0].pause1.Length == 0))
                            {
                                datePauseStart = mlzeiterfassung[0].pause_beginn;
                                sPauseDauer = mlzeiterfassung[0].pause;
                                iPause = i;
                                mbPause[i] = true;
                                lblPauseStartText.Text = "1. Pause";
                            }
                            // Begins are copied for every slot, open or closed, so the break
                            // chains in PauseBeendetOK and PauseBeendenStarten also see closed
                            // breaks.
                            mdatePauseBeginn = mlzeiterfassung[0].pause_beginn;
                            mdatePauseBeginn1 = mlzeiterfassung[0].pause_beginn1;

                            if (mlzeiterfassung[0].pause.Length > 0)
                            {
                                mdatePauseEnde = mdatePauseBeginn.AddMinutes(base_.NullCut.Double_(mlzeiterfassung[0].pause));
                            }
                            if (mlzeiterfassung[0].pause1.Length > 0)
                            {
                                mdatePauseEnde1 = mdatePauseBeginn1.AddMinutes(base_.NullCut.Double_(mlzeiterfassung[0].pause1));
                            }
                            break;

                        case 2:
                            if (mlzeiterfassung[0].pause_beginn2 != default(DateTime) && mlzeiterfassung[0].pause2.Length == 0)
                            {
                                datePauseStart = mlzeiterfassung[0].pause_beginn2;
                                sPauseDauer = mlzeiterfassung[0].pause2;
                                iPause = i;
                                mbPause[i] = true;
                                lblPauseStartText.Text = "2. Pause";
                            }
                            mdatePauseBeginn2 = mlzeiterfassung[0].pause_beginn2;
                            if (mlzeiterfassung[0].pause2.Length > 0)
                            {
                                mdatePauseEnde2 = mdatePauseBeginn2.AddMinutes(base_.NullCut.Double_(mlzeiterfassung[0].pause2));
                            }
                            break;

                        case 3:
                            if (mlzeiterfassung[0].pause_beginn3 != default(DateTime) && mlzeiterfassung[0].pause3.Length == 0)
                            {
                                datePauseStart = mlzeiterfassung[0].pause_beginn3;
                                sPauseDauer = mlzeiterfassung[0].pause3;
                                iPause = i;
                                mbPause[i] = true;
                                lblPauseStartText.Text = "3. Pause";
                            }
                            mdatePauseBeginn3 = mlzeiterfassung[0].pause_beginn3;
                            if (mlzeiterfassung[0].pause3.Length > 0)
                            {
                                mdatePauseEnde3 = mdatePauseBeginn3.AddMinutes(base_.NullCut.Double_(mlzeiterfassung[0].pause3));
                            }
                            break;

                        case 4:
                            if (mlzeiterfassung[0].pause_beginn4 != default(DateTime) && mlzeiterfassung[0].pause4.Length == 0)
                            {
                                datePauseStart = mlzeiterfassung[0].pause_beginn4;
                                sPauseDauer = mlzeiterfassung[0].pause4;
                                iPause = i;
                                mbPause[i] = true;
                                lblPauseStartText.Text = "4. Pause";
                            }
                            mdatePauseBeginn4 = mlzeiterfassung[0].pause_beginn4;
                            if (mlzeiterfassung[0].pause4.Length > 0)
                            {
                                mdatePauseEnde4 = mdatePauseBeginn4.AddMinutes(base_.NullCut.Double_(mlzeiterfassung[0].pause4));
                            }
                            break;

                        case 5:
                            if (mlzeiterfassung[0].pause_beginn5 != default(DateTime) && mlzeiterfassung[0].pause5.Length == 0)
                            {
                                datePauseStart = mlzeiterfassung[0].pause_beginn5;
                                sPauseDauer = mlzeiterfassung[0].pause5;
                                iPause = i;
                                mbPause[i] = true;
                                lblPauseStartText.Text = "5. Pause";
                            }
                            mdatePauseBeginn5 = mlzeiterfassung[0].pause_beginn5;
                            if (mlzeiterfassung[0].pause5.Length > 0)
                            {
                                mdatePauseEnde5 = mdatePauseBeginn5.AddMinutes(base_.NullCut.Double_(mlzeiterfassung[0].pause5));
                            }
                            break;
                    }
                }

                // If a break was found open, its start and duration are shown. When the chosen
                // slot still has minutes, which the combined slot-1 check allows, that fixed
                // length is shown with zero seconds: 20 minutes gives 20:00, 75 gives 01:15:00.
                // Otherwise the live time since the break start is shown and lblScan switches to
                // break-end.
                if (datePauseStart != default(DateTime))
                {
                    double iPauseDauer = 0;
                    bool Dauervorhanden = false;

                    if (sPauseDauer.Length > 0)
                    {
                        iPauseDauer = base_.NullCut.Double_(sPauseDauer);
                        Dauervorhanden = true;
                    }

                    lblPauseDauer.IsVisible = true;
                    lblPauseDauerText.IsVisible = true;
                    if (iPauseDauer > 0 || Dauervorhanden)
                    {
                        TimeSpan span = new TimeSpan(0, Convert.ToInt32(iPauseDauer), 0);
                        string strans = span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
                        if (span.Hours > 0)
                        {
                            strans = span.Hours.ToString("00") + ":" + strans;
                        }
                        lblPauseDauer.Text = strans;

                        switch (iPause)
                        {
                            case 0: mdatePauseEnde = datePauseStart.AddMinutes(iPauseDauer); break;
                            case 1: mdatePauseEnde1 = datePauseStart.AddMinutes(iPauseDauer); break;
                            case 2: mdatePauseEnde2 = datePauseStart.AddMinutes(iPauseDauer); break;
                            case 3: mdatePauseEnde3 = datePauseStart.AddMinutes(iPauseDauer); break;
                            case 4: mdatePauseEnde4 = datePauseStart.AddMinutes(iPauseDauer); break;
                            case 5: mdatePauseEnde5 = datePauseStart.AddMinutes(iPauseDauer); break;
                        }

                        lblScan.Text = msScanEnde;
                    }
                    else
                    {
                        lblPauseDauer.Text = PauseZeitSetzen(datePauseStart);
                        lblScan.Text = msScanPauseEnde;
                    }

                    lblPauseStart.Text = datePauseStart.Hour.ToString("00") + ":" + datePauseStart.Minute.ToString("00");
                    lblPauseStart.IsVisible = true;
                    lblPauseStartText.IsVisible = true;
                    // TimerSetzen(true) starts the 1-second break display if it is not running
                    // yet.
                    TimerSetzen(true);
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".DatenLesenPause", ex.Message, "");
            }
        }

        #endregion Timer

        #region Aktualisieren / Timer


        private void TimerSetzen(bool Pause)
        {
            // Sets up the shared System.Timers.Timer kept in Models.Deklarationen. With Pause it
            // makes sure the break display runs and enables the shared timer without changing its
            // handler. Without Pause the timer is disabled unless the condition below holds.
            try
            {
                bool bEnabled = false;
                // The timer is created once and shared across page instances.
                if (Models.Deklarationen.mtimerZeit == null)
                {
                    Models.Deklarationen.mtimerZeit = new System.Timers.Timer();
                }

                if (Pause)
                {
                    OnTimedEventPause_();
                    bEnabled = true;
                }
                else
                {
                    // The 10-second timer is armed when a time is finished, with its handler added
                    // once; its tick clears the page on the UI thread, and clearing the page removes
                    // the handler, so a later break that enables the timer does not fire it.
                    if (((lblStart.Text.Length > 0) & (lblEnde.Text.Length > 0)) | ((lblStart.Text.Length == 0) & lblEndeText.Text.Equals(msScanDauer)))
                    {
                        Models.Deklarationen.mtimerZeit.Interval = 10000;
                        Models.Deklarationen.mtimerZeit.Elapsed -= OnTimedEvent;
                        Models.Deklarationen.mtimerZeit.Elapsed += OnTimedEvent;
                        bEnabled = true;
                    }
                }
                // Any other state disables the shared timer, which cancels a pending clear.
                Models.Deklarationen.mtimerZeit.Enabled = bEnabled;
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".TimerSetzen", ex.Message, "");
            }
        }

        /// <summary>
        /// Elapsed runs on a pool thread. The handler detaches itself first, so a repeat elapse
        /// does nothing, then hands EingabeLeeren to the main thread, which owns the labels.
        /// </summary>
        private void OnTimedEvent(Object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                Models.Deklarationen.mtimerZeit.Elapsed -= OnTimedEvent;
                MainThread.BeginInvokeOnMainThread(EingabeLeeren);
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".OnTimedEvent", ex.Message, "");
            }
        }

        private void EingabeLeeren()
        {
            // Resets the page to the ready-to-scan state. It clears the scan-end flags, every
            // open-entry field and break slot, resets the labels and buttons, disables the shared
            // timer, and runs the version and message check. If any step throws, the second try
            // calls AppVerlassen, which alerts and quits.
            bool bFehler = false;

            try
            {
                // Clearing the scan-end flags keeps EventPage_OnAppearingAnmeldung from ending the
                // next entry on a later appearance.
                Models.Deklarationen.ScanQRCodeKstFalsch = "";
                Models.Deklarationen.QRCode_Ende = "";
                Models.Deklarationen.ScanQRCodeKstBeenden = false;
                Models.Deklarationen.ScanQRCodeKstBeendenFalscheKSt = false;
                miKst = 0;
                msRev = "";
                miAsnr = 0;
                miJahr = 0;
                mbQRCode = false;
                msGuid = "";
                msKst_Bez = "";
                mdatePauseBeginn = default(DateTime); mdatePauseEnde = default(DateTime);
                mdatePauseBeginn1 = default(DateTime); mdatePauseEnde1 = default(DateTime);
                mdatePauseBeginn2 = default(DateTime); mdatePauseEnde2 = default(DateTime);
                mdatePauseBeginn3 = default(DateTime); mdatePauseEnde3 = default(DateTime);
                mdatePauseBeginn4 = default(DateTime); mdatePauseEnde4 = default(DateTime);
                mdatePauseBeginn5 = default(DateTime); mdatePauseEnde5 = default(DateTime);

                // A fresh array clears every break flag at once.
                mbPause = new bool[6];

                // txtNameKst now shows msBitteScannen and lblEndeText shows msScanDauer. With
                // lblStart empty, AktualisierenZeit shows no running time.
                txtNameKst.Text = msBitteScannen;
                txtNameRevier.Text = "";
                lblStart.Text = "";
                lblStartText.IsVisible = false;
                lblEnde.Text = "";
                lblEndeText.IsVisible = false;
                lblEndeText.Text = msScanDauer;
                lblPauseDauer.Text = "";
                lblPauseDauerText.IsVisible = false;
                lblPauseStart.Text = "";
                cmdPause.IsVisible = false;
                lblScan.Text = msScanStart;

                StartStop(true);

                // The 1-second break display timer keeps running. With every slot cleared it finds
                // no open break and leaves the labels alone.
                lblPauseStart.IsVisible = false;
                lblPauseStartText.IsVisible = false;

                // Disabled and detached here too, so a pending 10-second clear does not run after
                // a manual reset.
                if (Models.Deklarationen.mtimerZeit != null)
                {
                    Models.Deklarationen.mtimerZeit.Enabled = false;
                    Models.Deklarationen.mtimerZeit.Elapsed -= OnTimedEvent;
                }
                indi.IsRunning = false;
                indi.IsEnabled = false;
                indi.IsVisible = true;

                VersionUeberpruefen();
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".EingabeLeeren 1", ex.Message, "");

                // bFehler passes the failure on to the second try, which quits the app through
                // AppVerlassen.
                bFehler = true;
            }

            try
            {
                if (bFehler)
                {
                    AppVerlassen();
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".EingabeLeeren 2", ex.Message, "");
            }
        }

        private void OnTimedEventPause(Object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                DateTime datePauseBeginn = default(DateTime);
                DateTime datePauseEnde = default(DateTime);

                if ((mdatePauseBeginn != default(DateTime)) | (mdatePauseEnde != default(DateTime)))
                {
                    datePauseBeginn = mdatePauseBeginn;
                    datePauseEnde = mdatePauseEnde;
                }

                if ((mdatePauseBeginn1 != default(DateTime)) | (mdatePauseEnde1 != default(DateTime)))
                {
                    datePauseBeginn = mdatePauseBeginn1;
                    datePauseEnde = mdatePauseEnde1;
                }

                if ((mdatePauseBeginn2 != default(DateTime)) | (mdatePauseEnde2 != default(DateTime)))
                {
                    datePauseBeginn = mdatePauseBeginn2;
                    datePauseEnde = mdatePauseEnde2;
                }

                if ((mdatePauseBeginn3 != default(DateTime)) | (mdatePauseEnde3 != default(DateTime)))
                {
                    datePauseBeginn = mdatePauseBeginn3;
                    datePauseEnde = mdatePauseEnde3;
                }
                if ((mdatePauseBeginn4 != default(DateTime)) | (mdatePauseEnde4 != default(DateTime)))
                {
                    datePauseBeginn = mdatePauseBeginn4;
                    datePauseEnde = mdatePauseEnde4;
                }
                if ((mdatePauseBeginn5 != default(DateTime)) | (mdatePauseEnde5 != default(DateTime)))
                {
                    datePauseBeginn = mdatePauseBeginn5;
                    datePauseEnde = mdatePauseEnde5;
                }

                #region Start Timer Pause
                if (lblPauseDauer != null && lblPauseStart != null)
                {
                    if ((datePauseBeginn != default(DateTime)) & (datePauseEnde == default(DateTime)))
                    {
                        // The live break display is only started while the last used slot has a
                        // begin without an end. mbPauseTimerStart is set once the 1-second timer
                        // runs, so later breaks and reloads use that one timer.
                        if ((base_.DatumEuropa() - datePauseBeginn).TotalMinutes > 0 && !mbPauseTimerStart)
                        {
                            var timer = Dispatcher.CreateTimer();
                            timer.Interval = TimeSpan.FromSeconds(1);
                            timer.Tick += (s, e) =>
                            {
                                MainThread.BeginInvokeOnMainThread(async () =>
                                {
                                    methodRunPeriodically();
                                });
                            };
                            timer.Start();
                            mbPauseTimerStart = true;
                        }
                    }
                }
                #endregion Start Timer Pause
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".OnTimedEventPause", ex.Message, "");
            }
        }

        private void OnTimedEventPause_()
        {
            // Starts the live break display when needed. The walk over slots 0 to 5 keeps the last
            // slot that has a begin or an end; with slots 0/1 closed and slot 2 begun, it picks
            // slot 2. Only if that slot has a past begin, no end, and no display timer exists yet,
            // a 1-second dispatcher timer is created that calls methodRunPeriodically. Nothing
            // stops that timer; later breaks reuse it.
            try
            {
                DateTime datePauseBeginn = default(DateTime);
                DateTime datePauseEnde = default(DateTime);

                if ((mdatePauseBeginn != default(DateTime)) | (mdatePauseEnde != default(DateTime)))
                {
                    datePauseBeginn = mdatePauseBeginn;
                    datePauseEnde = mdatePauseEnde;
                }

                if ((mdatePauseBeginn1 != default(DateTime)) | (mdatePauseEnde1 != default(DateTime)))
                {
                    datePauseBeginn = mdatePauseBeginn1;
                    datePauseEnde = mdatePauseEnde1;
                }

                if ((mdatePauseBeginn2 != default(DateTime)) | (mdatePauseEnde2 != default(DateTime)))
                {
                    datePauseBeginn = mdatePauseBeginn2;
                    datePauseEnde = mdatePauseEnde2;
                }

                if ((mdatePauseBeginn3 != default(DateTime)) | (mdatePauseEnde3 != default(DateTime)))
                {
                    datePauseBeginn = mdatePauseBeginn3;
                    datePauseEnde = mdatePauseEnde3;
                }
                if ((mdatePauseBeginn4 != default(DateTime)) | (mdatePauseEnde4 != default(DateTime)))
                {
                    datePauseBeginn = mdatePauseBeginn4;
                    datePauseEnde = mdatePauseEnde4;
                }
                if ((mdatePauseBeginn5 != default(DateTime)) | (mdatePauseEnde5 != default(DateTime)))
                {
                    datePauseBeginn = mdatePauseBeginn5;
                    datePauseEnde = mdatePauseEnde5;
                }


                #region Start Timer Pause
                if (lblPauseDauer != null && lblPauseStart != null)
                {
                    if ((datePauseBeginn != default(DateTime)) & (datePauseEnde == default(DateTime)))
                    {
                        if ((base_.DatumEuropa() - datePauseBeginn).TotalMinutes > 0 && !mbPauseTimerStart)
                        {
                            var timer = Dispatcher.CreateTimer();
                            timer.Interval = TimeSpan.FromSeconds(1);
                            timer.Tick += (s, e) =>
                            {
                                MainThread.BeginInvokeOnMainThread(async () =>
                                {
                                    methodRunPeriodically();
                                });
                            };
                            timer.Start();
                            mbPauseTimerStart = true;
                        }
                    }
                }
                #endregion Start Timer Pause
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".OnTimedEventPause", ex.Message, "");
            }
        }

        private void methodRunPeriodically()
        {
            // Break display tick. It picks the last used slot as OnTimedEventPause_ does and,
            // while that slot has a begin but no end, shows the time since the begin. For example,
            // begin 12:00:00 seen at 12:07:30 shows 07:30. After the break ends or the page is
            // cleared, ticks leave the labels unchanged.
            try
            {
                DateTime dateBeginnPause = DateTime.MinValue;
                DateTime dateEndePause = DateTime.MinValue;

                if ((mdatePauseBeginn != default(DateTime)) | (mdatePauseEnde != default(DateTime)))
                {
                    dateBeginnPause = mdatePauseBeginn;
                    dateEndePause = mdatePauseEnde;
                }

                if ((mdatePauseBeginn1 != default(DateTime)) | (mdatePauseEnde1 != default(DateTime)))
                {
                    dateBeginnPause = mdatePauseBeginn1;
                    dateEndePause = mdatePauseEnde1;
                }

                if ((mdatePauseBeginn2 != default(DateTime)) | (mdatePauseEnde2 != default(DateTime)))
                {
                    dateBeginnPause = mdatePauseBeginn2;
                    dateEndePause = mdatePauseEnde2;
                }

                if ((mdatePauseBeginn3 != default(DateTime)) | (mdatePauseEnde3 != default(DateTime)))
                {
                    dateBeginnPause = mdatePauseBeginn3;
                    dateEndePause = mdatePauseEnde3;
                }
                if ((mdatePauseBeginn4 != default(DateTime)) | (mdatePauseEnde4 != default(DateTime)))
                {
                    dateBeginnPause = mdatePauseBeginn4;
                    dateEndePause = mdatePauseEnde4;
                }
                if ((mdatePauseBeginn5 != default(DateTime)) | (mdatePauseEnde5 != default(DateTime)))
                {
                    dateBeginnPause = mdatePauseBeginn5;
                    dateEndePause = mdatePauseEnde5;
                }

                if (lblPauseDauer != null && lblPauseStart != null)
                {
                    if ((dateBeginnPause != default(DateTime)) & (dateEndePause == default(DateTime)))
                    {
                        // A begin that is not yet in the past shows nothing.
                        if ((base_.DatumEuropa() - dateBeginnPause).TotalMinutes > 0)
                        {
                            lblPauseDauer.IsVisible = true;
                            lblPauseDauer.Text = PauseZeitSetzen(dateBeginnPause);
                            lblPauseDauerText.IsVisible = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".methodRunPeriodically", ex.Message, "");
            }
        }

        private string PauseZeitSetzen(DateTime datePauseBeginn)
        {
            string sTime = "";
            // Formats the time since a break began as MM:SS, with an HH: prefix from one hour on.
            // For example, 3 min 4 s gives 03:04 and 1 h 2 min 3 s gives 01:02:03. Returns an
            // empty string if the calculation throws.
            try
            {
                TimeSpan span = base_.DatumEuropa() - datePauseBeginn;
                if (span.TotalHours >= 1)
                {
                    sTime = span.Hours.ToString("00") + ":";
                }
                sTime = sTime + span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".PauseZeitSetzen", ex.Message, "");
            }
            return sTime;
        }

        private void PauseBezsetzen(DateTime datePauseBeginn) //timer
        {
            // Shows the break start as HH:mm and hides the break button while the break runs.
            try
            {
                lblPauseStart.Text = datePauseBeginn.Hour.ToString("00") + ":" + datePauseBeginn.Minute.ToString("00");
                lblPauseStart.IsVisible = true;
                lblPauseStartText.IsVisible = true;
                this.cmdPause.IsVisible = false;
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".PauseBezsetzen", ex.Message, "");
            }
        }

        private async void PauseBeendenStarten()
        {
            // Starts or ends a break after confirmation, but only while work is running. Starting
            // fills the first free begin slot, shows the start and saves the break begin through
            // ZeitSetzenAsync with Pause true. Ending closes the open slot, disables the shared
            // timer and saves the minutes the same way. StartStop(false) then refreshes the
            // buttons, even when nothing changed.
            try
            {
                string sTitle = "Möchten Sie die Pause starten?";
                // Any set break flag means a break is open, so the dialog offers to end it.
                if (mbPause[0] | mbPause[1] | mbPause[2] | mbPause[3] | mbPause[4] | mbPause[5])
                {
                    sTitle = "Möchten Sie die Pause beenden?";
                }

                // Breaks are only possible while a start is shown and lblEndeText still reads
                // msScanDauer.
                if ((lblStart.Text.Length > 0) && (lblEndeText.Text.Equals(msScanDauer)))
                {
                    bool answer = await DisplayAlert("Pause", sTitle, "Ja", "Nein");
                    if (answer == true)
                    {
                        DateTime datepDauerStart = default(DateTime);

                        if (sTitle.Equals("Möchten Sie die Pause starten?"))
                        {
                            datepDauerStart = default(DateTime);

                            // The first break fills slot 0 and its mirror, slot 1, with the same
                            // time; later breaks take slots 2 to 5 in order.
                            if (mdatePauseBeginn == default(DateTime))
                            {
                                mdatePauseBeginn = base_.DatumEuropa();
                                mdatePauseBeginn1 = mdatePauseBeginn;
                                datepDauerStart = mdatePauseBeginn1;

                                mbPause[1] = true;
                                lblPauseStartText.Text = "1. Pause";
                            }
                            else if (mdatePauseBeginn2 == default(DateTime))
                            {
                                mdatePauseBeginn2 = base_.DatumEuropa();
                                datepDauerStart = mdatePauseBeginn2;

                                mbPause[2] = true;
                                lblPauseStartText.Text = "2. Pause";
                            }
                            else if (mdatePauseBeginn3 == default(DateTime))
                            {
                                mdatePauseBeginn3 = base_.DatumEuropa();
                                datepDauerStart = mdatePauseBeginn3;

                                mbPause[3] = true;
                                lblPauseStartText.Text = "3. Pause";
                            }
                            else if (mdatePauseBeginn4 == default(DateTime))
                            {
                                mdatePauseBeginn4 = base_.DatumEuropa();
                                datepDauerStart = mdatePauseBeginn4;

                                mbPause[4] = true;
                                lblPauseStartText.Text = "4. Pause";
                            }
                            else if (mdatePauseBeginn5 == default(DateTime))
                            {
                                mdatePauseBeginn5 = base_.DatumEuropa();
                                datepDauerStart = mdatePauseBeginn5;

                                mbPause[5] = true;
                                lblPauseStartText.Text = "5. Pause";
                            }

                            TimerSetzen(true);
                            PauseBezsetzen(datepDauerStart);

                            // Saving with Pause true writes the break begin into the entry. It
                            // leaves start and end alone and does not arm the 10-second clear.
                            ZeitSetzenAsync(0, Models.Deklarationen.webApi.benutzerEinstellungen.Firma, base_.NullCut.Double_(Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer), miKst, msGuid, true, msRev, miJahr, miAsnr, Models.Deklarationen.QRCode_Ende);

                            // With the break-end label, a tap on the main button or an NFC tag
                            // reaches PauseBeendetOK, which opens the break-end dialog instead of
                            // ending work.
                            this.lblScan.Text = msScanPauseEnde;
                        }
                        else
                        {
                            // Ending is possible while any end slot is empty. The chain closes the
                            // highest slot whose begins are all set and whose end is empty, and
                            // the final branch closes slots 0 and 1 together. For example, with
                            // slots 0/1 closed and slot 2 open, the slot 5, 4 and 3 tests fail on
                            // empty begins and the slot 2 test matches.
                            if (mdatePauseEnde == default(DateTime) || mdatePauseEnde1 == default(DateTime) ||
                                mdatePauseEnde2 == default(DateTime) || mdatePauseEnde3 == default(DateTime) ||
                                mdatePauseEnde4 == default(DateTime) || mdatePauseEnde5 == default(DateTime))
                            {
                                lblScan.Text = msScanEnde;

                                if (mdatePauseBeginn != default(DateTime) &&
                                    mdatePauseBeginn1 != default(DateTime) &&
                                    mdatePauseBeginn2 != default(DateTime) &&
                                    mdatePauseBeginn3 != default(DateTime) &&
                                    mdatePauseBeginn4 != default(DateTime) &&
                                    mdatePauseBeginn5 != default(DateTime) &&
                                    mdatePauseEnde5 == default(DateTime))
                                {
                                    mbPause[5] = false;
                                    mdatePauseEnde5 = base_.DatumEuropa();
                                }
                                else if (mdatePauseBeginn != default(DateTime) &&
                                     mdatePauseBeginn1 != default(DateTime) &&
                                     mdatePauseBeginn2 != default(DateTime) &&
                                     mdatePauseBeginn3 != default(DateTime) &&
                                     mdatePauseBeginn4 != default(DateTime) &&
                                    mdatePauseEnde4 == default(DateTime))
                                {
                                    mbPause[4] = false;
                                    mdatePauseEnde4 = base_.DatumEuropa();
                                }
                                else if (mdatePauseBeginn != default(DateTime) &&
                                     mdatePauseBeginn1 != default(DateTime) &&
                                     mdatePauseBeginn2 != default(DateTime) &&
                                     mdatePauseBeginn3 != default(DateTime) &&
                                    mdatePauseEnde3 == default(DateTime))
                                {
                                    mbPause[3] = false;
                                    mdatePauseEnde3 = base_.DatumEuropa();
                                }
                                else if (mdatePauseBeginn != default(DateTime) &&
                                     mdatePauseBeginn1 != default(DateTime) &&
                                     mdatePauseBeginn2 != default(DateTime) &&
                                    mdatePauseEnde2 == default(DateTime))
                                {
                                    mdatePauseEnde2 = base_.DatumEuropa();
                                    mbPause[2] = false;
                                }
                                else
                                {
                                    mdatePauseEnde1 = base_.DatumEuropa();
                                    mdatePauseEnde = base_.DatumEuropa();
                                    mbPause[1] = false;
                                }

                                if (Models.Deklarationen.mtimerZeit != null)
                                {
                                    Models.Deklarationen.mtimerZeit.Enabled = false;
                                }

                                ZeitSetzenAsync(0, Models.Deklarationen.webApi.benutzerEinstellungen.Firma, base_.NullCut.Double_(Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer),
                                    miKst, msGuid, true, msRev, miJahr, miAsnr, Models.Deklarationen.QRCode_Ende);
                            }
                            else
                            {
                                // With every end slot filled, all five breaks have been taken.
                                await DisplayAlert("Pause", "Pause wurde bereits genommen.", "OK");
                            }
                        }
                    }
                }
                StartStop(false);
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".cmdPauseOnClick", ex.Message, "");

            }
        }

        #endregion Aktualisieren / Timer

        #region OptionsMenu / Scann / Lizenz

        void OnPauseButtonClicked(object sender, EventArgs args)
        {
            try
            {
                // PauseBeendenStarten catches its own errors; this try only covers the start of
                // the call.
                PauseBeendenStarten();
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".OnPauseButtonClicked", ex.Message, "");

            }
        }

        protected override bool OnBackButtonPressed()
        {
            // On Android with NFC scanning enabled, the back button is consumed (true is returned)
            // and the user is asked whether to quit. Elsewhere, false lets the default back
            // navigation run. Settings come from a new WebApi, not the shared one.
            bool bret = true;
            try
            {
                Services.WebApi webApi = new Services.WebApi();
                if (webApi != null && webApi.benutzerEinstellungen != null && DeviceInfo.Platform == DevicePlatform.Android & webApi.benutzerEinstellungen.ScanNFC)
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        if (await DisplayAlert("GarraRio", "Möchten Sie GarraRio schließen?", "Ja", "Nein"))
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
                    bret = false;
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".OnBackButtonPressed", ex.Message, "");

            }
            return bret;
        }

        private async Task<bool> LizenzBenutzerPersonalKontrolleAsync() //Günstig wenn eine Lizenz aktiviert wurde
        {
            // Checks login, user name, company and personnel number in that order. Each failing
            // check overwrites the message, so the last one wins: empty company and personnel
            // number show the personnel-number text. Any failure opens the license scan page, or
            // requests camera access, and false is returned. A null among the three strings throws
            // on Length, and the catch then alerts and quits the app.
            bool bAppBeenden = false;
            try
            {
                string sMsg = "";
                if (Models.Deklarationen.webApi == null)
                {
                    Models.Deklarationen.webApi = new Services.WebApi();
                }

                // A WebApi without settings is replaced once; if settings are still missing, the
                // check fails.
                if (Models.Deklarationen.webApi != null && Models.Deklarationen.webApi.benutzerEinstellungen == null)
                {
                    Models.Deklarationen.webApi = new Services.WebApi();
                }

                if (Models.Deklarationen.webApi != null && Models.Deklarationen.webApi.benutzerEinstellungen != null)
                {
                    if (Models.Deklarationen.webApi.benutzerEinstellungen.AnmeldungErfolgreich == false)
                    {
                        sMsg = "Bitte prüfen Sie die Lizenz.";
                        bAppBeenden = true;
                    }

                    if (Models.Deklarationen.webApi.benutzerEinstellungen.Benutzername.Length == 0)
                    {
                        sMsg = "Bitte prüfen Sie den Benutzernamen.";
                        bAppBeenden = true;
                    }

                    if (Models.Deklarationen.webApi.benutzerEinstellungen.Firma.Length == 0)
                    {
                        sMsg = "Bitte prüfen Sie die Firma.";
                        bAppBeenden = true;
                    }

                    if (Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer.Length == 0)
                    {
                        sMsg = "Bitte prüfen Sie die Personalnummer.";
                        bAppBeenden = true;
                    }
                }
                else
                {
                    bAppBeenden = true;
                }

                if (bAppBeenden)
                {
                    await DisplayAlert("GarraRio", msAnmeldung + sMsg, "ok");
                    if (mvPermissionStatusCamera == PermissionStatus.Granted)
                    {
                        ScanPage scanQrCodePage = new ScanPage(Models.Deklarationen.GarraRio_Scan_Lizenz, "", "", "", 0, "", 0, 0);
                        await Navigation.PushAsync(scanQrCodePage, true);
                    }
                    else
                    {
                        await PermissionsFotoLocation();
                    }
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".LizenzBenutzerPersonalKontrolleAsync", ex.Message, "");

                await DisplayAlert("Beenden", "GarraRio wird beendet! Fehler: " + ex.Message, "ok");
                if (Microsoft.Maui.Controls.Application.Current != null)
                {
                    Microsoft.Maui.Controls.Application.Current.Quit();
                }
            }

            return (bAppBeenden == false);
        }

        private async void OnScanButtonClicked(object sender, System.EventArgs args)
        {
            // Main button. With an entry open it ends the time by QR scan page, NFC prompt or
            // confirmation; when idle it starts one through the QR scan page or an NFC prompt. The
            // guard flag blocks double taps. It stays set when a scan page is pushed, and
            // OnAppearing clears it on return.
            if (bOnScanButtonClicked == false)
            {
                bOnScanButtonClicked = true;
                bool bAufrufPushNavigation = false;

                #region Scannen
                try
                {
                    // Refuses while the page still shows the loading text or the indicator is
                    // running.
                    if (txtNameKst.Text.Equals(msBitteWarten) | indi.IsRunning)
                    {
                        await DisplayAlert("Initialisierung", "Bitte warten Sie noch ein paar Sekunden, bevor Sie starten dürfen.", "OK");
                    }
                    else
                    {
                        // A failed license or user check has already shown its alert and opened
                        // the license scan.
                        if (await LizenzBenutzerPersonalKontrolleAsync() && Models.Deklarationen.webApi.benutzerEinstellungen != null)
                        {
                            if (lblScan.Text.ToString().Equals(msScanEnde) | lblScan.Text.ToString().Equals(msScanPauseEnde))
                            {
                                if (ZeitspanneOK((lblPauseStart.Text.Replace(msPauseStart, "").Length > 0), lblStart.Text,
                            lblEndeText.Text.Equals(msScanDauer) ? DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString() : lblEnde.Text))
                                {
                                    try
                                    {
                                        // PauseBeendetOK(true) turns a tap during a break into the
                                        // break-end dialog and stops the end here.
                                        if (PauseBeendetOK(true))
                                        {
                                            // An end scan is required unless the entry came from a
                                            // work-order request (mbQRCode); such entries end with
                                            // a confirmation.
                                            if (Models.Deklarationen.webApi.benutzerEinstellungen.ScanEndeErforderlich == true && mbQRCode == false)
                                            {
                                                // In QR mode the scan page opens. In NFC mode the
                                                // user is asked to hold the phone to a tag, and
                                                // onStartNfCScanAsync handles the tag.
                                                if (ScanArt.Text.Equals(Models.Deklarationen.QRCode))
                                                {
                                                    if (mvPermissionStatusCamera == PermissionStatus.Granted)
                                                    {
                                                        bAufrufPushNavigation = true;
                                                        // The scan page receives the open entry's cost
                                                        // center, msRev, year and number. On return,
                                                        // EventPage_OnAppearingAnmeldung ends the time if
                                                        // ScanQRCodeKstBeenden has been set.
                                                        ScanPage scanQrCodePage = new ScanPage(Models.Deklarationen.GarraRio_Scan_Kostenstelle, Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer, Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer_Name, Models.Deklarationen.webApi.benutzerEinstellungen.Benutzername, miKst, msRev, miJahr, miAsnr);
                                                        await Navigation.PushAsync(scanQrCodePage, true);
                                                    }
                                                    else
                                                    {
                                                        await PermissionsFotoLocation();
                                                    }
                                                }
                                                else
                                                {
                                                    await DisplayAlert("NFC", "Bitte halten sie das Smartphone an den NFC.", "OK");
                                                }
                                            }
                                            else
                                            {
                                                bool answer = await DisplayAlert("Beenden", "Möchten sie die Arbeitszeit beenden", "Ja", "Nein");
                                                if (answer == true)
                                                {
                                                    ZeitSetzen();
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        base_.LogError(msLog + ".OnScanButtonClicked", ex.Message, "");
                                        bOnScanButtonClicked = false;
                                    }
                                }
                            }
                            else if (lblScan.Text.ToString().Equals(msScanStart) && txtNameKst.Text.Equals(msBitteScannen))
                            {
                                try
                                {
                                    bool bScan = true;
                                    // Same-minute check as on the NFC path: a start is refused
                                    // while the latest entry's end equals the current HH:mm, and
                                    // the wait shown is the seconds left in that minute.
                                    ObservableCollection<Zeiterfassung> lZeiterfassung = mdb.getZeiterfassung(Models.Deklarationen.webApi.benutzerEinstellungen.Firma, 0, Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer, Convert.ToDateTime(msAktDatum), false, Models.Deklarationen.SingleModus, false, false, false, false, false);
                                    if (lZeiterfassung.Count > 0)
                                    {
                                        DateTime datHeute = base_.DatumEuropa();
                                        if (lZeiterfassung.FirstOrDefault().ende.Equals(datHeute.Hour.ToString("00") + ":" + datHeute.Minute.ToString("00")))
                                        {
                                            bScan = false;
                                            await DisplayAlert("Start", "Bitte warten Sie noch " + (60 - base_.DatumEuropa().Second).ToString()
                                                + " Sekunden, bevor Sie erneut die Arbeitszeit starten dürfen.", "OK");
                                        }
                                    }

                                    if (bScan)
                                    {
                                        if (ScanArt.Text.Equals(Models.Deklarationen.QRCode))
                                        {
                                            if (Models.Deklarationen.webApi.t666())
                                            {
                                                DatenSchreibenKostenstelleNeg_ZtiAsync(Models.Deklarationen.webApi.benutzerEinstellungen.Firma, 11148001, false, "", "", "", false, "");

                                                DatenLesenSource(msAktDatum);
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    if (mvPermissionStatusCamera == PermissionStatus.Granted)
                                                    {
                                                        bAufrufPushNavigation = true;
                                                        ScanPage scanQrCodePage = new ScanPage(Models.Deklarationen.GarraRio_Scan_Kostenstelle, Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer, Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer_Name, Models.Deklarationen.webApi.benutzerEinstellungen.Benutzername, miKst, msRev, miJahr, miAsnr);
                                                        await Navigation.PushAsync(scanQrCodePage, true);
                                                    }
                                                    else
                                                    {
                                                        await PermissionsFotoLocation();
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Services.base_.LogError(msLog + ".OnScanButtonClicked2", ex.Message, "");
                                                }
                                            }
                                        }
                                        else
                                        {
                                            await DisplayAlert("NFC", "Bitte halten sie das Smartphone an den NFC.", "OK");
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Services.base_.LogError("OnScanButtonClicked.Fehler: ", ex.Message, "");
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    base_.LogError("OnScanButtonClicked.Fehler: ", ex.Message, "");
                }
                #endregion Scannen

                // The guard is released here only when no page was pushed; a pushed scan page
                // keeps taps blocked until OnAppearing runs.
                if (bAufrufPushNavigation == false)
                {
                    bOnScanButtonClicked = false;
                }
            }
        }

        private void DatenSchreibenKostenstelleNeg_ZtiAsync(string fa, int kst, bool ende, string rev, string sJahr, string sAsnr, bool bQRCode, string zeit_qrcode)
        {
            // Builds and saves one time entry for the given company and cost center through its
            // own DB instance. With ende false, as this page calls it, it is a start: date, HH:mm
            // start, creator, position and the optional start QR value. With ende true it fills
            // the end, a dauer of 15, the end position and the end QR value. The entry gets a new
            // guid and sync false.
            try
            {
                //Neueinbuchung von Zeiten

                Datenbank.DB db = new Datenbank.DB();

                if (ende)
                {
                    db.getZeiterfassung(fa, kst, Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer, Convert.ToDateTime(base_.DatumEuropa().ToShortDateString()), false, Models.Deklarationen.SingleModus, false, false, false, false, false);
                }

                Zeiterfassung z = new Zeiterfassung();
                DateTime datHeute = base_.DatumEuropa();

                z.guid = base_.guid;

                z.fa = fa;
                z.kst = kst;
                z.rev = rev;
                z.pnr = Double.Parse(Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer);
                z.pnr_name = Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer_Name;
                z.export = false;
                z.zeitmanipulation = Models.Deklarationen.FehlerUhrzeit24h;

                z.symbol = Models.Deklarationen.SingleModus; //Start muss immer SingleModus sein, Erst nachträglich kann Arbeitsvorbereitung hinzugefügt werden.
                z.korrektur = false;

                z.programm = Models.Deklarationen.Modul;

                if (ende)
                {
                    z.ende = datHeute.Hour.ToString("00") + ":" + datHeute.Minute.ToString("00");
                    z.dauer = 15;

                    z.latitude_ende = base_.Latitude;
                    z.longitude_ende = base_.Longitude;

                    if (base_.NullCut.String_(zeit_qrcode).Length > 0)
                    {
                        z.qrcode_ende = zeit_qrcode;
                    }
                }
                else
                {
                    z.datum = datHeute.Date; //muss auch auf den Server geschrieben werden  //Datumsänderung = ticks
                    z.beginn = datHeute.Hour.ToString("00") + ":" + datHeute.Minute.ToString("00");
                    z.angelegt_von = Models.Deklarationen.webApi.benutzerEinstellungen.Benutzername;
                    z.angelegt_am = base_.DatumEuropa();

                    z.latitude = base_.Latitude;
                    z.longitude = base_.Longitude;

                    if (base_.NullCut.String_(zeit_qrcode).Length > 0)
                    {
                        z.qrcode_beginn = zeit_qrcode;
                    }
                }

                // Year and work-order number are stored only when they parse to a positive number.
                // "" or "0" leaves them at their defaults.
                if (base_.NullCut.Integer_(sJahr) > 0)
                {
                    z.jahr = base_.NullCut.Integer_(sJahr);
                }

                if (base_.NullCut.Integer_(sAsnr) > 0)
                {
                    z.asnr = base_.NullCut.Integer_(sAsnr);
                }

                // qr_code marks the entry as started by a work-order request: ZeitSetzen calls
                // back when it ends, and no end scan is required.
                z.qr_code = bQRCode;
                z.sync = false;

                db.setZeiterfassung(z);
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".DatenSchreibenKostenstelleNeg_ZtiAsync", ex.Message, "");
            }
        }

        private void StartStop(bool bStart)
        {
            // Shows the buttons for the current state. With a break start shown and a break flag
            // set, only the break-end button is visible. Otherwise bStart picks the start or stop
            // button, and while an entry runs with slot 5 free, the break button is shown. If
            // anything throws, AppVerlassen alerts and quits.
            bool bFehler = false;
            try
            {
                if ((this.lblPauseStart.Text.Length > 0) && (mbPause[0] | mbPause[1] | mbPause[2] | mbPause[3] | mbPause[4] | mbPause[5]))
                {
                    this.cmdScanPause.IsVisible = true;
                    this.cmdScanOff.IsVisible = false;
                    cmdScan.IsVisible = false;
                    lblScan.Text = msScanPauseEnde;
                }
                else
                {
                    // bStart true means idle and shows the start button; false means running and
                    // shows the stop button.
                    this.cmdScanOff.IsVisible = !bStart;
                    cmdScan.IsVisible = bStart;
                    this.cmdScanPause.IsVisible = false; ;
                    // The break button appears while the label is not Start and slot 5 has no end,
                    // that is, while fewer than five breaks are finished.
                    if (!this.lblScan.Text.Equals(msScanStart) && this.mdatePauseEnde5 == default(DateTime))
                    {
                        cmdPause.IsVisible = true;
                        lblPauseDauer.Text = "";
                        lblPauseStart.Text = "";
                        // The total of pause1 to pause5 is shown in minutes with ":00": 15 and 30
                        // give 45:00, 120 gives 120:00. pause is left out because it mirrors
                        // pause1 as this page writes it.
                        if (mlzeiterfassung != null && mlzeiterfassung[0] != null
                            && (base_.NullCut.Double_(mlzeiterfassung[0].pause1) > 0 | base_.NullCut.Double_(mlzeiterfassung[0].pause2) > 0
                            | base_.NullCut.Double_(mlzeiterfassung[0].pause3) > 0 | base_.NullCut.Double_(mlzeiterfassung[0].pause4) > 0
                            | base_.NullCut.Double_(mlzeiterfassung[0].pause5) > 0))
                        {
                            lblPauseDauer.IsVisible = true;
                            lblPauseDauerText.IsVisible = true;
                            lblPauseDauer.Text = (base_.NullCut.Double_(mlzeiterfassung[0].pause1) + base_.NullCut.Double_(mlzeiterfassung[0].pause2) + base_.NullCut.Double_(mlzeiterfassung[0].pause3) + base_.NullCut.Double_(mlzeiterfassung[0].pause4) + base_.NullCut.Double_(mlzeiterfassung[0].pause5)).ToString("00") + ":00";
                        }
                        else
                        {
                            lblPauseDauer.IsVisible = false;
                            lblPauseDauerText.IsVisible = false;
                        }
                        lblPauseStart.IsVisible = false;
                        lblPauseStartText.IsVisible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                base_.LogError("StartStop.Fehler: ", ex.Message, "");
                bFehler = true;
            }
            try
            {
                if (bFehler)
                {
                    AppVerlassen();
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".EingabeLeeren", ex.Message, "");
                bFehler = true;
            }
        }

        private async void AppVerlassen()
        {
            // Tells the user about a display error, then quits. The quit sits in its own try, so
            // it runs even if the alert throws.
            try
            {
                await DisplayAlert("Beenden", "Es ist ein Fehler bei der Anzeige der Zeiten aufgereten. Die App wird nun beendet. Bitte starten Sie App GarraRio neu.", "OK");
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".AppVerlassen 1", ex.Message, "");
            }
            try
            {
                if (Microsoft.Maui.Controls.Application.Current != null)
                {
                    Microsoft.Maui.Controls.Application.Current.Quit();
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".AppVerlassen 2", ex.Message, "");
            }
        }

        private async void ZeitSetzen(bool bScanQRCodeKstBeendenFalscheKSt = false)
        {
            // Ends the open entry. It switches the button back to start and sets lblEnde. Unless a
            // break is open, it then saves the end through ZeitSetzenAsync, calls the work-order
            // callback for request entries and clears the page. With
            // bScanQRCodeKstBeendenFalscheKSt the end is one minute before now, capped at start
            // plus ZeitBeendenAuto hours if the entry is from another day or longer. Start 06:00,
            // now 20:30, setting 12: 20:29, then 20 − 6 = 14 > 12, so 18:00.
            try
            {
                bool bFehler = false;

                string sStart = lblStart.Text;
                string sEnde = lblEndeText.Text.Equals(msScanDauer) ? DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString() : lblEnde.Text;

                if (ZeitspanneOK(bFehler, sStart, sEnde))
                {
                    // The buttons switch to start before the save, so the page already looks idle
                    // while ZeitSetzenAsync runs.
                    lblScan.Text = msScanStart;
                    StartStop(true);

                    if (bScanQRCodeKstBeendenFalscheKSt)
                    {
                        DateTime timeKstBeendet = DateTime.Now;
                        timeKstBeendet = timeKstBeendet.AddMinutes(-1);
                        lblEnde.Text = timeKstBeendet.Hour.ToString("00") + ":" + timeKstBeendet.Minute.ToString("00"); ;
                        if (mlzeiterfassung != null && mlzeiterfassung.Count == 1)
                        {
                            Zeiterfassung zeiterfassungAkt = mlzeiterfassung.FirstOrDefault();
                            if (!zeiterfassungAkt.datum.Equals(DateTime.Now.Date) || timeKstBeendet.Hour - Convert.ToDateTime(zeiterfassungAkt.beginn).Hour > Models.Deklarationen.webApi.benutzerEinstellungen.ZeitBeendenAuto)
                            {
                                lblEnde.Text = Convert.ToDateTime(zeiterfassungAkt.beginn).AddHours(Models.Deklarationen.webApi.benutzerEinstellungen.ZeitBeendenAuto).ToShortTimeString(); ;
                            }
                        }
                    }
                    else
                    {
                        lblEnde.Text = DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00");
                    }

                    lblEndeText.IsVisible = true;
                    // Writing "Stop" instead of msScanDauer into lblEndeText stops
                    // AktualisierenZeit from overwriting lblEnde with the running duration.
                    lblEndeText.Text = "Stop";

                    // With a break open, PauseBeendetOK(false) shows an alert and returns false,
                    // so nothing is saved or cleared.
                    if (PauseBeendetOK(false))
                    {
                        await ZeitSetzenAsync(0, Models.Deklarationen.webApi.benutzerEinstellungen.Firma, Double.Parse(Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer),
                           miKst, msGuid, false, msRev, miJahr, miAsnr, Models.Deklarationen.QRCode_Ende, bScanQRCodeKstBeendenFalscheKSt);
                        // The work-order call comes before EingabeLeeren because that method clears
                        // miKst, miJahr, miAsnr and mbQRCode.
                        await Task.Delay(1000);
                        if (mbQRCode)
                        {
                            Models.Deklarationen.gIMessage.AufrufProTeam(Models.Deklarationen.webApi.benutzerEinstellungen.Firma, miJahr, miKst, miAsnr, 0, "");
                        }
                        EingabeLeeren();
                    }
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".ZeitSetzenAsync", ex.Message, "");
            }
        }

        private async System.Threading.Tasks.Task<bool> ZeitSetzenAsync(int iAuto, string fa, double pnr, int kst, string guid, bool Pause, string rev, int Jahr, int asnr, string zeit_qrcode, bool bScanQRCodeKstBeendenFalscheKSt = false)
        {
            try
            {
                // Writes a start, end or break change for cost center kst into mlzeiterfassung and
                // the database. It uses the user's entry for kst, matched by guid too when one is
                // known. An entry that already has both start and end counts as finished, and a
                // new one is created instead. Saved entries go to the local database and, when
                // online with a server configured, an upload starts without being awaited.
                if (mlzeiterfassung != null)
                {
                    if (kst > 0)
                    {
                        bool bFehler = false;
                        IEnumerable<Zeiterfassung> lzeiterfassung = null;
                        // Without a guid, the first entry with this personnel number and cost
                        // center is used; with one, exactly that entry.
                        if (guid.Length == 0) //Normal
                        {
                            lzeiterfassung = mlzeiterfassung.Where(x => x.pnr == pnr).Where(y => y.kst == kst);
                        }
                        else //Im ArbeitsvorgangModul
                        {
                            lzeiterfassung = mlzeiterfassung.Where(x => x.pnr == pnr).Where(y => y.kst == kst).Where(g => g.guid == guid);
                        }

                        Zeiterfassung z = new Zeiterfassung();

                        // msGuid takes the found entry's guid, so the save below and later calls
                        // address the same entry.
                        if (lzeiterfassung != null && lzeiterfassung.Count() > 0)
                        {
                            z = lzeiterfassung.FirstOrDefault();
                            msGuid = z.guid;
                        }

                        // An entry with both times set, neither "00:00", counts as finished, so
                        // the call continues with a new empty entry and forgets the guid.
                        if ((z != null) && !((z.beginn.Length == 0) | (z.ende.Length == 0) | (z.beginn.Equals("00:00")) | (z.ende.Equals("00:00")))) //Es wurde bereits eine Zeit geschrieben
                        {
                            z = new Zeiterfassung();
                            lzeiterfassung = null;
                            msGuid = "";
                        }

                        if ((z == null) || ((z.beginn.Length == 0) | (z.ende.Length == 0) | (z.beginn.Equals("00:00")) | (z.ende.Equals("00:00"))))
                        {
                            DateTime actualTime = base_.DatumEuropa();
                            string actualTimeHM = actualTime.Hour.ToString("00") + ":" + actualTime.Minute.ToString("00");
                            if (ZeitspanneOK(Pause, z.beginn, actualTimeHM))
                            {
                                if (z != null)
                                {
                                    z.sync = false;
                                }

                                if (lzeiterfassung != null && lzeiterfassung.Count() > 0)
                                {
                                    int i = mlzeiterfassung.IndexOf(z);


                                    #region Zeit x ==> Zeit y (Auto-Zeit setzen)
                                    // Every call on this page passes iAuto 0. The end becomes now,
                                    // or lblEnde's text when ZeitSetzen set a wrong-cost-center
                                    // end, and the start label is refreshed from the entry.
                                    if (Pause == false)
                                    {
                                        if (iAuto == 0)
                                        {
                                            if (z.beginn.Length > 0)
                                            {
                                                lblStart.Text = z.beginn;
                                                lblStartText.IsVisible = true;
                                            }
                                            z.ende = bScanQRCodeKstBeendenFalscheKSt ? lblEnde.Text : actualTime.Hour.ToString("00") + ":" + actualTime.Minute.ToString("00");

                                            // A QR value passed in, QRCode_Ende from the callers,
                                            // is stored as the end scan.
                                            if (zeit_qrcode.Length > 0)
                                            {
                                                z.qrcode_ende = zeit_qrcode;
                                            }

                                            LocationEndeSetzen(z);
                                            lblEnde.Text = z.ende;
                                            lblEndeText.IsVisible = true;
                                            lblEndeText.Text = "Stop";
                                        }
                                        if (iAuto == 1)
                                        {
                                            string dateStringHeute = base_.DatumEuropa().ToShortDateString();
                                            if (actualTime >= Convert.ToDateTime(dateStringHeute) && (actualTime.Subtract(Convert.ToDateTime(dateStringHeute)).Hours <= 12))
                                            {
                                                z.beginn = actualTime.Hour.ToString("00") + ":" + actualTime.Minute.ToString("00");
                                                lblStart.Text = z.beginn;
                                                lblStartText.IsVisible = true;
                                            }
                                            else
                                            {
                                                await DisplayAlert("Zeit", "Die Endzeit ist kleiner als die Beginnzeit.", "OK");
                                                bFehler = true;
                                            }
                                        }
                                        if (iAuto == 2)
                                        {
                                            lblEnde.Text = base_.DatumEuropa().ToShortTimeString();
                                            if ((actualTime <= Convert.ToDateTime(lblEnde.Text)) && ((Convert.ToDateTime(lblEnde.Text).Subtract(actualTime).Hours <= 12)))
                                            {
                                                z.ende = actualTime.Hour.ToString("00") + ":" + actualTime.Minute.ToString("00");

                                                if (zeit_qrcode.Length > 0)
                                                {
                                                    z.qrcode_ende = zeit_qrcode;
                                                }

                                                LocationEndeSetzen(z);
                                                lblEnde.Text = z.ende;
                                            }
                                            else
                                            {
                                                await DisplayAlert("Zeit", "Die Endzeit ist kleiner als die Beginnzeit.", "OK");
                                                bFehler = true;
                                            }
                                        }
                                    }
                                    #endregion Zeit x ==> Zeit y (Auto-Zeit setzen)

                                    // Each used break slot stores its begin and, once ended, its
                                    // length in whole minutes, truncated. For example, 12:00:00 to
                                    // 12:17:45 is 17.75 minutes, stored as "17". A slot without an
                                    // end keeps only the begin, which DatenLesenPause later reads
                                    // as an open break.
                                    if (mdatePauseBeginn != default(DateTime))
                                    {
                                        if (mdatePauseEnde != default(DateTime))
                                        {
                                            z.pause = ((int)(mdatePauseEnde - mdatePauseBeginn).TotalMinutes).ToString();
                                        }
                                        z.pause_beginn = mdatePauseBeginn;
                                    }
                                    if (mdatePauseBeginn1 != default(DateTime))
                                    {
                                        if (mdatePauseEnde1 != default(DateTime))
                                        {
                                            z.pause1 = ((int)(mdatePauseEnde1 - mdatePauseBeginn1).TotalMinutes).ToString();
                                        }
                                        z.pause_beginn1 = mdatePauseBeginn1;
                                    }
                                    if (mdatePauseBeginn2 != default(DateTime))
                                    {
                                        if (mdatePauseEnde2 != default(DateTime))
                                        {
                                            z.pause2 = ((int)(mdatePauseEnde2 - mdatePauseBeginn2).TotalMinutes).ToString();
                                        }
                                        z.pause_beginn2 = mdatePauseBeginn2;
                                    }
                                    if (mdatePauseBeginn3 != default(DateTime))
                                    {
                                        if (mdatePauseEnde3 != default(DateTime))
                                        {
                                            z.pause3 = ((int)(mdatePauseEnde3 - mdatePauseBeginn3).TotalMinutes).ToString();
                                        }
                                        z.pause_beginn3 = mdatePauseBeginn3;
                                    }
                                    if (mdatePauseBeginn4 != default(DateTime))
                                    {
                                        if (mdatePauseEnde4 != default(DateTime))
                                        {
                                            z.pause4 = ((int)(mdatePauseEnde4 - mdatePauseBeginn4).TotalMinutes).ToString();
                                        }
                                        z.pause_beginn4 = mdatePauseBeginn4;
                                    }
                                    if (mdatePauseBeginn5 != default(DateTime))
                                    {
                                        if (mdatePauseEnde5 != default(DateTime))
                                        {
                                            z.pause5 = ((int)(mdatePauseEnde5 - mdatePauseBeginn5).TotalMinutes).ToString();
                                        }
                                        z.pause_beginn5 = mdatePauseBeginn5;
                                    }

                                    // programm is set to the current Modul on every change.
                                    z.programm = Models.Deklarationen.Modul;
                                    // The start coordinates are only filled while either of them
                                    // is zero (unset), so a position already written at start is
                                    // kept, west and south ones included.
                                    if (z.latitude == 0 | z.longitude == 0)
                                    {
                                        z.latitude = base_.Latitude;
                                        z.longitude = base_.Longitude;
                                    }

                                    if (bFehler == false)
                                    {
                                        z.sync = false;
                                        z.geaendert_am = base_.DatumEuropa();
                                        z.geaendert_von = Models.Deklarationen.webApi.benutzerEinstellungen.Benutzername;
                                        mlzeiterfassung[i] = z;
                                    }
                                }
                                else  //neue Zeiterfassung
                                {

                                    // New entries need a positive personnel number; otherwise the
                                    // employee is reported as blocked or gone.
                                    if (Convert.ToDouble(Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer) > 0)
                                    {
                                        z.pnr = Convert.ToDouble(Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer); ;
                                        z.pnr_name = Models.Deklarationen.webApi.benutzerEinstellungen.Personalnummer_Name;

                                        #region Zeit x ==> Zeit y (Auto-Zeit setzen)
                                        if (Pause == false)
                                        {
                                            if (iAuto == 0)
                                            {
                                                if (lblStart.Text.Length > 0)
                                                {
                                                    // A start shown in lblStart is kept only if now is
                                                    // at most 12 whole hours later. With lblStart 08:00,
                                                    // 20:59 passes (Hours is 12), while 21:00 (Hours 13)
                                                    // or any time before 08:00 fails with the
                                                    // end-before-start alert.
                                                    if (actualTime >= Convert.ToDateTime(lblStart.Text.ToString()) && (actualTime.Subtract(Convert.ToDateTime(lblStart.Text.ToString())).Hours <= 12))
                                                    {
                                                        z.beginn = Convert.ToDateTime(lblStart.Text.ToString()).Hour.ToString("00") + ":" + Convert.ToDateTime(lblStart.Text.ToString()).Minute.ToString("00");
                                                        z.ende = actualTime.Hour.ToString("00") + ":" + actualTime.Minute.ToString("00");
                                                        LocationEndeSetzen(z);
                                                    }
                                                    else
                                                    {
                                                        await DisplayAlert("Zeit", "Die Endzeit ist kleiner als die Beginnzeit.", "OK");
                                                        bFehler = true;
                                                    }
                                                }
                                                else
                                                {
                                                    // Without a start label, the new entry starts now
                                                    // and lblStart shows it.
                                                    z.beginn = actualTime.Hour.ToString("00") + ":" + actualTime.Minute.ToString("00");
                                                    lblStart.Text = z.beginn;
                                                }
                                            }
                                            if (iAuto == 1)
                                            {
                                                z.beginn = actualTime.Hour.ToString("00") + ":" + actualTime.Minute.ToString("00");
                                                lblStart.Text = z.beginn;
                                                lblStartText.IsVisible = true;
                                            }
                                            if (iAuto == 2)
                                            {
                                                lblEnde.Text = base_.DatumEuropa().ToShortTimeString();
                                                z.ende = actualTime.Hour.ToString("00") + ":" + actualTime.Minute.ToString("00");
                                                LocationEndeSetzen(z);
                                                lblEnde.Text = z.ende;
                                            }
                                        }
                                        #endregion Zeit x ==> Zeit y (Auto-Zeit setzen)

                                        // The new entry gets its own guid, and msGuid keeps it so
                                        // later calls find this exact entry.
                                        z.guid = base_.guid;
                                        msGuid = z.guid;
                                        z.fa = fa;
                                        z.kst = kst;
                                        z.rev = rev;
                                        // datum is today's date at the moment of writing.
                                        z.datum = base_.DatumEuropa().Date; //muss auch auf den Server geschrieben werden
                                        z.angelegt_am = base_.DatumEuropa();
                                        z.angelegt_von = Models.Deklarationen.webApi.benutzerEinstellungen.Benutzername;
                                        z.geaendert_am = base_.DatumEuropa();
                                        z.geaendert_von = Models.Deklarationen.webApi.benutzerEinstellungen.Benutzername;

                                        // Break slots are copied the same way as in the
                                        // existing-entry branch.
                                        if (mdatePauseBeginn != default(DateTime))
                                        {
                                            if (mdatePauseEnde != default(DateTime))
                                            {
                                                z.pause = ((int)(mdatePauseEnde - mdatePauseBeginn).TotalMinutes).ToString();
                                            }
                                            z.pause_beginn = mdatePauseBeginn;
                                        }
                                        if (mdatePauseBeginn1 != default(DateTime))
                                        {
                                            if (mdatePauseEnde1 != default(DateTime))
                                            {
                                                z.pause1 = ((int)(mdatePauseEnde1 - mdatePauseBeginn1).TotalMinutes).ToString();
                                            }
                                            z.pause_beginn1 = mdatePauseBeginn1;
                                        }
                                        if (mdatePauseBeginn2 != default(DateTime))
                                        {
                                            if (mdatePauseEnde2 != default(DateTime))
                                            {
                                                z.pause2 = ((int)(mdatePauseEnde2 - mdatePauseBeginn2).TotalMinutes).ToString();
                                            }
                                            z.pause_beginn2 = mdatePauseBeginn2;
                                        }
                                        if (mdatePauseBeginn3 != default(DateTime))
                                        {
                                            if (mdatePauseEnde3 != default(DateTime))
                                            {
                                                z.pause3 = ((int)(mdatePauseEnde3 - mdatePauseBeginn3).TotalMinutes).ToString();
                                            }
                                            z.pause_beginn3 = mdatePauseBeginn3;
                                        }
                                        if (mdatePauseBeginn4 != default(DateTime))
                                        {
                                            if (mdatePauseEnde4 != default(DateTime))
                                            {
                                                z.pause4 = ((int)(mdatePauseEnde4 - mdatePauseBeginn4).TotalMinutes).ToString();
                                            }
                                            z.pause_beginn4 = mdatePauseBeginn4;
                                        }
                                        if (mdatePauseBeginn5 != default(DateTime))
                                        {
                                            if (mdatePauseEnde5 != default(DateTime))
                                            {
                                                z.pause5 = ((int)(mdatePauseEnde5 - mdatePauseBeginn5).TotalMinutes).ToString();
                                            }
                                            z.pause_beginn5 = mdatePauseBeginn5;
                                        }
                                        // Only an entry without errors is appended to the list.
                                        if (bFehler == false)
                                        {
                                            mlzeiterfassung.Add(z);
                                        }
                                    }
                                    else
                                    {
                                        bFehler = true;
                                        await DisplayAlert("Arbeitnehmer", "Arbeitnehmer gesperrt oder ausgeschieden.", "OK");
                                    }
                                }

                                if (bFehler == false)
                                {
                                    // An entry without a guid is not saved and shows the
                                    // unexpected-error alert instead.
                                    if (z.guid.Length > 0)
                                    {
                                        z.programm = Models.Deklarationen.Modul;
                                        // A wrong-cost-center end stores the reason together with
                                        // the scanned cost center from ScanQRCodeKstFalsch.
                                        if (bScanQRCodeKstBeendenFalscheKSt)
                                        {
                                            z.grund = Models.Deklarationen.gsAusgestempeltMitFalscherKst + " " + Models.Deklarationen.ScanQRCodeKstFalsch + "**";
                                        }

                                        // The index is looked up again because the entry may have
                                        // just been appended.
                                        int i = mlzeiterfassung.IndexOf(z);
                                        base_.getInternet(true);
                                        z.sync = false;

                                        mlzeiterfassung[i] = z;
                                        // The database write happens on every successful path. The
                                        // server upload runs only when getInternet(true) is true
                                        // and a server is configured, and it is not awaited.
                                        mdb.setZeiterfassung(z);

                                        if (base_.getInternet(true) && Models.Deklarationen.webApi.benutzerEinstellungen.Server.Length > 0)
                                        {
                                            Models.Deklarationen.webApi.DatenSchreibenZeiterfassung();
                                        }
                                    }
                                    else
                                    {
                                        await DisplayAlert("Daten speichern GarraRio " + AppInfo.VersionString, msUnerwarteterFehler, "OK");

                                    }
                                }
                            }
                        }
                        else //Es dürfen keine anderen Zeiten bestehen
                        {
                            //Dies tritt bspw. dann auf, wenn der Arbeitnehmer sich ein zweites Mal anstempeln möchte. 
                            //Dass dies nicht möglich ist, ist so gewünscht. Die o.g. Meldung dient lediglich dabei dem Arbeitnehmer eine Information zu geben, 
                            //dass die Kostenstelle bereits in das Startregister übertragen wurde und damit nicht erneut verwendet werden darf.

                            await DisplayAlert("Arbeitnehmer", "Arbeitnehmer " + z.pnr_name + " wurde bereits fertig gescannt.", "OK");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Kostenstelle", "Bitte geben sie zuerst eine Kostenstelle ein.", "OK");
                    }
                    // After a non-break call, TimerSetzen(false) arms the 10-second clear if start
                    // and end are both shown, as after an end.
                    if (Pause == false)
                    {
                        TimerSetzen(false);
                    }
                }
                else
                {
                    await DisplayAlert("Scan", "Bitte warten Sie mit dem Scannen und probieren Sie es in ein paar Sekunden noch einmal.", "OK");
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".ZeitSetzenAsync", ex.Message, "");
            }
            return (true);
        }

        private void LocationEndeSetzen(Zeiterfassung z)
        {
            // Copies base_'s current coordinates into the entry's end position.
            try
            {
                z.latitude_ende = base_.Latitude;
                z.longitude_ende = base_.Longitude;
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".LocationEndeSetzen", ex.Message, "");

            }
        }

        private bool PauseBeendetOK(bool PauseBeenden)
        {
            // Returns true when no break is open: no slot used, the last used slot closed with the
            // next one empty, or slot 5 closed. Because slot 1 mirrors slot 0, a closed first
            // break passes through the slot-1 term (slot 1 closed, slot 2 empty). With a break
            // open it returns false and either opens the break dialog (PauseBeenden) or shows an
            // alert.
            bool answer = false;

            try
            {
                if ((mdatePauseBeginn == default(DateTime) & mdatePauseEnde == default(DateTime)) |
                    (mdatePauseBeginn != default(DateTime) & mdatePauseEnde != default(DateTime) & mdatePauseBeginn1 == default(DateTime) & mdatePauseEnde1 == default(DateTime)) |
                    (mdatePauseBeginn1 != default(DateTime) & mdatePauseEnde1 != default(DateTime) & mdatePauseBeginn2 == default(DateTime) & mdatePauseEnde2 == default(DateTime)) |
                    (mdatePauseBeginn2 != default(DateTime) & mdatePauseEnde2 != default(DateTime) & mdatePauseBeginn3 == default(DateTime) & mdatePauseEnde3 == default(DateTime)) |
                    (mdatePauseBeginn3 != default(DateTime) & mdatePauseEnde3 != default(DateTime) & mdatePauseBeginn4 == default(DateTime) & mdatePauseEnde4 == default(DateTime)) |
                    (mdatePauseBeginn4 != default(DateTime) & mdatePauseEnde4 != default(DateTime) & mdatePauseBeginn5 == default(DateTime) & mdatePauseEnde5 == default(DateTime)) |
                    (mdatePauseBeginn5 != default(DateTime) & mdatePauseEnde5 != default(DateTime)))
                {
                    answer = true;
                }
                else
                {
                    if (PauseBeenden)
                    {
                        PauseBeendenStarten();
                    }
                    else
                    {
                        DisplayAlert("", "Bitte beenden Sie zuerst ihre Pause.", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".PauseBeendetOK", ex.Message, "");

            }
            return (answer);
        }

        private bool ZeitspanneOK(bool Pause, string Beginn, string Ende)
        {
            bool answer = true;

            return (answer);
        }
        #endregion OptionsMenu

        private async void AnmeldungScan()
        {
            // Tells the user a license QR scan is needed, then opens the scan page in license mode
            // with no user data, or requests camera access first.
            try
            {
                await DisplayAlert("GarraRio " + AppInfo.VersionString, msAnmeldung, "ok");
                if (mvPermissionStatusCamera == PermissionStatus.Granted)
                {
                    ScanPage scanQrCodePage = new ScanPage(Models.Deklarationen.GarraRio_Scan_Lizenz, "", "", "", 0, "", 0, 0);
                    await Navigation.PushAsync(scanQrCodePage, true);
                }
                else
                {
                    await PermissionsFotoLocation();
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".AnmeldungScan", ex.Message, "");
            }
        }

        private void NFCCItem_Clicked(object sender, EventArgs e)
        {
            // Toolbar toggle between NFC and QR. Without settings it starts the login scan. NFC
            // switches to QR; QR switches to NFC only if NFC is enabled and the reader starts,
            // otherwise it falls back to QR.
            try
            {
                if (Models.Deklarationen.webApi.benutzerEinstellungen == null)
                {
                    AnmeldungScan();
                }
                else
                {
                    if (ScanArt.Text.Equals(Models.Deklarationen.NFC))
                    {
                        ScanArt.Text = Models.Deklarationen.QRCode;
                    }
                    else
                    {
                        if (Models.Deklarationen.webApi.benutzerEinstellungen.ScanNFC) //NFC freigegeben und noch nicht gestartet
                        {
                            ScanArt.Text = Models.Deklarationen.NFC;
                            if (!Models.Deklarationen.nFCGarraRio.NFC_StartenAsync())
                            {
                                ScanArt.Text = Models.Deklarationen.QRCode;
                            }
                        }
                        else
                        {
                            DisplayAlert("", "NFC nicht freigegeben. Freigabe unter mobilen Einstellungen.", "OK");
                        }
                    }
                    // BarcodeQRScanner becomes true exactly when the label now reads QR. It is
                    // saved, and EventPage_OnAppearingAnmeldung uses it to choose QR on the next
                    // load.
                    Models.Deklarationen.webApi.benutzerEinstellungen.BarcodeQRScanner = ScanArt.Text.Equals(Models.Deklarationen.QRCode);
                    mdb.setBenutzer(Models.Deklarationen.webApi.benutzerEinstellungen);
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".NFCCItem_Clicked", ex.Message, "");
            }
        }

        protected override void OnDisappearing()
        {
            // Clearing mbTScanTimer stops the 1-second clock timer on its next tick; the other
            // timers keep their own flags.
            try
            {
                Models.Deklarationen.mbTScanTimer = false;
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".OnDisappearing", ex.Message, "");
            }
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, including the return from a pushed scan or about page. It
            // clears every upload waiting flag so the next 5-second tick uploads, and re-arms the
            // license alert.
            try
            {
                Models.Deklarationen.WartenAufSchreibenZeit = false;
                Models.Deklarationen.WartenAufSchreibenUrlaubKrank = false;
                Models.Deklarationen.WartenAufSchreibenNFC = false;
                Models.Deklarationen.WartenAufSchreibenNotification = false;
                Models.Deklarationen.WartenAufSchreibenPushNachrichtAnlage = false;
                Models.Deklarationen.WartenAufSchreibenPushNachricht = false;

                // LizenzAlertTimerAus also stops a license timer still running from an earlier
                // load.
                LizenzAlertTimerAus();

                // Releases the scan button guard left set when a scan page was pushed.
                bOnScanButtonClicked = false;

                // The shared WebApi is rebuilt on every appearance; settings are read from storage
                // only if the new instance has none.
                Models.Deklarationen.webApi = new Services.WebApi();

                if (Models.Deklarationen.webApi.benutzerEinstellungen == null)
                {
                    Models.Deklarationen.webApi.DatenLesenBenutzer();
                }

                if (Models.Deklarationen.nFCGarraRio == null)
                {
                    // The NFC reader object is created once and then shared.
                    Models.Deklarationen.nFCGarraRio = new Models.NFCGarraRio();
                }
                // The NFC handler is removed before it is added, so repeated appearances deliver
                // each tag once.
                Models.Deklarationen.nFCGarraRio.StartNfCScan -= onStartNfCScanAsync;
                Models.Deklarationen.nFCGarraRio.StartNfCScan += onStartNfCScanAsync;
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".OnAppearing 1", ex.Message, "");

            }
        }
    }
}

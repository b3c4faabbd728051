/*
 * Scans QR codes with the Camera.MAUI ZXing decoder and, depending on the page title, treats the
 * content either as a login/license code or as a cost-center code. The constructor only stores the
 * caller's context. OnAppearing wires connectivity handling, configures detection, starts two
 * one-second timers and requests a GPS fix; OnDisappearing undoes this and saves the zoom slider.
 * The first detected code per appearance (guarded by mbScan) is handled on the main thread. A
 * license code replaces the local user and restarts the app, while a cost-center code either
 * writes a new time record or sets shared Deklarationen flags so other code can end the running
 * one.
 */
using Camera.MAUI;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Networking;
using System.Net.Http.Headers;
using System.Web;
using CaltaRo.Models;
using static System.Net.Mime.MediaTypeNames;
using static Camera.MAUI.CameraView;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace CaltaRo;

public partial class ScanPage : ContentPage
{
    /// <summary>
    /// Prefix for every LogError call here; each catch appends "." plus its method name so log
    /// entries show where they came from.
    /// </summary>
    string msLog = "ScanPage";
    /// <summary>
    /// Personnel number from the caller; it is parsed with double.Parse when a time record is
    /// written, so it must be numeric by then.
    /// </summary>
    string msPnr = "";
    string msBenutzername = "";
    string mspnr_name = "";


    /// <summary>
    /// Set on the first detected barcode so later frames are ignored; reset in OnAppearing and
    /// OnDisappearing so each appearance handles exactly one code.
    /// </summary>
    bool mbScan;
    /// <summary>
    /// Becomes true once the camera has been started (or the view was not loaded);
    /// OnBackButtonPressed only pops the page while this is true.
    /// </summary>
    bool mbCameraAn;

    /// <summary>
    /// Cost center whose time measurement is currently running; 0 means none, which makes a scanned
    /// cost center start a new record instead of ending one.
    /// </summary>
    int miKst;
    int miJahr;
    int miASnr;
    /// <summary>
    /// True once detection handlers and decoder options are set; a second call to
    /// cameraViewEinschalten then only restarts the camera instead of configuring it again.
    /// </summary>
    bool mbcameraView = false;

    IDispatcherTimer timerCameraViewRefresh;
    IDispatcherTimer timerCameraAus;

    string msTitle = "";

    string msRev = "";
    string msBlitzAus { get; } = "Blitz ausschalten";
    string msBlitzEin { get; } = "Blitz einschalten";

    /// <summary>
    /// Passed unchanged to StartCameraAsync when cameraViewEinschalten restarts an already
    /// configured camera.
    /// </summary>
    private Size eSize = new Size(0, 0);


    /// <summary>
    /// Stores the running measurement's context (cost center, revier, year, work slip number) used
    /// to compare against scanned codes; camera work starts later in OnAppearing.
    /// </summary>
    public ScanPage(string sTitel, string pnr, string pnr_name, string sBenutzername, int kst, string rev, int jahr, int asnr)
    {
        InitializeComponent();
        try
        {
            // Clears the shared sleep flag so timerCameraAus does not pop this page at once
            // because of a value left from earlier.
            Deklarationen.Sleep = false;


            msPnr = pnr;
            mspnr_name = pnr_name;
            msTitle = sTitel;
            msBenutzername = sBenutzername;
            miKst = kst;
            msRev = rev;

            miJahr = jahr;
            miASnr = asnr;

        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".ScanPage", ex.Message, "", false);

        }

    }

    private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
        try
        {
            // Keeps the title as plain text or text plus the offline suffix;
            // CameraView_BarcodeDetected and TestScanButtonClick compare Title with both exact
            // forms, so any other change to Title breaks their dispatch.
            if (e.NetworkAccess == NetworkAccess.Internet)
            {
                Title =  msTitle;
            }
            else
            {
                Title =   msTitle +  Deklarationen.GarraRio_Offline;
            }

        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".Connectivity_ConnectivityChanged", ex.Message, "", false);
        }

    }


    protected override void OnAppearing()
    {
        base.OnAppearing();
        try
        {


            // Subscribed per appearance and removed in OnDisappearing, so the handler is attached
            // once while the page is visible.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            cameraViewEinschalten();

            // After one second, the tick subscribes CameraViewOnLoaded to Loaded and stops itself,
            // so the subscription is added once per appearance.
            timerCameraViewRefresh = Dispatcher.CreateTimer();
            timerCameraViewRefresh.Interval = TimeSpan.FromSeconds(1);
            timerCameraViewRefresh.Tick += (s, e) =>
            {
                cameraView.Loaded += CameraViewOnLoaded;
                timerCameraViewRefresh.Stop();
            };
            timerCameraViewRefresh.Start();

            // Polls the shared Deklarationen.Sleep flag every second; when other code sets it, the
            // page pops itself and the timer stops.
            timerCameraAus = Dispatcher.CreateTimer();
            timerCameraAus.Interval = TimeSpan.FromSeconds(1);
            timerCameraAus.Tick += (s, e) =>
            {
                if (Deklarationen.Sleep)
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PopAsync(true);
                    });
                    timerCameraAus.Stop();
                }

            };
            timerCameraAus.Start();

            mbScan = false;

            // Sets the initial title because ConnectivityChanged only reports later changes, not
            // the current state.
            if (Services.base_.getInternet(true))
            {
                Title = msTitle;
            }
            else
            {
                Title = msTitle + Deklarationen.GarraRio_Offline;
            }



            // Not awaited, so OnAppearing finishes without waiting for the location; GPSAsync
            // catches and logs its own errors.
            GPSAsync();
        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".OnAppearing", ex.Message, "", false);

        }
    }
    /// <summary>
    /// Removes both detection handlers, stops the camera and clears both flags, so the next
    /// cameraViewEinschalten configures detection again. It is async void and runs without being
    /// awaited from OnDisappearing.
    /// </summary>
    private async void cameraViewAusschalten()
    {
        try
        {
            cameraView.CamerasLoaded -= CameraView_CamerasLoaded;
            cameraView.BarcodeDetected -= CameraView_BarcodeDetected;

            if (cameraView != null)
            {

                await cameraView.StopCameraAsync();
                mbcameraView = false;
                mbCameraAn = false;
            }
        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".cameraViewAusschalten", ex.Message, "", false);
        }

    }



    /// <summary>
    /// First call (mbcameraView false) attaches handlers and configures QR-only detection; later
    /// calls only restart the camera with eSize.
    /// </summary>
    private async void cameraViewEinschalten()
    {
        try
        {

            if (mbcameraView == false)
            {
                mbcameraView = true;
                cameraView.CamerasLoaded += CameraView_CamerasLoaded;
                cameraView.BarcodeDetected += CameraView_BarcodeDetected;

               // Decoder settings: only QR codes, one code per frame, rotated and inverted images
               // tried, up to 10 detection frames per second on at most 5 threads.
               cameraView.BarCodeDecoder = new Camera.MAUI.ZXing.ZXingBarcodeDecoder();
              cameraView.BarCodeOptions = new BarcodeDecodeOptions
              {
                  AutoRotate = true,
                  PossibleFormats = { BarcodeFormat.QR_CODE },
                  ReadMultipleCodes = false,
                  TryHarder = true,
                   TryInverted = true,
              };
              cameraView.BarCodeDetectionFrameRate = 10;
              cameraView.BarCodeDetectionMaxThreads = 5;
              cameraView.ControlBarcodeResultDuplicate = true;
                cameraView.BarCodeDetectionEnabled = true;
                cameraView.ForceAutoFocus();
                cameraView.Focus();

                if (Deklarationen.webApi != null && Services.base_.NullCut.Double_(Deklarationen.webApi.benutzerEinstellungen.foto_zoom) > 1)
                {
                    return;
                }
            }
            else
            {
                if (cameraView != null)
                {
                    await cameraView.StartCameraAsync(eSize);

                }
            }

        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".cameraViewEinschalten", ex.Message, "", false);
        }

    }




    /// <summary>
    /// Loaded handler. If no camera is selected, it picks the first one and starts it on the main
    /// thread; on success it updates the prompt, unsubscribes itself, waits 1 ms, starts again and
    /// sets mbCameraAn. With a camera already selected it unsubscribes and starts directly. If the
    /// view is not loaded, only mbCameraAn is set so the back button still works.
    /// </summary>
    private async void CameraViewOnLoaded(object sender, EventArgs e)
    {

        try
        {

            if (cameraView != null && cameraView.IsLoaded)
            {
                if (cameraView.Camera == null)
                {
                    // First() throws when no camera is listed; the catch below logs it and the
                    // camera stays off.
                    cameraView.Camera = cameraView.Cameras.First();
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {

                        var startResult = await cameraView.StartCameraAsync();
                        if (startResult == CameraResult.Success)
                        {
                            lblWarten.Text = "Bitte scannen Sie den QR-Code";
                            cameraView.Loaded -= CameraViewOnLoaded;

                            await Task.Delay(1);
                            await cameraView.StartCameraAsync();

                            this.mbCameraAn = true;
                        }


                    });
                }
                else
                {
                    cameraView.Loaded -= CameraViewOnLoaded;

                    await Task.Delay(1);
                    await cameraView.StartCameraAsync();
                    this.mbCameraAn = true;
                }
            }
            else
            {
                mbCameraAn = true;
            }
        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".CameraViewOnLoaded", ex.Message, "", false);
        }



    }

    /// <summary>
    /// Runs when the camera list is available; with at least one camera it selects the first and
    /// starts it on the main thread, updating the prompt only on CameraResult.Success.
    /// </summary>
    private void CameraView_CamerasLoaded(object sender, EventArgs e)
    {

        try
        {
            if (cameraView.NumCamerasDetected > 0)
            {
                cameraView.Camera = cameraView.Cameras.First();

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    var startResult = await cameraView.StartCameraAsync();
                    if (startResult == CameraResult.Success)
                    {
                        lblWarten.Text = "Bitte scannen Sie den QR-Code";
                    }
                });
            }
        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".CameraView_CamerasLoaded", ex.Message, "", false);
        }
    }


    /// <summary>
    /// Takes the first result's text and handles it once, using mbScan as the guard. If Result is
    /// empty, the index throws after mbScan is set, so no further code is handled until the page
    /// reappears.
    /// </summary>
    private void CameraView_BarcodeDetected(object sender, Camera.MAUI.ZXingHelper.BarcodeEventArgs args)
    {
        string sJson = "";

        try
        {
            if (mbScan == false)
            {
                mbScan = true;

                sJson = args.Result[0].Text;
                // UI updates, alerts and navigation must run on the main thread, so the whole
                // handling is dispatched there.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // The title decides the meaning of the code: the license title leads to user
                    // login, the cost-center title leads to time recording; either may carry the
                    // offline suffix.
                    if ((Title.Equals(Deklarationen.GarraRio_Scan_Lizenz)) | (Title.Equals(Deklarationen.GarraRio_Scan_Lizenz + Deklarationen.GarraRio_Offline)))
                    {
                        await DatenSchreibenBenutzerAsync(sJson);

                    }




                    if ((Title.Equals(Deklarationen.GarraRio_Scan_Kostenstelle)) | (Title.Equals(Deklarationen.GarraRio_Scan_Kostenstelle + Deklarationen.GarraRio_Offline)))
                    {
                        await DatenSchreibenKostenstelleAsync(sJson);

                    }
                    // Sound and PopAsync follow whatever the handlers returned, so the page closes
                    // after every handled scan.
                    Deklarationen.PlayAudioFile("scanner.wav");

                    await Navigation.PopAsync(true);

                });
            }
        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".scanView_OnScanResult", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Requests the current location only when global user settings exist and have GPS enabled;
    /// otherwise it does nothing.
    /// </summary>
    private async Task GPSAsync()
    {
        try
        {


            if (Deklarationen.webApi != null)
            {
                if (Deklarationen.webApi.benutzerEinstellungen != null)
                {
                    if (Deklarationen.webApi.benutzerEinstellungen.GPS)
                    {
                        await Services.base_.GetCurrentLocation_();

                    }
                }
            }


        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".DatenLesenAsync GPS", ex.Message, "", false);
        }





    }

    /// <summary>
    /// Applies the slider value directly as zoom factor; failures are ignored. OnDisappearing
    /// stores this slider value as foto_zoom.
    /// </summary>
    private void OnSliderValueChanged(object sender, ValueChangedEventArgs args)
    {
        try
        {
            cameraView.ZoomFactor = (float)args.NewValue;
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Resets the scan guard, stops camera and timers and removes the connectivity handler, then
    /// saves state, so a later OnAppearing starts from a clean state.
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        try
        {

            mbScan = false;
            cameraViewAusschalten();
            timerCameraViewRefresh?.Stop();
            timerCameraAus?.Stop();
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;


            // Refreshes the last known location on the main thread with its own catch, so a
            // failure there is logged separately and does not stop saving the zoom below.
            MainThread.BeginInvokeOnMainThread(async () =>
           {
               try
               {

                   await Services.base_.GetLastKnownLocationAsync_();
               }
               catch (Exception ex)
               {
                   Services.base_.LogError(msLog + ".OnAppearing 2", ex.Message, "", false);
               }
           });



            if (Deklarationen.webApi != null)
            {

                Datenbank.DB db = new Datenbank.DB();

                // Persists the slider value as the user's zoom setting through setBenutzer.
                Deklarationen.webApi.benutzerEinstellungen.foto_zoom = this.cmdSlider.Value;
                db.setBenutzer(Deklarationen.webApi.benutzerEinstellungen);
            }

        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".OnDisappearing", ex.Message, "", false);
        }
    }


    /// <summary>
    /// Empties six local tables and calls Löschen on the given settings, so a newly scanned login
    /// starts without the previous user's local data.
    /// </summary>
    private void BenutzerLöschen(Services.WebApi webApi)
    {
        try
        {
            Datenbank.DB db = new Datenbank.DB();
            db.dbConnection.Execute(" DELETE from Ben_Einst ");


            db.dbConnection.Execute(" DELETE from Cr_Kontakte_Dokum ");
            db.dbConnection.Execute(" DELETE from var_pst ");
            db.dbConnection.Execute(" DELETE from kst_rev ");
            db.dbConnection.Execute(" DELETE from obk_kst ");
            db.dbConnection.Execute(" DELETE from Neg_ZErf_Imp  ");



            if (webApi.benutzerEinstellungen != null)
            {
                webApi.benutzerEinstellungen.Löschen();
            }

        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".BenutzerLöschen", ex.Message, "", false);
        }

    }
    /// <summary>
    /// Builds a Qrcode from fixed values and returns true only if all seven fields equal the
    /// scanned ones; &amp; evaluates every comparison. A null scanned field makes Equals return
    /// false instead of throwing.
    /// </summary>
    private bool tQrocde(Qrcode qrcode)

    {
        bool bAntwort = false;
        try
        {

            Models.Qrcode tqrcode = new Models.Qrcode();
            tqrcode.url = "mobile.scanhost.example";
            tqrcode.fa = "666";
            tqrcode.pnr = "12345678";
            tqrcode.port = "63225";
            tqrcode.f1 = "testuser";
            tqrcode.f2 = "PASSWORD_PLACEHOLDER";
            tqrcode.f3 = "DEVICE_ID_PLACEHOLDER";

            if ((tqrcode.f1.Equals(qrcode.f1)) & (tqrcode.f2.Equals(qrcode.f2)) & (tqrcode.f3.Equals(qrcode.f3)) & (tqrcode.port.Equals(qrcode.port)) & (tqrcode.pnr.Equals(qrcode.pnr)) & (tqrcode.fa.Equals(qrcode.fa)) & (tqrcode.url.Equals(qrcode.url)))
            {
                bAntwort = true;

            }
        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".BenutzerLöschen", ex.Message, "", false);
        }
        return bAntwort;
    }
    /// <summary>
    /// Login flow: decrypt and parse the code, accept it if tQrocde matches or all six required
    /// fields are non-empty, wipe local user data, store the new settings, then run the version and
    /// license checks online. Success quits the app after a greeting.
    /// </summary>
    private async Task<bool> DatenSchreibenBenutzerAsync(string sJson)
    {
        bool bDatenSchreibenBenutzer = false;
        try
        {
            


            this.lblWarten.Text = "Bitte warten Sie...";

            var qrcode = QRCodeLesen(sJson);

            if (qrcode != null)
            {

                // f4 (module) and pnr are optional; missing values fall back to
                // Deklarationen.ModulGarraRio and an empty string below.
                if (tQrocde(qrcode) || ((qrcode.f1 != null && qrcode.f2 != null && qrcode.f3 != null && qrcode.port != null && qrcode.url != null && qrcode.fa != null && qrcode != null && qrcode.f1.Length > 0 & qrcode.f2.Length > 0 & qrcode.f3.Length > 0 & qrcode.port.Length > 0 & qrcode.url.Length > 0 & qrcode.fa.Length > 0)))
                {


                    // Shared flag marking a login in progress; reset after the online checks.
                    Deklarationen.LogInNeu = true;
                    Services.WebApi webApi = new Services.WebApi();


                    // Runs before the new settings are written, so only the new user's data
                    // remains afterwards.
                    BenutzerLöschen(webApi);
                    Datenbank.DB db = new Datenbank.DB();



                    if (webApi.benutzerEinstellungen == null)
                    {
                        webApi.benutzerEinstellungen = new Models.BenutzerEinstellungen();
                    }
                    webApi.benutzerEinstellungen.Benutzername = qrcode.f1;
                    webApi.benutzerEinstellungen.Kennwort = qrcode.f2;
                    webApi.benutzerEinstellungen.IMEI = qrcode.f3;
                    if (qrcode.f4 != null && qrcode.f4.Length > 0)
                    {
                        webApi.benutzerEinstellungen.Modul = qrcode.f4;

                    }
                    else
                    {
                        webApi.benutzerEinstellungen.Modul = Deklarationen.ModulGarraRio;
                    }

                    if (qrcode.pnr != null && qrcode.pnr.Length > 0)
                    {
                        webApi.benutzerEinstellungen.Personalnummer = qrcode.pnr;

                    }
                    else
                    {
                        webApi.benutzerEinstellungen.Personalnummer = "";
                    }

                    webApi.benutzerEinstellungen.Portnummer = qrcode.port;
                    webApi.benutzerEinstellungen.Server = qrcode.url;
                    webApi.benutzerEinstellungen.Firma = qrcode.fa;
                    webApi.benutzerEinstellungen.Personalnummer_Name = "";



                    // Saved before the online calls and again at the later save after a passed
                    // license check, so changes made to the settings object during those calls are
                    // stored as well.
                    db.setBenutzer(webApi.benutzerEinstellungen);

                    if (await webApi.DatenLesenVersion(true))
                    {
                        if (await webApi.LizenzPrüfenAsync())
                        {
                            bDatenSchreibenBenutzer = true;

                            // Clears the global WebApi reference before the app quits; the user
                            // must restart so the new login is loaded.
                            Deklarationen.webApi = null;

                            db.setBenutzer(webApi.benutzerEinstellungen);


                            await DisplayAlert("Anmeldung", "Hallo " + webApi.benutzerEinstellungen.Personalnummer_Name + ". Sie wurden erfolgreich angemeldet. Bitte starten Sie die App neu.", "OK");
                            if (Microsoft.Maui.Controls.Application.Current != null)
                            {
                                Microsoft.Maui.Controls.Application.Current.Quit();
                            }

                        }
                        else
                        {
                            // License check failed: shows the error text from the settings object
                            // (or a fixed text if there is none) and still returns true. If
                            // DatenLesenVersion returns false, no alert is shown and the result
                            // stays false.
                            string sFehler = "";
                            if (webApi.benutzerEinstellungen != null)
                            {
                                sFehler = webApi.benutzerEinstellungen.Fehler;
                            }
                            else
                            {
                                sFehler = "Lizenz prüfen.";
                            }



                            await DisplayAlert("Anmeldung", "Bei der Anmeldung ist ein unerwarteter Fehler aufgetreten. Bitte probieren Sie es noch einmal. (Internetverbindung muss vorhanden sein) Fehler:" + sFehler, "OK");
                            bDatenSchreibenBenutzer = true;
                        }
                    }

                    Deklarationen.LogInNeu = false;

                }
                else
                {
                    await DisplayAlert("QR-Code Scan", "Beim Scannen des QR_Code ist leider etwas schief gelaufen. Bitte probieren Sie es noch einmal.", "OK");

                }



            }

            // Restores the scan prompt after the "please wait" text, including after a failed
            // parse where no alert was raised here.
            this.lblWarten.Text = "Bitte scannen Sie den  QR-Code";

        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".DatenSchreibenBenutzer", ex.Message, "", false);
            await DisplayAlert("Schreiben Benutzer", "Es ist ein Fehler beim Schreiben der Anmeldedaten aufgetreten." + ex.Message, "OK");
        }

        return bDatenSchreibenBenutzer;

    }


    /// <summary>
    /// Returning true stops MAUI's default back handling; the page pops itself only when the camera
    /// is on, so back presses before that are swallowed.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        bool bAntwort = true;
        try
        {
            if (mbCameraAn)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync(true);
                });
            }
        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".OnBackButtonPressed", ex.Message, "", false);
        }
        return bAntwort;
    }


    /// <summary>
    /// Parses the dot-separated work slip format "V1.fa.jahr.asnr.kst"; for example
    /// "V1.10.23.57.300" gives fa "10", jahr "23", asnr "57", kst "300". Extra segments are
    /// ignored. With fewer than five segments the index throws, the error is logged and an alert
    /// shown (not awaited), and a partly filled, non-null object is returned.
    /// </summary>
    private Qrcode QRCodeLesenAS(string sJson)
    {
        Qrcode qRCode = new Qrcode();
        string sRef = "";
        try
        {
            sRef = sJson;
            var cArray = sJson.Split('.');
            qRCode.fa = cArray[1];
            qRCode.jahr = cArray[2];
            qRCode.asnr = cArray[3];
            qRCode.kst = cArray[4];
        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".QRCodeLesenAS", ex.Message, sRef + "-------" + sJson, false);
            DisplayAlert("", "QR-Code-AS wurde nicht erkannt.", "OK");
        }
        return qRCode;
    }

    /// <summary>
    /// Decrypts the scanned text, parses it as a JSON object and deserializes its "qrcode"
    /// property. Any failure, including a missing property (SelectToken returns null, so ToString
    /// throws), logs the raw and decrypted text, shows an alert and returns null.
    /// </summary>
    private Qrcode QRCodeLesen(string sJson)
    {
        Qrcode qRCode = null;
        string sRef = "";
        try
        {
            sRef = sJson;
            sJson = Services.base_.Verentschlüsseln(sJson, false);
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Qrcode>(Newtonsoft.Json.Linq.JObject.Parse(sJson).SelectToken("qrcode").ToString());

            if (result != null)
            {

                qRCode = result;
            }
        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".QRCodeLesen", ex.Message, sRef + "-------" + sJson, false);
            DisplayAlert("", "QR-Code wurde nicht erkannt.", "OK");
        }
        return qRCode;
    }
    /// <summary>
    /// Reads either format, normalises year and work slip, then branches: an empty kst gives an
    /// error; no running cost center starts a new record; an exact match flags the running
    /// measurement to end; otherwise the user is asked whether to end the running one. Returns true
    /// only when a record was written or flags were set.
    /// </summary>
    private async Task<bool> DatenSchreibenKostenstelleAsync(string sJson)
    {
        bool bDatenSchreibenKostenstelle = false;
        try
        {

            Qrcode qRCode;
            // Plain "V1." work slip codes longer than 10 characters skip decryption; everything
            // else goes through QRCodeLesen.
            if (sJson != null && sJson.Length > 10 && sJson.Substring(0, 3).Equals("V1."))
            {
                qRCode =QRCodeLesenAS(sJson);

            }
            else
            {
                qRCode = QRCodeLesen(sJson);

            }

            if (qRCode != null)
            {

                // Null year, work slip or revier become "" and then 0, so plain cost-center codes
                // compare as year 0 and work slip 0. Non-numeric values make int.Parse throw into
                // the generic error alert.
                if (qRCode.revier == null) { qRCode.revier = ""; }
                if (qRCode.jahr == null) { qRCode.jahr = ""; }
                if (qRCode.asnr == null) { qRCode.asnr = ""; }

                int iJahr = 0;
                int iAsnr = 0;
                if (!qRCode.jahr.Equals("")) { iJahr = int.Parse(qRCode.jahr); }
                if (!qRCode.asnr.Equals("")) { iAsnr = int.Parse(qRCode.asnr); }

                // An empty kst with both year and work slip present means a work slip without a
                // cost center; otherwise a generic scan error is shown.
                if (qRCode.kst.Equals(""))
                {
                    if (iJahr > 0 & iAsnr > 0)
                    {
                        await DisplayAlert("Arbeitsschein-Scan", "Auf dem Arbeitsschein konnte keine Kostenstelle gefunden werden.", "OK");

                    }
                    else
                    {
                        await DisplayAlert("Kostenstellen-Scan", "Es ist ein Fehler beim Scannen der Kostenstelle aufgetreten.", "OK");
                    }
                }
                else if (miKst == 0 | (miKst == int.Parse(qRCode.kst) & msRev.Equals(qRCode.revier) & (this.miJahr == iJahr) & (this.miASnr == iAsnr)))
                {
                    // miKst 0 means nothing is running, so a new start record is written;
                    // otherwise the scan matched cost center, revier, year and work slip exactly,
                    // and the shared flags tell other code to end the measurement, with
                    // QRCode_Ende holding the code's time.
                    if (miKst == 0)
                    {


                        // ende false: writes a start record for the scanned cost center.
                        DatenSchreibenKostenstelleNeg_ZtiAsync(qRCode.fa, int.Parse(qRCode.kst), false, qRCode.revier, iJahr, iAsnr, qRCode.zeit);


                    }
                    else
                    {
                        Deklarationen.ScanQRCodeKstFalsch = qRCode.kst;
                        Deklarationen.QRCode_Ende = qRCode.zeit;
                        Deklarationen.ScanQRCodeKstBeenden = true;
                        Deklarationen.ScanQRCodeKstBeendenFalscheKSt = false;
                    }

                    bDatenSchreibenKostenstelle = true;
                }
                else
                {
                    // Mismatch branch. For example, running kst 300 and scanned 310 with the same
                    // revier and work slip gives a question naming both cost centers; "ja" sets
                    // the end flags with ScanQRCodeKstBeendenFalscheKSt true, and "Nein" leaves
                    // the result false.
                    string sRev1 = "";
                    string sJahrArbeitsschein = "";

                    if (msRev != null && qRCode.revier != null && msRev.Length > 0 & qRCode.revier.Length > 0)
                    {
                        sRev1 = "  Revier: " + msRev + "/" + qRCode.revier;
                    }
                    // The year/work slip part is added to the message only when either value
                    // differs from the running one.
                    if (iJahr != this.miJahr | iAsnr != miASnr)
                    {
                        sJahrArbeitsschein = "  Jahr/Arbeitsschein: " + this.miJahr + "/" + this.miASnr + " / " + qRCode.jahr + "/" + qRCode.asnr;

                    }

                    // Looks up descriptions of the running and scanned cost centers for the
                    // message; a missing entry gives an empty description.
                    Models.Kostenstelle kostenstelle = new Datenbank.DB().GetKostenstelle(Deklarationen.webApi.benutzerEinstellungen.Firma, this.miKst);
                    string sKstBez = "";

                    if (kostenstelle != null)
                    {
                        sKstBez = kostenstelle.bez;
                    }

                    kostenstelle = new Datenbank.DB().GetKostenstelle(Deklarationen.webApi.benutzerEinstellungen.Firma, long.Parse(qRCode.kst));
                    string sKstNeueBez = "";

                    if (kostenstelle != null)
                    {
                        sKstNeueBez = kostenstelle.bez;
                    }
                    string sText = "Möchten Sie die Zeitmessung auf Kst " + this.miKst + " " + sKstBez + " beenden?";
                    sText = sText + "Im Anschluss können Sie nach ein paar Sekunden die Zeitmessung auf der " + qRCode.kst + " " + sKstNeueBez + " " + sRev1 + sJahrArbeitsschein + " oder ener anderen starten!";
                    if (await DisplayAlert("Kostenstelle schreiben", sText, "ja", "Nein"))
                    {
                        Deklarationen.ScanQRCodeKstFalsch = qRCode.kst;

                        Deklarationen.ScanQRCodeKstBeenden = true;
                        Deklarationen.ScanQRCodeKstBeendenFalscheKSt = true;

                        bDatenSchreibenKostenstelle = true;


                    }
                }


            }
        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".DatenSchreibenKostenstelle", ex.Message, "", false);
            await DisplayAlert("Schreiben Zeiterfassung", "Es ist ein Fehler beim Schreiben der Zeiterfassung aufgetreten.", "OK");
        }

        return bDatenSchreibenKostenstelle;
    }
    /// <summary>
    /// Writes one time record. With ende false it first loads today's records for this company,
    /// cost center and personnel number and skips writing when one already begins at the current
    /// HH:mm, for example a second scan at 09:05 after one at 09:05. With ende true the loaded list
    /// is not used and a record is always written.
    /// </summary>
    private void DatenSchreibenKostenstelleNeg_ZtiAsync(string fa, int kst, bool ende, string rev, int jahr, int asnr, string zeit_qrcode)
    {
        try
        {

            Datenbank.DB db = new Datenbank.DB();
            DateTime datum_akt = Services.base_.DatumEuropa();
            bool bBereitsVorhanden = false;


            if (ende)
            {
                // Today's date without time is obtained by formatting and reparsing DatumEuropa.
                db.getZeiterfassung(fa, kst, msPnr, Convert.ToDateTime(Services.base_.DatumEuropa().ToShortDateString()), false, Deklarationen.SingleModus, false, false, false, false, false);
            }
            else
            {
                var lZeiterfassung = db.getZeiterfassung(fa, kst, msPnr, Convert.ToDateTime(Services.base_.DatumEuropa().ToShortDateString()), false, Deklarationen.SingleModus, false, true, false, false, false);
                if (lZeiterfassung != null && lZeiterfassung.Count > 0)
                {
                    foreach (var alt in lZeiterfassung)
                    {
                        if (alt.beginn.Equals(datum_akt.Hour.ToString("00") + ":" + datum_akt.Minute.ToString("00")))
                        {
                            bBereitsVorhanden = true;
                        }

                    }
                }
            }




            if (!bBereitsVorhanden)
            {
                Models.Zeiterfassung zeiterfassung = new Models.Zeiterfassung();

                zeiterfassung.guid = Services.base_.guid;

                zeiterfassung.fa = fa;
                zeiterfassung.kst = kst;
                zeiterfassung.rev = rev;
                // Throws when msPnr is empty or not numeric; the catch logs it and no record is
                // saved.
                zeiterfassung.pnr = double.Parse(msPnr);
                zeiterfassung.pnr_name = mspnr_name;
                zeiterfassung.export = false;
                // Work slip mode only when both year and work slip number are positive; otherwise
                // single mode.
                if (jahr > 0 & asnr > 0)
                {
                    zeiterfassung.symbol = Deklarationen.ArbeitsscheinModus;

                }
                else
                {
                    zeiterfassung.symbol = Deklarationen.SingleModus;
                }
                zeiterfassung.korrektur = false;
                zeiterfassung.programm = Deklarationen.Modul;

                // End records get end time, a fixed duration of 15 and end coordinates; start
                // records get date, begin time, creator and start coordinates. The QR time is
                // stored only when non-empty.
                if (ende)
                {
                    zeiterfassung.ende = datum_akt.Hour.ToString("00") + ":" + datum_akt.Minute.ToString("00");
                    zeiterfassung.dauer = 15;

                    zeiterfassung.latitude_ende = Services.base_.Latitude;
                    zeiterfassung.longitude_ende = Services.base_.Longitude;
                    if (zeit_qrcode.Length > 0)
                    {
                        zeiterfassung.qrcode_ende = zeit_qrcode;
                    }
                }
                else
                {
                    zeiterfassung.datum = datum_akt.Date;
                    zeiterfassung.beginn = datum_akt.Hour.ToString("00") + ":" + datum_akt.Minute.ToString("00");
                    zeiterfassung.angelegt_von = msBenutzername;
                    zeiterfassung.angelegt_am = Services.base_.DatumEuropa();

                    zeiterfassung.latitude = Services.base_.Latitude;
                    zeiterfassung.longitude = Services.base_.Longitude;
                    if (zeit_qrcode.Length > 0)
                    {
                        zeiterfassung.qrcode_beginn = zeit_qrcode;
                    }
                }


                // Copies the shared time-manipulation state and its remark into every record
                // written here.
                zeiterfassung.zeitmanipulation = Deklarationen.FehlerUhrzeit24h;
                zeiterfassung.bemerkung = Deklarationen.gsFehlerUhrzeit24hBemerkung;


                zeiterfassung.sync = false;
                // Year and work slip number are set only when positive; otherwise the record keeps
                // Zeiterfassung's defaults.
                if (jahr > 0)
                {
                    zeiterfassung.jahr = jahr;
                }
                if (asnr > 0)
                {
                    zeiterfassung.asnr = asnr;
                }

                db.setZeiterfassung(zeiterfassung);
            }
        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".DatenSchreibenKostenstelleNeg_ZtiAsync", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Toggles the torch from its current state.
    /// </summary>
    private void OnBlitzButtonClicked(System.Object sender, System.EventArgs args)
    {
        try
        {
            cameraView.TorchEnabled = !cameraView.TorchEnabled;

        }

        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".OnBlitzButtonClicked", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Runs the same handlers as a real scan with fixed strings chosen by the title, without using
    /// the camera. Unlike the detection handler, it pops only when the handler returned true.
    /// </summary>
    async void TestScanButtonClick()
    {
        try
        {
            bool bAntwort = false;
            string sJson = "";
            Deklarationen.PlayAudioFile("scanner.wav");

            if ((Title.Equals(Deklarationen.GarraRio_Scan_Lizenz)) | (Title.Equals(Deklarationen.GarraRio_Scan_Lizenz + Deklarationen.GarraRio_Offline)))
            {


                sJson = "" +
                    Environment.NewLine + "" +
                    Environment.NewLine +
                    "ct";

                sJson = "" +
                    Environment.NewLine + "" +
                    Environment.NewLine +
                    "ct";
                bAntwort = await DatenSchreibenBenutzerAsync(sJson);


            }
            if ((Title.Equals(Deklarationen.GarraRio_Scan_Kostenstelle)) | (Title.Equals(Deklarationen.GarraRio_Scan_Kostenstelle + Deklarationen.GarraRio_Offline)))
            {
                sJson = "" +
                   Environment.NewLine + "112233445566778899";
                bAntwort = await DatenSchreibenKostenstelleAsync(sJson);

            }
            // Both branches assign bAntwort, so a title matching neither leaves it false and the
            // page stays open.
            if (bAntwort)
            {
                await Navigation.PopAsync(true);
            }




        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".TestScanButtonClick", ex.Message, "", false);
        }
    }


    /// <summary>
    /// TestScanButtonClick is async void and not awaited; it catches its own exceptions, so this
    /// catch only sees errors raised before it starts.
    /// </summary>
    private void OnScanButtonClicked(System.Object sender, System.EventArgs args)
    {
        try
        {
            TestScanButtonClick();
        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".OnScanButtonClicked", ex.Message, "", false);
        }
    }
}

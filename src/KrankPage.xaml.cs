/*
 * Lets the user file a sick note (Krankmeldung) or, depending on the title passed in, a leave
 * request, with a date range and either a camera photo or a drawn signature. The result is stored
 * as an Anlage record in the local DB and sent through WebApi. Which controls appear and when
 * cmdSend is enabled depend on the title and on webapi.benutzerEinstellungen. These handlers all
 * toggle cmdSend.IsEnabled: camera loading, the camera button, the signature pad and the reset
 * after a send. The camera path fills mFotoDaten and the signature path fills mImageStream, and
 * SpeichernAsync picks one of the two by title. OnDisappearing stops the camera and sets mbInit,
 * which tells OnAppearing to restart it on the next visit.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using Microsoft.Maui.ApplicationModel;
using Camera.MAUI;
using Maui.FreakyControls;
using CaltaRo.Datenbank;
using CaltaRo.Models;
using CaltaRo.Services;

namespace CaltaRo;

public partial class KrankPage : ContentPage
{
    /// <summary>
    /// Set by the first CamerasLoaded event, so later events no longer pick a camera or restart the
    /// preview.
    /// </summary>
    bool mbKamerasGeladen;
    /// <summary>
    /// PNG bytes of the last photo, null until a photo has been taken. Only used as the attachment
    /// when the title is Krankmeldung.
    /// </summary>
    private byte[] mFotoDaten;
    /// <summary>
    /// PNG export of the signature pad, used as the attachment for every title except Krankmeldung.
    /// It is reset to Stream.Null, not null, so SpeichernAsync still reads it and gets an empty
    /// array.
    /// </summary>
    Stream mImageStream { get; set; }
    /// <summary>
    /// False until the first OnDisappearing, so OnAppearing restarts the camera only on return
    /// visits.
    /// </summary>
    bool mbInit;

    /// <summary>
    /// Its benutzerEinstellungen decide which controls show and whether sending is allowed. It also
    /// performs the upload.
    /// </summary>
    WebApi webapi = new();
    ImageSource mImage;
    /// <summary>
    /// True while the camera preview is running and ready for a shot. CameraButton_Clicked flips it
    /// after each press that succeeds, so one press takes a photo and the next press starts the
    /// preview again.
    /// </summary>
    bool mbFoto;

    string msLog = "UrlaubKrankPage";
    /// <summary>
    /// Base page title. The connectivity checks add the offline suffix to it.
    /// </summary>
    string msTitle = "";
    /// <summary>
    /// Default dates are passed on, and KrankPage_ replaces them with today.
    /// </summary>
    public KrankPage()
    {
        InitializeComponent();
        KrankPage_(Deklarationen.Krankmeldung, default, default);
    }

    /// <summary>
    /// Unlike the parameterless constructor, an exception from InitializeComponent is logged here
    /// instead of thrown, and the page stays partly built.
    /// </summary>
    public KrankPage(string sTitel, DateTime datumbeginn, DateTime datumende)
    {
        try
        {
            InitializeComponent();
            KrankPage_(sTitel, datumbeginn, datumende);
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".UrlaubPage", ex.Message, "");
        }
    }

    /// <summary>
    /// Setup shared by both constructors: title, dates, and the rules for which controls show and
    /// whether send starts enabled.
    /// </summary>
    public void KrankPage_(string sTitel, DateTime datumbeginn, DateTime datumende)
    {
        try
        {
            msTitle = "GarraRio " + sTitel;
            Microsoft.Maui.Networking.Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            lblUrlaubsantrag.Text = sTitel;
            if (webapi.benutzerEinstellungen != null)
            {
                lblName.Text = webapi.benutzerEinstellungen.Personalnummer_Name;
            }
            // default(DateTime) marks a missing date and becomes today's date, so both pickers
            // always hold a real day.
            if (datumbeginn == default(DateTime))
            {
                datumbeginn = DateTime.Now.Date;
            }
            if (datumende == default(DateTime))
            {
                datumende = DateTime.Now.Date;
            }
            dpDatumVon.Date = datumbeginn;
            dpDatumBis.Date = datumende;

            // Send starts enabled only for a Krankmeldung with no photo requirement. With missing
            // settings, ?. gives null, which is not true, so send is also enabled then. Other
            // titles wait for a signature stroke, and a required photo must be taken first.
            if (lblUrlaubsantrag.Text.Equals(Deklarationen.Krankmeldung) & webapi.benutzerEinstellungen?.KrankFoto != true) cmdSend.IsEnabled = true; else cmdSend.IsEnabled = false;

            // The signature pad is shown only for Urlaubsantrag and UrlaubsantragStorno.
            svgPad.IsVisible = (sTitel.Equals(Deklarationen.Urlaubsantrag) || sTitel.Equals(Deklarationen.UrlaubsantragStorno));

            // Without user settings there is no photo requirement, as with KrankFoto off.
            if (webapi.benutzerEinstellungen?.KrankFoto == true)
            {
                // The CamerasLoaded subscription exists only when KrankFoto is on, so without it
                // the preview is never started by that event.
                CameraButton.IsVisible = sTitel.Equals(Deklarationen.Krankmeldung);
                cameraView.CamerasLoaded += CameraView_CamerasLoaded; ;

            }
            if (sTitel.Equals(Deklarationen.Krankmeldung))
            {
                cmdSend.Text = Deklarationen.Krankmeldung + " abschicken";
            }
            CameraButton.Clicked += CameraButton_Clicked;
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".UrlaubPage", ex.Message, "");
        }
    }

    /// <summary>
    /// Runs the first-time camera start: it picks the first camera, then stops and starts the
    /// preview at 1280x720 on the main thread.
    /// </summary>
    private void CameraView_CamerasLoaded(object? sender, EventArgs e)
    {
        try
        {
            if (mbKamerasGeladen == false)
            {
                cameraView.IsVisible = true;
                mbKamerasGeladen = true;

                // With no camera detected the view is still shown, but mbFoto stays false, so the
                // first button press tries StartCameraAsync.
                if (cameraView.NumCamerasDetected > 0)
                {
                    cameraView.Camera = cameraView.Cameras.First();
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        // The preview is stopped before it is started. mbFoto becomes true only if
                        // the start reports Success.
                        await cameraView.StopCameraAsync();
                        var result = await cameraView.StartCameraAsync(new Microsoft.Maui.Graphics.Size(1280, 720));
                        if (result == CameraResult.Success)
                        {
                            mbFoto = true;
                        }
                    });

                }
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".CameraView_CamerasLoaded", ex.Message, "");
        }
    }
    /// <summary>
    /// After each finished stroke, exports the whole pad again as PNG into mImageStream and enables
    /// send.
    /// </summary>
    private async void FreakySignaturePadView_StrokeCompleted(object sender, EventArgs e)
    {
        try
        {
            // If the export throws, mImageStream stays Stream.Null, and a send after that attaches
            // empty bytes.
            mImageStream = Stream.Null;
            mImageStream = await svgPad.GetImageStreamAsync(Maui.FreakyControls.SignatureImageFormat.Png, false, true);
            cmdSend.IsEnabled = true;
        }

        catch (Exception ex)
        {
            base_.LogError(msLog + ".FreakySignaturePadView_StrokeCompleted", ex.Message, "");
        }
    }
    /// <summary>
    /// Returning true swallows the back press. On Android with ScanNFC it asks whether to quit the
    /// app; otherwise normal back navigation takes place.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        var retvalue = true;

        try
        {
            WebApi webApi = new();
            // Because & binds tighter than &&, the platform and ScanNFC checks run only after both
            // null checks pass.
            if (webApi != null && webApi.benutzerEinstellungen != null
                && Microsoft.Maui.Controls.Device.RuntimePlatform == Microsoft.Maui.Controls.Device.Android & webApi.benutzerEinstellungen.ScanNFC == true)
            {
                // The dialog runs later on the main thread. The method has already returned true,
                // so answering Nein leaves the user on the page.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    var result = await DisplayAlert("GarraRio", "Möchten Sie GarraRio schließen?", "Ja", "Nein");
                    if (result == true)
                        if (Microsoft.Maui.Controls.Application.Current != null)
                        {
                            Microsoft.Maui.Controls.Application.Current.Quit();
                        }
                });
            }
            else
            {
                // An exception before this line leaves retvalue true, so the back press is
                // swallowed.
                retvalue = false; // True: backbutton disable - false enable
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".OnBackButtonPressed", ex.Message, "");
        }

        return retvalue;
    }

    /// <summary>
    /// Keeps the title in step with the network state: the base title with internet, base title
    /// plus the offline suffix without.
    /// </summary>
    private void Connectivity_ConnectivityChanged(object? sender, Microsoft.Maui.Networking.ConnectivityChangedEventArgs e)
    {
        try
        {
            if (e.NetworkAccess == NetworkAccess.Internet)
            {
                this.Title = msTitle;
            }
            else
            {
                this.Title = msTitle + Deklarationen.GarraRio_Offline;
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".Connectivity_ConnectivityChanged", ex.Message, "");
        }
    }

    /// <summary>
    /// Restarts the camera on return visits and, if online, fills the list of reasons for a
    /// Krankmeldung.
    /// </summary>
    protected override async void OnAppearing()
    {
        try
        {
            base.OnAppearing();
            if (mbInit)
            {

                // On a return visit the camera stopped in OnDisappearing is restarted. Any photo
                // taken before is still in mFotoDaten, but sending stays off until a new photo is taken.
                var result = await cameraView.StartCameraAsync(new Microsoft.Maui.Graphics.Size(1280, 720));
                if (result == CameraResult.Success)
                {
                    cmdSend.IsEnabled = false;
                    CameraButton.Text = ("Krankmeldung Fotografieren");
                    mbFoto = true;
                }
            }

            // The reasons list is filled only when online. Offline, the page only marks its title
            // and keeps any items from earlier visits.
            if (base_.getInternet(true) == true)
            {
                this.Title = msTitle;
                KrankGruendeAnzeigen();
            }
            else
            {
                this.Title = msTitle + Deklarationen.GarraRio_Offline;
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".UrlaubPage", ex.Message, "");
        }

    }

    /// <summary>
    /// Fills cmbKrankGrund with "kein Grund" at index 0, followed by krkgrund1 to krkgrund10 in
    /// order, skipping any whose NullCut.String_ result is empty. Example: krkgrund1 "A", krkgrund2
    /// null, krkgrund3 "B" gives "kein Grund", "A", "B".
    /// </summary>
    private async void KrankGruendeAnzeigen()
    {
        try
        {
            // Missing settings throw here, and the exception is logged with the list left
            // unchanged.
            if (lblUrlaubsantrag.Text.Equals(Deklarationen.Krankmeldung) && webapi.benutzerEinstellungen.krankzusatz == true)
            {
                lblKrankGrund.IsVisible = true;
                cmbKrankGrund.IsVisible = true;
                txtKommentar.IsVisible = true;
                lblKommentar.IsVisible = true;
                // Clearing first keeps repeated OnAppearing calls from adding the same reasons
                // twice.
                cmbKrankGrund.Items.Clear();
                // EingabeLeeren resets the picker to this index.
                cmbKrankGrund.Items.Add("kein Grund");
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund1).Length > 0)
                {
                    cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund1));
                }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund2).Length > 0)
                {
                    cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund2));
                }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund3).Length > 0)
                {
                    cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund3));
                }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund4).Length > 0)
                {
                    cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund4));
                }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund5).Length > 0)
                {
                    cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund5));
                }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund6).Length > 0)
                {
                    cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund6));
                }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund7).Length > 0)
                {
                    cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund7));
                }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund8).Length > 0)
                {
                    cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund8));
                }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund9).Length > 0)
                {
                    cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund9));
                }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund10).Length > 0)
                {
                    cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund10));
                }
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".UrlaubPage", ex.Message, "");
        }
    }



    /// <summary>
    /// Resets the form after a successful send: signature, comment, reason, both dates, signature
    /// stream and preview image.
    /// </summary>
    private void EingabeLeeren()
    {
        try
        {
            svgPad.Clear();
            // Uses the same send rule as KrankPage_, but without ?. here. With null settings this
            // throws, and the resets below it are skipped.
            if (lblUrlaubsantrag.Text.Equals(Deklarationen.Krankmeldung) & !webapi.benutzerEinstellungen.KrankFoto) cmdSend.IsEnabled = true; else cmdSend.IsEnabled = false;
            txtKommentar.Text = "";
            cmbKrankGrund.SelectedIndex = 0;
            dpDatumVon.Date = DateTime.Now.Date;
            dpDatumBis.Date = DateTime.Now.Date;
            // mFotoDaten is not reset here, so the last photo stays available to a later Krankmeldung.
            mImageStream = Stream.Null;
            PhotoImage.Source = null;
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".EingabeLeeren", ex.Message, "");
        }
    }

    /// <summary>
    /// Clears mbFoto first, so a press while stopping goes to the restart branch. The stop call is
    /// not awaited.
    /// </summary>
    protected override void OnDisappearing()
    {
        try
        {
            mbFoto = false;
            cameraView.StopCameraAsync();
            mbInit = true;
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".OnDisappearing", ex.Message, "");
        }
        base.OnDisappearing();
    }

    /// <summary>
    /// Toggles between taking a photo and restarting the preview. mbFoto changes only when the
    /// camera call succeeds, so it stays in step with the button text.
    /// </summary>
    private async void CameraButton_Clicked(object? sender, EventArgs e)
    {
        try
        {
            // Taking a photo: the stored bytes come from the photo taken inside the using block,
            // and the stream is disposed after it is copied.
            if (mbFoto == true)
            {
                mImageStream = Stream.Null;

                (await cameraView.TakePhotoAsync(Camera.MAUI.ImageFormat.PNG))?.Dispose();
                using (var foto = await cameraView.TakePhotoAsync(Camera.MAUI.ImageFormat.PNG))
                    mFotoDaten = ReadFully(foto);

                // Freezes the preview after the capture. If stopping fails, the text and mbFoto
                // stay as they are, and the next press takes another photo.
                var result = await cameraView.StopCameraAsync();
                if (result == CameraResult.Success)
                {
                    cmdSend.IsEnabled = true;
                    CameraButton.Text = "Krankmeldung löschen";
                    mbFoto = false;
                }
            }
            else
            {
                // Restarts the preview and disables send until the next photo is taken.
                var result = await cameraView.StartCameraAsync(new Microsoft.Maui.Graphics.Size(1280, 720));
                if (result == CameraResult.Success)
                {
                    cmdSend.IsEnabled = false;
                    CameraButton.Text = ("Krankmeldung Fotografieren");
                    mbFoto = true;
                }
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".CameraButton_Clicked", ex.Message, "");
        }
    }

    private void onCleard(object sender, EventArgs e)
    {
        cmdSend.IsEnabled = false;
    }

    /// <summary>
    /// Only enables send. The PNG export into mImageStream is done by
    /// FreakySignaturePadView_StrokeCompleted.
    /// </summary>
    private void OnStrokeCompleted(object sender, EventArgs e)
    {
        cmdSend.IsEnabled = true;
    }

    /// <summary>
    /// Passes true, so the warning is shown only when the Bis picker changed.
    /// </summary>
    private void OnDateBisSelected(object sender, DateChangedEventArgs args)
    {
        DatumPrüfen(true);
    }

    private void OnDateVonSelected(object sender, DateChangedEventArgs args)
    {
        DatumPrüfen(false);
    }

    /// <summary>
    /// Asks for confirmation, fills the Anlage record for base_.guid, stores it with setAnlage,
    /// then calls the upload. Errors from the attachment or upload steps set bException and show
    /// one extra message at the end.
    /// </summary>
    private async Task SpeichernAsync()
    {
        bool bException = false;

        try
        {
            // Without settings or a successful login, nothing is saved, and the user is asked to
            // log in.
            if (webapi.benutzerEinstellungen != null && webapi.benutzerEinstellungen.AnmeldungErfolgreich)
            {
                var question = "Möchten Sie den Urlaubsantrag abschicken";
                if (lblUrlaubsantrag.Text.Equals(Deklarationen.Krankmeldung))
                {
                    question = "Möchten Sie die Krankmeldung abschicken";
                }
                // Answering Nein returns without saving anything.
                if (await DisplayAlert(lblUrlaubsantrag.Text, question, "Ja", "Nein"))
                {
                    DB db = new DB();
                    var guid = base_.guid;
                    // The record for the current guid is read from the DB, and its fields are then
                    // overwritten from the form.
                    Anlage firstAnlage = db.GetAnlage(guid);
                    firstAnlage.guid = guid;
                    firstAnlage.anhang = "Dokument";
                    firstAnlage.angelegt_am = DateTime.Now;
                    firstAnlage.angelegt_von = webapi.benutzerEinstellungen.Benutzername;
                    // Built as title + " vom " + start date + " bis " + end date, in the device's
                    // short date format.
                    firstAnlage.anlage_bez = lblUrlaubsantrag.Text + " vom " + dpDatumVon.Date.Value.ToShortDateString() + " bis " + dpDatumBis.Date.Value.ToShortDateString();
                    firstAnlage.datum_von = dpDatumVon.Date.Value;
                    firstAnlage.datum_bis = dpDatumBis.Date.Value;
                    firstAnlage.pnr = webapi.benutzerEinstellungen.Personalnummer;
                    firstAnlage.fa = webapi.benutzerEinstellungen.Firma;
                    // Prefix unterschrift_ plus the lowercased title, used for both photo and
                    // signature attachments.
                    firstAnlage.anlage_dat_name = "unterschrift_" + lblUrlaubsantrag.Text.ToLower();
                    // With no selection, grund keeps whatever GetAnlage returned. Index 0 stores
                    // the text "kein Grund".
                    if (cmbKrankGrund.SelectedItem != null)
                        firstAnlage.grund = cmbKrankGrund.SelectedItem.ToString();
                    if (txtKommentar.Text != null)
                        firstAnlage.bem = txtKommentar.Text;

                    // The title picks the attachment: a Krankmeldung sends the photo, every other
                    // title sends the signature.
                    if (lblUrlaubsantrag.Text.Equals(Deklarationen.Krankmeldung))
                    {
                        try
                        {
                            // With no photo taken, anlage keeps whatever GetAnlage returned.
                            if (mFotoDaten != null)
                            {
                                firstAnlage.anlage = mFotoDaten.ToArray();
                            }
                        }
                        catch (Exception ex)
                        {
                            base_.LogError(msLog + ".SpeichernAsync1", ex.Message, "");
                            bException = true;
                        }
                    }
                    else
                    {
                        try
                        {
                            if (mImageStream != null)
                            {
                                // From the start: a send before may have read the stream to its end.
                                mImageStream.Position = 0;
                                firstAnlage.anlage = ReadFully(mImageStream).ToArray();
                            }
                        }
                        catch (Exception ex)
                        {
                            base_.LogError(msLog + ".SpeichernAsync1", ex.Message, "");
                            bException = true;
                        }
                    }

                    // Runs even when the attachment step failed, so the record is stored and sent
                    // without that attachment.
                    db.setAnlage(firstAnlage);

                    try
                    {
                        // Success resets the form. Failure keeps the inputs so the user can send
                        // again.
                        if (await webapi.DatenSchreibenUrlaubKrank())
                        {
                            await DisplayAlert(lblUrlaubsantrag.Text, lblUrlaubsantrag.Text + " wurde erfolgreich übertragen.", "OK");
                            EingabeLeeren();
                        }
                        else
                        {
                            await DisplayAlert(lblUrlaubsantrag.Text, lblUrlaubsantrag.Text + " konnte nicht gesendet werden. Fehler: " + Deklarationen.FehlerSpeichernUrlKrank, "OK");
                        }
                    }
                    catch (Exception ex)
                    {
                        base_.LogError(msLog + ".SpeichernAsync3", ex.Message, "");
                        bException = true;
                    }
                }
            }
            else
            {
                await DisplayAlert(lblUrlaubsantrag.Text, "Bitte melden Sie sich an!", "OK");
            }

        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".SpeichernAsync", ex.Message, "");
            await DisplayAlert(lblUrlaubsantrag.Text, "Es ist ein Fehler beim Speichern aufgetreten!", "OK");
        }
        // Shown after any other dialogs, whenever an attachment or upload step threw.
        if (bException == true)
        {
            await DisplayAlert(lblUrlaubsantrag.Text, "Es ist ein Fehler beim Speichern aufgetreten! Bitte probieren Sie es noch einmal.", "OK");
        }
    }

    /// <summary>
    /// Reads the whole stream, sized by stream.Length. This needs a seekable
    /// stream. The cast throws for any ImageSource that is not a StreamImageSource, and the method
    /// then returns null.
    /// </summary>
    public async Task<byte[]> ConvertImageSourceToBytesAsync(ImageSource imageSource)
    {
        byte[] bytesAvailable = null;
        try
        {
            var stream = await ((StreamImageSource)imageSource).Stream(CancellationToken.None);
            bytesAvailable = new byte[stream.Length];
            stream.ReadExactly(bytesAvailable, 0, bytesAvailable.Length);
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".ConvertImageSourceToBytesAsync", ex.Message, "");
        }
        return bytesAvailable;
    }

    /// <summary>
    /// Copies from the stream's current position to its end. If the copy throws, the bytes copied
    /// so far are returned, since ToArray works on a disposed MemoryStream.
    /// </summary>
    private byte[] ReadFully(Stream input)
    {
        var ms = new MemoryStream();
        try
        {
            using (ms)
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".ReadFully", ex.Message, "");
        }
        return ms.ToArray();
    }


    private void FreakySignaturePadView_Cleared(object sender, EventArgs e)
    {
        try
        {
            cmdSend.IsEnabled = false;
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".FreakySignaturePadView_Cleared", ex.Message, "");
        }
    }

    /// <summary>
    /// The page navigates to Zeiterfassung after SpeichernAsync in every case, also when the user
    /// declined or sending failed.
    /// </summary>
    private async void OnSendButtonClicked(object sender, EventArgs args)
    {
        try
        {
            await SpeichernAsync();
            await Shell.Current.GoToAsync("//Zeiterfassung");
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".OnSendButtonClicked", ex.Message, "");
        }
    }

    /// <summary>
    /// Keeps the Bis date from falling before the Von date. Example: Von on day 10 and Bis on day 8
    /// gives -2 days, so Bis is set to day 10.
    /// </summary>
    private void DatumPrüfen(bool Bis)
    {
        try
        {
            if (dpDatumBis != null & dpDatumVon != null)
            {
                if ((dpDatumBis.Date.Value - dpDatumVon.Date.Value).Days < 0)
                {
                    dpDatumBis.Date = dpDatumVon.Date;
                    if (Bis)
                    {
                        // The alert is not awaited, so the correction is already in place when it
                        // shows.
                        DisplayAlert("Bitte prüfen Sie das Bis-Datum", "Bis-Datum war kleiner als Von-Datum", "OK");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".DatumPrüfen", ex.Message, "");
        }
    }

    private void StackLayout_ChildRemoved(object sender, ElementEventArgs e)
    {

    }
}

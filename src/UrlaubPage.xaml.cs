/*
 * Builds one request form whose purpose is chosen by the title string passed in:
 * Deklarationen.Urlaubsantrag, Deklarationen.UrlaubsantragStorno or Deklarationen.Krankmeldung.
 * The constructor path (UrlaubPage_) sets the labels, preset dates, signature pad and photo
 * visibility, and the send button's starting state. OnAppearing hooks connectivity changes, which
 * keep an offline suffix on the title until OnDisappearing unhooks them. When online, OnAppearing
 * fills the reason picker and remaining-leave display from the user settings held by the webapi
 * field. Completing a signature stroke captures a PNG into ImageStream and enables sending. The
 * send button runs SpeichernAsync, which confirms, writes an attachment record through DB with
 * that image, transmits it, and on success clears the form before navigating away.
 */
namespace CaltaRo;

using Maui.FreakyControls;
using CaltaRo.Datenbank;
using CaltaRo.Models;
using CaltaRo.Services;

public partial class UrlaubPage : ContentPage
{
    /// <summary>
    /// Holds the signature PNG captured after each completed stroke. It is null until the first
    /// stroke and Stream.Null after EingabeLeeren. SpeichernAsync rewinds it and copies it into the
    /// attachment for every title except Krankmeldung.
    /// </summary>
    private Stream ImageStream { get; set; }
    /// <summary>
    /// One instance per page; its benutzerEinstellungen supplies the name, the feature flags
    /// (KrankFoto, urlaubzusatz, krankzusatz, ScanNFC) and the reason texts. Some members check it
    /// for null first, others read it directly.
    /// </summary>
    WebApi webapi = new WebApi();
    /// <summary>
    /// Prefix for log source names; each catch appends its method, giving for example
    /// "UrlaubKrankPage.DatumPrüfen".
    /// </summary>
    string msLog = "UrlaubKrankPage";
    /// <summary>
    /// Base page title, set once in UrlaubPage_; the online and offline paths either use it alone
    /// or append Deklarationen.GarraRio_Offline.
    /// </summary>
    string msTitle = "";

    /// <summary>
    /// Opens the page as a Urlaubsantrag with default dates, which UrlaubPage_ replaces with today.
    /// Unlike the other constructor, an exception here is not caught.
    /// </summary>
    public UrlaubPage()
	{
		InitializeComponent();
        UrlaubPage_(Deklarationen.Urlaubsantrag, default, default);
    }

    /// <summary>
    /// An exception is only logged, not rethrown, so the page can still be shown with whatever
    /// setup finished before the failure.
    /// </summary>
    public UrlaubPage(string sTitel, DateTime datumbeginn, DateTime datumende)
    {
        try
        {
            InitializeComponent();
            UrlaubPage_(sTitel, datumbeginn, datumende);
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".UrlaubPage", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Does all the setup for both constructors, so it must run after InitializeComponent has
    /// created the named controls.
    /// </summary>
    public void UrlaubPage_(string sTitel, DateTime datumbeginn, DateTime datumende)
    {
        try
        {
            // For example, a sTitel of "Urlaubsantrag" gives "GarraRio Urlaubsantrag".
            msTitle = "GarraRio " + sTitel;

            lblUrlaubsantrag.Text = sTitel;
            // Anzeige des Anzuziehenden Namens
            if (webapi.benutzerEinstellungen != null)
            {
                lblName.Text = webapi.benutzerEinstellungen.Personalnummer_Name;
            }

            // Datum Vorbelegen
            datumbeginn = datumbeginn == default ? DateTime.Now.Date : datumbeginn;
            // default(DateTime) marks "no date given", so each bound falls back to today on its
            // own: a caller passing only a start date gets today as the end.
            datumende = datumende == default ? DateTime.Now.Date : datumende;
            dpDatumVon.Date = datumbeginn;
            dpDatumBis.Date = datumende;

            // The ?. makes missing settings count as "not true", so a Krankmeldung without
            // settings starts with sending enabled. Every other title starts disabled until a
            // stroke is captured. The single & evaluates both sides, which is harmless here
            // because neither side can throw.
            if (lblUrlaubsantrag.Text.Equals(Deklarationen.Krankmeldung) & webapi.benutzerEinstellungen?.KrankFoto != true)
            {
                cmdSend.IsEnabled = true;
            }
            else
            {
                cmdSend.IsEnabled = false;
            }
            
            // The pad exists only for the two Urlaubsantrag titles; a Krankmeldung has no
            // signature, and its send state comes only from the rule above.
            svgPad.IsVisible = sTitel.Equals(Deklarationen.Urlaubsantrag) | sTitel.Equals(Deklarationen.UrlaubsantragStorno);

            // Krankmeldung mit Bild ?
            if (webapi.benutzerEinstellungen?.KrankFoto == true)
            {
                // These two controls are changed only when KrankFoto is true; otherwise they keep
                // the visibility set in the XAML.
                PhotoImage.IsVisible = sTitel.Equals(Deklarationen.Krankmeldung);
                CameraButton.IsVisible = sTitel.Equals(Deklarationen.Krankmeldung); 
            }

            // Anmarkung Button 
            if (sTitel.Equals(Deklarationen.Krankmeldung))
            {
                cmdSend.Text = Deklarationen.Krankmeldung + " abschicken";
            }

            // Camera Button 
            CameraButton.Clicked += CameraButton_Clicked;

        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".UrlaubPage", ex.Message, "", false);
        }
    }

    /// <summary>
    /// After clearing, the pad is empty while ImageStream still holds the last captured image, so
    /// sending is blocked until a new stroke replaces it.
    /// </summary>
    private void FreakySignaturePadView_Cleared(object sender, EventArgs e)
    {
        try
        {
            cmdSend.IsEnabled = false; // Deactivate Fab
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".FreakySignaturePadView_Cleared", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Captures the whole pad as a PNG after every completed stroke, so ImageStream always reflects
    /// the latest drawing. The button is enabled only after the capture has finished.
    /// </summary>
    private async void FreakySignaturePadView_StrokeCompleted(object sender, EventArgs e)
    {
        try
        {
            // Resetting first means a failed capture leaves Stream.Null rather than the previous
            // drawing, and the button keeps its earlier state.
            ImageStream = Stream.Null;
            ImageStream = await svgPad.GetImageStreamAsync(SignatureImageFormat.Png, false, true);
            cmdSend.IsEnabled = true; // Activate Fab            
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".FreakySignaturePadView_StrokeCompleted", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Returning true consumes the back press. That happens only on Android with ScanNFC set, where
    /// a quit prompt is queued and true is returned before the user answers. In every other case
    /// false lets the normal back navigation run. If an exception occurs, the press stays consumed.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        bool bBackButtonPressed = true;
        try
        {
            WebApi webapi = new WebApi();
            // Because & binds tighter than &&, the platform and ScanNFC tests run only after both
            // null checks have passed. This uses a fresh WebApi rather than the page's field.
            if (webapi != null && webapi.benutzerEinstellungen != null && Device.RuntimePlatform == "Android" & webapi.benutzerEinstellungen.ScanNFC == true)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    var answer = await DisplayAlert("GarraRio", "Möchten Sie GarraRio schließen?", "Ja", "Nein");
                    if (answer)
                    {
                        // Close the app
                        Application.Current?.Quit();
                    }
                });
            }
            else
            {
                bBackButtonPressed = false;
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".OnBackButtonPressed", ex.Message, "", false);
        }
        return bBackButtonPressed;
    }
    /// <summary>
    /// Updates only the title; regaining the connection does not reload the remaining leave or the
    /// reasons, which happens only in OnAppearing.
    /// </summary>
    void Connectivity_ConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        try
        {
            if (e.NetworkAccess == NetworkAccess.Internet)
            {
                Title = msTitle;
            }
            else
            {
                this.Title = msTitle + Deklarationen.GarraRio_Offline;
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".Connectivity_ConnectivityChanged", ex.Message, "", false);
        }
    }
    protected override void OnAppearing()
    {
        try
        {
            base.OnAppearing();
            // The handler updates the title's offline suffix while the page is shown; this sets
            // the initial state, and OnDisappearing removes the handler.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            // ResturlaubAnzeigen is async void and not awaited, so OnAppearing returns before the
            // web data arrives. It runs on every appearance, which is why it clears the picker
            // before adding items.
            if (base_.getInternet(true))
            {
                Title = msTitle;
                ResturlaubAnzeigen();
            }
            else
            {
                this.Title = msTitle + Deklarationen.GarraRio_Offline;
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".UrlaubPage", ex.Message, "", false);
        }
    }

    protected override void OnDisappearing()
    {
        try
        {
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".OnDisappearing", ex.Message, "", false);
        }
        base.OnDisappearing();
    }

    /// <summary>
    /// Two independent blocks, chosen by the current title, both fill cmbKrankGrund with "kein
    /// Grund" at index 0 followed by the non-empty configured texts in order. For example, if only
    /// urlgrund2 and urlgrund5 are set, the items are "kein Grund", urlgrund2, urlgrund5. If no
    /// leave reason is set, the picker is emptied and hidden, so SpeichernAsync later finds no
    /// selection.
    /// </summary>
    private async void ResturlaubAnzeigen()
    {
        try
        {
            // Urlaubsantrag mit Zusatz aus der Einstellungsmaske ?
            if (lblUrlaubsantrag.Text.Equals(Deklarationen.Urlaubsantrag) && webapi.benutzerEinstellungen.urlaubzusatz)
            {
                // Anzeige des Resturlaubs
                lblUrlans.IsVisible = true;
                txtUrlans.IsVisible = true;

                // Urlaubsgründe eintragen
                bool hasUrlGrund = false;
                // Without this clear, every reappearance of the page would append the same reasons
                // again.
                cmbKrankGrund.Items.Clear();
                cmbKrankGrund.Items.Add("kein Grund");
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.urlgrund1).Length > 0) { cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.urlgrund1)); hasUrlGrund = true; }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.urlgrund2).Length > 0) { cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.urlgrund2)); hasUrlGrund = true; }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.urlgrund3).Length > 0) { cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.urlgrund3)); hasUrlGrund = true; }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.urlgrund4).Length > 0) { cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.urlgrund4)); hasUrlGrund = true; }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.urlgrund5).Length > 0) { cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.urlgrund5)); hasUrlGrund = true; }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.urlgrund6).Length > 0) { cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.urlgrund6)); hasUrlGrund = true; }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.urlgrund7).Length > 0) { cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.urlgrund7)); hasUrlGrund = true; }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.urlgrund8).Length > 0) { cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.urlgrund8)); hasUrlGrund = true; }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.urlgrund9).Length > 0) { cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.urlgrund9)); hasUrlGrund = true; }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.urlgrund10).Length > 0) { cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.urlgrund10)); hasUrlGrund = true; }

                if (hasUrlGrund == true)
                {
                    lblKrankGrund.IsVisible = true;
                    cmbKrankGrund.IsVisible = true;
                }
                else
                {
                    cmbKrankGrund.Items.Clear();
                    lblKrankGrund.IsVisible = false;
                    cmbKrankGrund.IsVisible = false;
                }

                // Anzeige des verbleibenden Urlaubes 
                await webapi.DatenLesenArbeitnehmer(webapi.benutzerEinstellungen.Personalnummer, false, false);
                DB DB = new DB();
                // The record is looked up by company and personnel number; when no record is
                // found, or when it has no urlans value, the field is left blank instead of
                // showing " Tage".
                Arbeitnehmer? arbeitnehmer = DB.getArbeitnehmer(webapi.benutzerEinstellungen.Firma, webapi.benutzerEinstellungen.Personalnummer);
                if (arbeitnehmer != null)
                {
                    // Der UrlAns von der Wspdm-Api in das Display eintragen
                    if (base_.NullCut.String_(arbeitnehmer.urlans).Length > 0)
                    {
                        txtUrlans.Text = arbeitnehmer.urlans + " Tage";
                    }
                    else
                    {
                        txtUrlans.Text = "";
                    }
                }
                else
                {
                    txtUrlans.Text = "";
                }
            }

            // Krankmeldung mit Zusatz aus der Einstellungsmaske ?
            if (lblUrlaubsantrag.Text.Equals(Deklarationen.Krankmeldung) && webapi.benutzerEinstellungen.krankzusatz)
            {
                // Anzeige Krankmeldung
                lblKrankGrund.IsVisible = true;
                // Unlike the leave block, the picker is shown even if it contains only "kein
                // Grund", and the comment field is shown as well.
                cmbKrankGrund.IsVisible = true;
                txtKommentar.IsVisible = true;
                lblKommentar.IsVisible = true;

                cmbKrankGrund.Items.Clear();
                cmbKrankGrund.Items.Add("kein Grund");
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund1).Length > 0) { cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund1)); }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund2).Length > 0) { cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund2)); }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund3).Length > 0) { cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund3)); }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund4).Length > 0) { cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund4)); }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund5).Length > 0) { cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund5)); }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund6).Length > 0) { cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund6)); }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund7).Length > 0) { cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund7)); }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund8).Length > 0) { cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund8)); }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund9).Length > 0) { cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund9)); }
                if (base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund10).Length > 0) { cmbKrankGrund.Items.Add(base_.NullCut.String_(webapi.benutzerEinstellungen.krkgrund10)); }
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".UrlaubPage", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Resets the form after a successful send; it does not rebuild the picker items, it only
    /// selects index 0 ("kein Grund").
    /// </summary>
    private void EingabeLeeren()
    {
        try
        {
            svgPad.Clear();
            // Here a Krankmeldung re-enables sending only when KrankFoto is exactly false, and the
            // settings are read without a null check.
            if (lblUrlaubsantrag.Text.Equals(Deklarationen.Krankmeldung) & webapi.benutzerEinstellungen.KrankFoto == false)
            {
                cmdSend.IsEnabled = true;
            }
            else
            {
                cmdSend.IsEnabled = false;
            }
            txtKommentar.Text = "";
            cmbKrankGrund.SelectedIndex = 0;

            dpDatumVon.Date = DateTime.Now.Date;
            dpDatumBis.Date = DateTime.Now.Date;

            // After this, a send without a new stroke rewinds Stream.Null and attaches an empty
            // byte array.
            ImageStream = Stream.Null;
            PhotoImage.Source = null;
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".EingabeLeeren", ex.Message, "", false);
        }

    }

    private async void CameraButton_Clicked(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Toggles only the button; unlike FreakySignaturePadView_Cleared, it does not touch
    /// ImageStream.
    /// </summary>
    void onCleard(object sender, System.EventArgs e)
    {
        cmdSend.IsEnabled = false;
    }

    /// <summary>
    /// Enables sending without capturing an image, so a send enabled here uses whatever ImageStream
    /// held from the last capture.
    /// </summary>
    private void OnStrokeCompleted(object sender, System.EventArgs e)
    {
        cmdSend.IsEnabled = true;
    }
    private void OnDateBisSelected(object? sender, DateChangedEventArgs args)
    {
        // Passing true means a correction caused by changing the end date is also reported to the
        // user.
        DatumPrüfen(true);
    }
    private void OnDateVonSelected(object? sender, DateChangedEventArgs args)
    {
        // A later start date silently pulls the end date forward to match it.
        DatumPrüfen(false);
    }
    /// <summary>
    /// Returns true only when the document was sent; otherwise the form keeps its input.
    /// </summary>
    private async Task<bool> SpeichernAsync()
    {
        // bException collects failures from the two inner try blocks so that a single retry
        // message is shown at the end. bGesendet becomes true only after the transmission
        // succeeded and the form was cleared.
        bool bException = false;
        bool bGesendet = false;
        try
        {
            // Without a successful login, the user only gets a prompt and the method returns
            // false.
            if (webapi.benutzerEinstellungen != null && webapi.benutzerEinstellungen.AnmeldungErfolgreich)
            {
                string frage = "Möchten Sie den Urlaubsantrag abschicken";
                if (lblUrlaubsantrag.Text.Equals(Deklarationen.Krankmeldung))
                {
                    frage = "Möchten Sie die Krankmeldung abschicken";

                }
                var answer = await DisplayAlert(lblUrlaubsantrag.Text, frage, "Ja", "Nein");
                if (answer)
                {
                    DB DB = new DB();
                    string guid = base_.guid;
                    var anlage = DB.GetAnlage(guid);

                    anlage.guid = guid;
                    anlage.anhang = "Dokument";
                    anlage.angelegt_am = DateTime.Now;
                    anlage.angelegt_von = webapi.benutzerEinstellungen.Benutzername;
                    // The short date format follows the device culture, giving text such as
                    // "<title> vom <start> bis <end>".
                    anlage.anlage_bez = lblUrlaubsantrag.Text + " vom " + dpDatumVon.Date.Value.ToShortDateString() + " bis " + dpDatumBis.Date.Value.ToShortDateString();
                    anlage.datum_von = dpDatumVon.Date.Value;
                    anlage.datum_bis = dpDatumBis.Date.Value;
                    anlage.pnr = webapi.benutzerEinstellungen.Personalnummer;
                    anlage.fa = webapi.benutzerEinstellungen.Firma;
                    // For example, the title "Urlaubsantrag" gives "unterschrift_urlaubsantrag".
                    anlage.anlage_dat_name = ("unterschrift_" + lblUrlaubsantrag.Text).ToLower();
                    // SelectedItem is null when the picker was emptied or nothing was chosen;
                    // grund then keeps whatever GetAnlage returned.
                    if (cmbKrankGrund.SelectedItem != null) { anlage.grund = cmbKrankGrund.SelectedItem.ToString(); }
                    if (txtKommentar.Text != null) { anlage.bem = txtKommentar.Text; }
                    // The signature is attached only for titles that show the pad, matching the
                    // visibility rule in UrlaubPage_.
                    if (lblUrlaubsantrag.Text.Equals(Deklarationen.Krankmeldung) == false)
                    {
                        try
                        {
                            // This is null only before the first stroke; Stream.Null passes the
                            // check and yields zero bytes.
                            if (ImageStream != null)
                            {
                                // From the start: a send before may have read the stream to its end.
                                ImageStream.Position = 0;
                                anlage.anlage = ReadFully(ImageStream).ToArray();
                            }
                        }

                        catch (Exception e)
                        {
                            base_.LogError(msLog + ".SpeichernAsync1", e.Message, "", false);
                            bException = true;
                        }
                    }
                    // The record is stored locally before the transmission, and the transmit call
                    // receives no arguments; a failed send therefore still leaves the record
                    // written.
                    DB.setAnlage(anlage);

                    try
                    {
                        if (await webapi.DatenSchreibenUrlaubKrank())
                        {
                            await DisplayAlert(lblUrlaubsantrag.Text, lblUrlaubsantrag.Text + " wurde erfolgreich übertragen.", "OK");
                            EingabeLeeren();
                            bGesendet = true;
                        }
                        else
                        {
                            // On failure the input is kept and false is returned, so the page
                            // stays open for another try.
                            await DisplayAlert(lblUrlaubsantrag.Text, lblUrlaubsantrag.Text + " konnte nicht gesendet werden. Fehler: " + Deklarationen.FehlerSpeichernUrlKrank, "OK");
                        }
                    }
                    catch (Exception e)
                    {
                        base_.LogError(msLog + ".SpeichernAsync3", e.Message, "", false);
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
            base_.LogError(msLog + ".SpeichernAsync", ex.Message, "", false);
            // This catch covers the confirmation dialog, building the record and DB access; it
            // does not set bException, so only this message is shown.
            await DisplayAlert(lblUrlaubsantrag.Text, "Es ist ein Fehler beim Speichern aufgetreten!", "OK");
        }
        if (bException == true)
        {
            await DisplayAlert(lblUrlaubsantrag.Text, "Es ist ein Fehler beim Speichern aufgetreten! Bitte probieren Sie es noch einmal.", "OK");
        }
        return bGesendet;
    }
    /// <summary>
    /// Copies from the stream's current position to its end, which is why the caller rewinds first.
    /// If the copy fails, the bytes copied so far are still returned, because MemoryStream.ToArray
    /// also works after disposal.
    /// </summary>
    byte[] ReadFully(Stream input)
    {
        var output = new MemoryStream();
        try
        {
            using (output)
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".ReadFully", ex.Message, "", false);
        }
        return output.ToArray();
    }
    private async void OnSendButtonClicked(object sender, EventArgs args)
    {
        try
        {
            // Only a sent form is left; after "Nein" or a failed send it stays with its input for
            // another try. A form opened from the work plan leaves its stack first.
            if (await SpeichernAsync())
            {
                await Navigation.PopToRootAsync(false);
                // The absolute "//" route switches Shell to that tab after the modal or stacked
                // pages were popped without animation.
                await Shell.Current.GoToAsync("//Zeiterfassung");
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".OnSendButtonClicked", ex.Message, "", false);
        }
    }

    /// <summary>
    /// TimeSpan.Days truncates toward zero; with date-only values the difference is in whole days.
    /// For example, a start on the 10th and an end on the 8th gives -2, so the end becomes the
    /// 10th. The difference is then 0, so running the check again changes nothing.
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
                        // The alert is not awaited, so the correction is already applied while the
                        // message is still showing.
                        DisplayAlert("Bitte prüfen Sie das Bis-Datum", "Bis-Datum war kleiner als Von-Datum", "OK");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".DatumPrüfen", ex.Message, "", false);
        }
    }

    private void StackLayout_ChildRemoved(object sender, ElementEventArgs e)
    {

    }
}

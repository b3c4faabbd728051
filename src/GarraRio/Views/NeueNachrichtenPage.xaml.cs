/*
 * Drives a modal page that composes a new message, replies to a received one, or shows one of the
 * user's own messages read-only. OnAppearing creates the WebApi instance and uses Item.Guid and
 * Item.EigeneNachricht to pick the mode, setting field visibility, editability, sender and
 * recipient names. OnBilderClicked keeps a picked image in memory as an optional attachment.
 * Save_Clicked builds a Nachrichten record from the entered text, stores it and any attachment
 * through DB, and passes it to webApi.DatenSchreibenNachrichten. Save_Clicked relies on
 * OnAppearing having run first, because it dereferences webApi.
 */
using CaltaRo.Models;
using CaltaRo.Datenbank;
using System.ComponentModel;
using System.Diagnostics;
using CaltaRo.Services;


namespace GarraRio.Views
{
    [DesignTimeVisible(false)]
    public partial class NeueNachrichtenPage : ContentPage
    {
        /// <summary>
        /// Bound through BindingContext; a non-empty Guid marks an existing message, which switches
        /// OnAppearing and Save_Clicked into view or reply handling.
        /// </summary>
        public Item Item { get; set; }
        string msLog = "NewItemPage";
        string msTitle = "Neue Nachricht";
        /// <summary>
        /// Stays null until OnAppearing assigns it, so Save_Clicked depends on that call having
        /// happened first.
        /// </summary>
        WebApi? webApi;
        /// <summary>
        /// Bytes of the picked image; null means the message is saved without an attachment.
        /// </summary>
        byte[] mbAnlage;

        public NeueNachrichtenPage()
        {
            InitializeComponent();

            try
            {
                // Empty strings let the Length checks in OnAppearing and Save_Clicked run on a
                // fresh message without a null reference.
                Item = new Item
                {
                    Text = "",
                    Antwort = "",
                    Guid = "",
                    VonName = "",
                    AnName = "",
                    Kostenstelle = ""
                };
            }
            catch (Exception e)
            {
                base_.LogError(msLog + ".NeueNachrichtenPage", e.Message);
                Debug.WriteLine(e.Message);
            }
            // Lets the XAML bindings resolve Item through the page itself.
            BindingContext = this;
        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            try
            {
                Item.Text = base_.NullCut.String_(txtNachricht.Text);
                Item.Antwort = base_.NullCut.String_(txtAntwort.Text);
                // Sending is allowed for a new message that has text, or whenever reply text
                // exists. Example: Guid "abc", Text "Hi", Antwort "" makes both sides false, so
                // the user is asked to enter text.
                if ((Item.Text.Length > 0 & base_.NullCut.String_(Item.Guid).Length == 0) | Item.Antwort.Length > 0)
                {
                    // Both answers reach PopModalAsync below, so choosing "Nein" closes the page
                    // without saving anything.
                    if (await DisplayAlert("GarraRio", "Möchten Sie die Nachricht abschicken?", "Ja", "Nein"))
                    {
                        DB dataStore = new DB();
                        Nachrichten datensatz = new Nachrichten();
                        // The attachment record below reuses datensatz.Guid as guid_sys_message,
                        // which links the picture to this message.
                        datensatz.Guid = base_.guid;
                        datensatz.Kst = Item.Kostenstelle;
                        datensatz.Art = "MSG";  // Textnachricht
                        datensatz.Gelesen = "F";
                        datensatz.Status = Deklarationen.StatusNichtGesendet;
                        // A non-numeric Personalnummer makes int.Parse throw; the catch logs the
                        // error and the page stays open with nothing saved.
                        datensatz.Von_Pnr = int.Parse(webApi.benutzerEinstellungen.Personalnummer);
                        datensatz.Von_Fa = webApi.benutzerEinstellungen.Firma;
                        datensatz.Firma = webApi.benutzerEinstellungen.Firma;
                        datensatz.Personalnummer = "0";  // muss max für jeden sichtbar sein
                        datensatz.Geloescht = "F";
                        datensatz.Angelegt_von = webApi.benutzerEinstellungen.Benutzername;
                        datensatz.Angelegt_Am = DateTime.Now;
                        datensatz.Datum = DateTime.Now.Date;
                        datensatz.Datum_Von = DateTime.Now.Date;
                        datensatz.Datum_Bis = DateTime.Now.Date;
                        datensatz.Angelegt_Am = DateTime.Now;
                        datensatz.An_Name = txtNachrichtAn.Text;
                        datensatz.Von_Name = txtNachrichtVon.Text;

                        // A reply keeps the original Guid in Guid_Von and takes its text from the
                        // answer field rather than the read-only original.
                        if (base_.NullCut.String_(Item.Guid).Length > 0)
                        {
                            // Antwort auf Nachricht
                            datensatz.Guid_Von = Item.Guid;
                            datensatz.Bezeichnung = Item.Antwort;
                            datensatz.Bemerkung = Item.Antwort;
                        }
                        else
                        {
                            // Neue Nachricht
                            datensatz.Bezeichnung = Item.Text;
                            datensatz.Bemerkung = Item.Text;
                        }

                        // The message record is stored before its attachment, and both are stored
                        // before the record is handed to WebApi.
                        dataStore.setNachrichten(datensatz);                        
                        if (mbAnlage != null)
                            dataStore.setNachrichtenAnlage(new NachrichtenAnlage { guid = base_.guid, guid_sys_message = datensatz.Guid, daten = mbAnlage, fa = datensatz.Firma, pnr = webApi.benutzerEinstellungen.Personalnummer });
                        webApi.DatenSchreibenNachrichten(datensatz);
                        
                    }
                    await Navigation.PopModalAsync();
                }
                else
                {
                    await DisplayAlert("GarraRio", "Bitte geben Sie einen Text ein.", "OK");
                }
            }
            catch (Exception ex)
            {
                // Any failure in saving or sending ends up here; it is logged and the page is not
                // closed.
                base_.LogError(msLog + ".OnAppearing1", ex.Message);
                Debug.WriteLine(ex.Message);
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                string ansgabeName = "";
                string empfaengerName = "";
                string titleName = msTitle;
                // A new WebApi is created each time the page appears, so the user settings are
                // read afresh.
                webApi = new ();
                ansgabeName = webApi.benutzerEinstellungen.Personalnummer_Name;
                txtNachrichtVon.Text = webApi.benutzerEinstellungen.Personalnummer_Name;
                if (Item.Guid.Length > 0)
                {
                    // Nachricht oder Antwort
                    txtNachricht.IsReadOnly = true;
                    // For a received message, the reply fields are shown, Von shows the original
                    // sender if known, and An shows the current user's name.
                    if (Item.EigeneNachricht == false)
                    {
                        // Antwort auf eine Nachricht
                        txtAntwort.IsVisible = true;
                        GridAntwortText.IsVisible = true;
                        GridAntwortEdit.IsVisible = true;
                        empfaengerName = webApi.benutzerEinstellungen.Personalnummer_Name;
                        if (base_.NullCut.String_(Item.VonName).Length > 0)
                        {
                            ansgabeName = Item.VonName;
                        }
                    }
                    else
                    {
                        // Anzeige von eigener Nachricht
                        txtAntwort.IsVisible = false;
                        GridAntwortText.IsVisible = false;
                        GridAntwortEdit.IsVisible = false;
                        // A user's own message is view-only: sending and attaching are disabled.
                        titleName = "Nachricht";
                        cmdSenden.IsEnabled = false;
                        cmdAnhang.IsEnabled = false;
                        empfaengerName = webApi.benutzerEinstellungen.nachricht_namean;
                    }
                }
                else
                {
                    // Neue Nachricht versenden
                    txtAntwort.IsVisible = false;
                    GridAntwortText.IsVisible = false;
                    GridAntwortEdit.IsVisible = false;
                    empfaengerName = webApi.benutzerEinstellungen.nachricht_namean;
                }

                txtNachricht.Text=Item.Text;
                // These are assigned after the branches, so they override the value set before
                // them whenever the message comes from someone else.
                txtNachrichtVon.Text = ansgabeName;                
                txtNachrichtAn.Text = empfaengerName;

                // When getInternet does not return true, the offline marker is appended to the
                // title.
                if (base_.getInternet(true) == true)
                    Title = titleName;
                else
                    Title = titleName + Deklarationen.GarraRio_Offline;
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".OnAppearing1", ex.Message);
                Debug.WriteLine(ex.Message);
            }
        }
        async void OnBilderClicked(object sender, EventArgs args)
        {
            try
            {
                // The picker service is resolved from the MAUI service container; a null stream
                // leaves any earlier attachment unchanged.
                Stream stream = await Application.Current.MainPage.Handler.MauiContext.Services.GetService<IPhotoPickerService>().GetImageStreamAsync();
                if (stream != null)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        await stream.CopyToAsync(ms);
                        // Buffering into an array lets the attachment be saved later and the
                        // preview be rebuilt from it.
                        mbAnlage = ms.ToArray();
                    }
                    // The factory creates a new MemoryStream on each call, so the image can be
                    // loaded again without reusing a consumed stream.
                    imageAnlage.Source = ImageSource.FromStream(() => new MemoryStream(mbAnlage));
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".OnBilderClicked", ex.Message);
            }
        }
        async void Cancel_Clicked(object sender, EventArgs e)
        {
            // Closes without saving; any picked attachment is discarded along with the page.
            await Navigation.PopModalAsync();
        }
    }
}

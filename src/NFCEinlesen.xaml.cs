/*
 * Links an NFC card to an employee and stores the pairing. A serial arrives from the shared
 * nFCGarraRio scan event, from the iOS scan button or from the manual scan button. Choosing the
 * employee happens on the MCArbeitnehmer page, and the Arbeitnehmer and ArbeitnehmerVorZuName
 * setters accept the number and name. Serial, number and name live in static fields, so they
 * survive leaving for that page and are read back in OnAppearing. Saving writes a
 * NearFieldCommunication record to the local DB, then calls DatenSchreibenNFC and clears the form.
 */
using CaltaRo.Datenbank;
using CaltaRo.Models;
using CaltaRo.Services;
using System;
using CaltaRo.Views;

namespace CaltaRo
{
    public partial class NFCEinlesen : ContentPage
    {
        private WebApi webApi;
        /// <summary>
        /// Set to true just before opening MCArbeitnehmer and reset to false by each static setter
        /// below.
        /// </summary>
        private static bool mbMCANAufruf = false;


        /// <summary>
        /// Employee display name, shown as "für &lt;name&gt;" once a card has also been read.
        /// </summary>
        private static string msANBez = "";
        public static string Arbeitnehmer
        {
            get
            {
                return msAN;
            }
            set
            {
                msAN = value;
                mbMCANAufruf = false;
            }
        }
        public static string ArbeitnehmerVorZuName
        {
            get
            {
                return msANBez;
            }
            set
            {
                msANBez = value;
                mbMCANAufruf = false;
            }
        }

        /// <summary>
        /// Starts at -1, and EingabeLeeren does not reset it, unlike the other static values.
        /// </summary>
        private static int miGarraRio_Scan = -1;
        public static int GarraRio_Scan
        {
            get
            {
                return miGarraRio_Scan;
            }
            set
            {
                miGarraRio_Scan = value;
                mbMCANAufruf = false;
            }
        }
        private static string msAN = "";
        private bool mbNFC;
        private string msTitle = "GarraRio NFC-Arbeitnehmer-Zuordnen";
        private string msLog = "NFCEinlesen";
        /// <summary>
        /// Placeholder serial meaning "no card read". Comparisons against it decide whether saving
        /// and the description field are allowed.
        /// </summary>
        private static string msNFC000 = "00-00-00-00-00-00-00-00";
        private static string mSerialNumber = "";
        private static string mNFCLesegerät = "Bitte halten Sie die NFC-Karte an das Lesegerät!";
        private static string msANAuswahl = "Bitte clicken Sie hier um eine*n Arbeitnehmer*in auszuwählen.";
        public NFCEinlesen()
        {
            try
            {
                InitializeComponent();

                // Keeps the title's offline suffix current while the page exists.
                Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

                Title = msTitle;
                webApi = new WebApi();

                // This subscription lives as long as the shared nFCGarraRio object, which keeps
                // this page instance reachable.
                Models.Deklarationen.nFCGarraRio.StartNfCScan += onStartNfCScanAsync;

                // Clears the static serial and employee values too, so a new page instance starts
                // empty.
                EingabeLeeren();

                // Only iOS gets the extra button, which starts listening through
                // BeginListeningiOS.
                if (Device.RuntimePlatform == "iOS")
                {
                    cmdScaniOSNFC.IsVisible = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".NFCEinlesen", ex.Message, "", false);
            }
        }

        /// <summary>
        /// Resets both the static values and the controls. Hiding lblNFC also blocks
        /// OnNFCScanButtonClicked until another card is read.
        /// </summary>
        private void EingabeLeeren()
        {
            try
            {
                mSerialNumber = "";
                msANBez = "";
                msAN = "";
                cmdNFCScan.Text = mNFCLesegerät;
                lblNFC.Text = msNFC000;
                lblNFC.IsVisible = false;
                lblNFC_.IsVisible = false;
                lblNFC_AN.IsVisible = false;
                txtBez.IsVisible = false;
                txtBez.Text = "";
                lblNFC_AN.Text = "";
                cmdNFCSpeichern.IsVisible = false;
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".NFCEinlesen", ex.Message, "", false);
            }
        }
        private async void OnScanButtonClickedIOSNFC(object sender, EventArgs args)
        {
            await Models.Deklarationen.nFCGarraRio.BeginListeningiOS();
        }

        private void OnScanButtonClicked(object sender, EventArgs args)
        {
            try
            {
                // Only acts in NFC-read mode, which OnAppearing switches on. It then shows a fixed
                // serial the same way a real tag read does.
                if (Deklarationen.gbKstModusNFCLesen)
                {
                    mSerialNumber = "09-11-09-12-20-22-801234";
                    lblNFC.Text = mSerialNumber;
                    lblNFC.IsVisible = true;
                    lblNFC_.IsVisible = true;
                    lblNFC_AN.IsVisible = true;
                    cmdNFCScan.Text = msANAuswahl;
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".OnScanButtonClicked", ex.Message, "", false);
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Switches the shared mode flags so tag events are treated as card reads for this
                // page.
                CaltaRo.Models.Deklarationen.gbKstModus = false;
                CaltaRo.Models.Deklarationen.gbKstModusNFCLesen = true;

                // A serial kept from before the employee selection is shown again. Without one,
                // the form is cleared, and that also empties msANBez, so the block below is
                // skipped.
                if (mSerialNumber.Length > 0)
                {
                    lblNFC.Text = mSerialNumber;
                    lblNFC.IsVisible = true;
                    lblNFC_.IsVisible = true;
                    lblNFC_AN.IsVisible = true;
                    cmdNFCScan.Text = msANAuswahl;
                }
                else
                {
                    lblNFC.Text = msNFC000;
                    EingabeLeeren();
                }
                // Save and description only appear when both an employee name and a real serial
                // (not the placeholder) are present.
                if (msANBez.Length > 0)
                {
                    lblNFC_AN.Text = "für " + msANBez;
                    cmdNFCSpeichern.IsVisible = !lblNFC.Text.Equals(msNFC000);
                    txtBez.IsVisible = !lblNFC.Text.Equals(msNFC000);
                }



                // NFC is only started when the user settings allow it. mbNFC records whether
                // starting succeeded and later decides between toast and dialog.
                if (webApi.benutzerEinstellungen.ScanNFC)
                {
                    if (!Deklarationen.nFCGarraRio.NFC_StartenAsync())
                    {
                        mbNFC = false;
                    }
                    else
                    {
                        mbNFC = true;

                        if ((DeviceInfo.Platform == DevicePlatform.Android))
                        {
                            // On Android the NFC session is resumed on every appearance.
                            Deklarationen.gIMessage.CrossNFC_OnResume();
                            // The earlier subscription (the constructor's or a former appearance's)
                            // is removed first, so a tag read calls the handler once.
                            Deklarationen.nFCGarraRio.StartNfCScan -= onStartNfCScanAsync;
                            Deklarationen.nFCGarraRio.StartNfCScan += onStartNfCScanAsync;
                        }
                    }

                }
                else
                {
                    // If ScanNFC is off, mbNFC keeps its value from any earlier appearance, so
                    // this can still come out as a toast.
                    DisplayAlertToast("NFC nicht freigegeben", "Freigabe unter mobilen Einstellungen.");
                }


            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".OnAppearing", ex.Message, "", false);
            }
        }

        /// <summary>
        /// A toast while NFC is running, otherwise a modal dialog with the title. The method is
        /// async void, so callers continue without waiting for the dialog.
        /// </summary>
        private async void DisplayAlertToast(string title, string message)
        {
            try
            {
                if (NFCEingeschaltet())
                {
                    Deklarationen.gIMessage.LongAlert(message);
                }
                else
                {
                    await DisplayAlert(title, message, "OK");
                }
            }
            catch (Exception Ex)
            {
                base_.LogError(msLog + ".DisplayAlertToast", Ex.Message, "", false);
            }
        }
        private bool NFCEingeschaltet()
        {
            return mbNFC;
        }
        private async void OnNFCSpeichernButtonClicked(object sender, EventArgs args)
        {
            try
            {

                // Requires an employee number and a read serial. Otherwise the else branch
                // explains what is missing.
                if ((msAN.Length > 0) & (!lblNFC.Text.Equals(msNFC000)))
                {

                    bool answer = await DisplayAlert("Speichern?", "Möchten Sie den NFC-Eintrag speichern", "Ja", "Nein");
                    if (answer)
                    {
                        // The record is marked sync = false and not blocked. The company comes
                        // from this page's WebApi, while the user name comes from the shared
                        // Deklarationen.webApi.
                        DB db = new DB();
                        NearFieldCommunication nearFieldCommunication = new NearFieldCommunication();
                        nearFieldCommunication.fa = webApi.benutzerEinstellungen.Firma;
                        nearFieldCommunication.pnr = Convert.ToDouble(msAN);
                        nearFieldCommunication.nfc = lblNFC.Text;
                        // Creation and change timestamps are both set from the same DatumEuropa
                        // call pattern.
                        nearFieldCommunication.angelegt_am = base_.DatumEuropa();
                        nearFieldCommunication.angelegt_von = Deklarationen.webApi.benutzerEinstellungen.Benutzername;
                        nearFieldCommunication.bez = txtBez.Text;
                        nearFieldCommunication.kst_bez = msANBez;
                        nearFieldCommunication.gesperrt = false;
                        nearFieldCommunication.sync = false;
                        nearFieldCommunication.geaendert_am = base_.DatumEuropa();
                        nearFieldCommunication.geaendert_von = Deklarationen.webApi.benutzerEinstellungen.Benutzername;


                        // Local storage comes first, so the record is kept even if the following
                        // call throws, which only gets logged.
                        db.setNFC(nearFieldCommunication);


                        // The form is cleared only after DatenSchreibenNFC returns without an
                        // exception.
                        await webApi.DatenSchreibenNFC();
                        EingabeLeeren();
                    }

                }
                else
                {
                    // Both messages can appear one after the other: the first without an employee
                    // number, the second while the label still shows the placeholder (no card read).
                    if (msAN.Length == 0)
                    {

                        DisplayAlertToast("NFC-Lesen", "Bitte prüfen Sie die Arbeitnehmer*in - Nummer.");
                    }
                    if (lblNFC.Text.Equals(msNFC000))
                    {

                        DisplayAlertToast("NFC-Lesen", "Bitte prüfen Sie die NFC - Nummer.");
                    }
                }

            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".OnNFCSpeichernButtonClicked", ex.Message, "", false);
            }
        }

        /// <summary>
        /// The button's text changes to the employee prompt once a card is read. Only then does a
        /// tap open the employee list.
        /// </summary>
        private async void OnNFCScanButtonClicked(object sender, EventArgs args)
        {


            try
            {
                if (lblNFC.IsVisible)
                {
                    MCArbeitnehmer mCArbeitnehmer = null;
                    mCArbeitnehmer = new CaltaRo.Views.MCArbeitnehmer();
                    // Clears the employee password flag before the list opens.
                    CaltaRo.Models.Deklarationen.gbPasswortSchutzAN = false;
                    mbMCANAufruf = true;
                    await Navigation.PushAsync(mCArbeitnehmer, true);
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".OnNFCScanButtonClicked", ex.Message, "", false);
            }
        }
        /// <summary>
        /// Off by default. When true, every tag event writes two diagnostic log entries.
        /// </summary>
        private bool mbLog = false;

        /// <summary>
        /// Runs synchronously despite its name. It is attached to StartNfCScan in the constructor
        /// and again in OnAppearing.
        /// </summary>
        private void onStartNfCScanAsync()
        {
            try
            {
                if (mbLog)
                {
                    base_.LogError(msLog + ".onStartNfCScanAsync 1", "", "", false);
                    base_.LogError(msLog + ".onStartNfCScanAsync 2", Deklarationen.nFCGarraRio.serialNumber.ToUpper().Replace(":", "-"), "", false);
                }
                // Events outside NFC-read mode are ignored. The serial is upper-cased and colons
                // become dashes, e.g. "04:a1:b2" becomes "04-A1-B2", matching the placeholder's
                // format.
                if (Deklarationen.gbKstModusNFCLesen)
                {
                    mSerialNumber = Deklarationen.nFCGarraRio.serialNumber.ToUpper().Replace(":", "-");
                    lblNFC.Text = mSerialNumber;
                    lblNFC.IsVisible = true;
                    lblNFC_.IsVisible = true;
                    lblNFC_AN.IsVisible = true;
                    cmdNFCScan.Text = msANAuswahl;
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".onStartNfCScanAsync", ex.Message, "", false);
            }
        }

        /// <summary>
        /// Connectivity Changed
        /// </summary>
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            try
            {
                // Any state other than full internet access, including constrained access, adds
                // the offline suffix to the title.
                if (e.NetworkAccess == NetworkAccess.Internet)
                {
                    Title = msTitle;
                }
                else
                {
                    Title = msTitle + CaltaRo.Models.Deklarationen.GarraRio_Offline;
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".Connectivity_ConnectivityChanged", ex.Message, "", false);
            }
        }
    }
}

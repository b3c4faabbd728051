/*
 * Fills the Info page's display strings once, in the constructor, from the stored user settings.
 * The properties raise no change notification, so settings changed later do not reach the page.
 * Each step has its own try, so a failure leaves that value at its default and only writes to the
 * log. OpenWebCommand opens a given URL in the device browser.
 */
using System.Windows.Input;
using CaltaRo.Models;

namespace CaltaRo.ViewModels
{
    /// <summary>
    /// Daten der Info-Seite aus den gespeicherten Benutzereinstellungen.
    /// </summary>
    public class AboutViewModel
    {
        private readonly string msLog = "AboutViewModel";

        public string Title { get; set; } = "GarraRio Info";
        public string VERSION { get; set; } = "";
        public string MODUL { get; set; } = "";
        public string LETZTEANMELDUNG { get; set; } = "";
        /// <summary>
        /// Stays red unless stored settings exist and report a successful login.
        /// </summary>
        public Color ANMELDUNGERFOLGREICH { get; set; } = Colors.Red;
        /// <summary>
        /// This label is replaced with "Kostenstelle: " in cost-centre mode, and PNR then shows the
        /// cost centre instead of the employee.
        /// </summary>
        public string ARBEITNEHMER { get; set; } = "Arbeitnehmer: ";
        public string PNR { get; set; } = "";
        public string IMEI { get; set; } = "";
        public string BENUTZER { get; set; } = "";
        public string FIRMA { get; set; } = "";
        public string VERSIONWEBSERVICE { get; set; } = "";
        public string URI { get; set; } = "";
        public ICommand OpenWebCommand { get; }

        public AboutViewModel()
        {
            // A failing or malformed URL is only logged; the command never throws to the page.
            OpenWebCommand = new Command<string>(async (sUrl) =>
            {
                try
                {
                    await Browser.Default.OpenAsync(sUrl);
                }
                catch (Exception ex)
                {
                    Services.base_.LogError(msLog + ".OpenWebCommand", ex.Message);
                }
            });

            try
            {
                // If the version cannot be read, VERSION stays "".
                VERSION = AppInfo.VersionString;
            }
            catch (Exception ex)
            {
                Services.base_.LogError(msLog + ".VERSION", ex.Message);
            }

            try
            {
                // If no settings are stored (null), every field below keeps its default, including
                // the red login colour.
                BenutzerEinstellungen ben = new Services.WebApi().benutzerEinstellungen;
                if (ben != null)
                {
                    MODUL = ben.Modul == Deklarationen.ModulGarraRioKstModus ? Deklarationen.Kostenstellen_Modus : "GarraRio";
                    // default(DateTime) means no successful login was ever recorded, so
                    // LETZTEANMELDUNG stays "".
                    if (ben.AnmeldungErfolgreichdatum != default)
                    {
                        LETZTEANMELDUNG = ben.AnmeldungErfolgreichdatum.ToString("dd.MM.yyyy HH:mm");
                    }
                    ANMELDUNGERFOLGREICH = ben.AnmeldungErfolgreich ? Colors.Green : Colors.Red;
                    if (ben.Modul == Deklarationen.ModulGarraRioKstModus)
                    {
                        // Im Kostenstellen-Modus ist das Gerät einer Kostenstelle zugeordnet.
                        ARBEITNEHMER = "Kostenstelle: ";
                        PNR = ben.KstModusKostenstelle;
                    }
                    else
                    {
                        // Trim removes the joining space when the name is empty, for example
                        // number 1234 and no name give "1234". Both empty give "".
                        PNR = (Services.base_.NullCut.String_(ben.Personalnummer) + " " + Services.base_.NullCut.String_(ben.Personalnummer_Name)).Trim();
                    }
                    IMEI = ben.IMEI;
                    BENUTZER = ben.Benutzername;
                    FIRMA = ben.Firma;
                    VERSIONWEBSERVICE = ben.VersionWebService;
                    URI = ben.UriOhnrAnmeldung();
                }
            }
            catch (Exception ex)
            {
                // An exception here stops the remaining assignments, so later fields keep their
                // defaults.
                Services.base_.LogError(msLog + ".AboutViewModel", ex.Message);
            }
        }
    }
}

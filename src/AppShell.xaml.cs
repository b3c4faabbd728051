#if ANDROID
using Android;
#endif
using CaltaRo.Models;
using CaltaRo.Services;
namespace CaltaRo
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();

            if (Deklarationen.webApi == null)
            {
                Deklarationen.webApi = new CaltaRo.Services.WebApi();
            }

            if (Deklarationen.webApi.benutzerEinstellungen == null)
            {
                Deklarationen.webApi.DatenLesenBenutzer();
            }

            if (Deklarationen.webApi.benutzerEinstellungen != null)
            {
                if (Deklarationen.webApi.benutzerEinstellungen.Modul.Equals(Deklarationen.ModulGarraRioKstModus))
                {
                    mnuKostKostenstellenmodus.IsVisible = true;
                    mnuNFCEinlesen.IsVisible = true;
                }

                if (Deklarationen.webApi.benutzerEinstellungen.Modul.Equals(Deklarationen.ModulGarraRio))
                {                    
                    mnuZeitArbeitsplan.IsVisible = true;
                    mnuZeitKrankmeldung.IsVisible = true;
                    mnuZeitUrlaubsantrag.IsVisible = true;                                        
                    mnuZeitZeiterfassung.IsVisible = true;
                }
            }
            else
            {
                mnuKostKostenstellenmodus.IsVisible = false;
                mnuNFCEinlesen.IsVisible = false;
                mnuZeitArbeitsplan.IsVisible = false;
                mnuZeitKrankmeldung.IsVisible = false;
                mnuZeitUrlaubsantrag.IsVisible = false;                
                mnuZeitZeiterfassung.IsVisible = false;
            }
        }
    }
}

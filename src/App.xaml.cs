#if ANDROID
using Android;
#endif
using CaltaRo.Models;
using CaltaRo.Services;
using System.Runtime.CompilerServices;

namespace CaltaRo
{
    public partial class App : Application
    {    
        public App()
        {
            InitializeComponent();
            MainPage = new AppShell();            
        }

        //Anwendung wird gestartet
        protected override void OnStart()
        {
            Deklarationen.AppStart = false;
            Deklarationen.Sleep = false;
        }

        //Wird aufgerufen, wenn die App aus OnSleep() hervorkommt        
        protected override void OnResume()
        {
            try
            {  
                Deklarationen.Sleep = false;
                Deklarationen.FehlerUhrzeit24h = false;
                Deklarationen.gsFehlerUhrzeit24hBemerkung = "";
                Deklarationen.AppStart = false;

                if (Deklarationen.nFCGarraRio != null)
                {
                    Deklarationen.nFCGarraRio.NfcIsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                //Fehlermeldung ausgeben
                base_.LogError("OnResume", ex.Message, "", false);
            } 
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);            
        }

        //Wenn die App in den 'SLEEP'-Modus versetzt wird.       
        protected override void OnSleep()
        {
            try
            {
                Deklarationen.AppStart = false;
                Deklarationen.Sleep = true;                

                if (Deklarationen.nFCGarraRio != null)
                {
                    Deklarationen.nFCGarraRio.NfcIsEnabled = false;
                }
                
                //Bestätigungsablauf muss beendet werden...            
                base_.CancellationRequested(); //Bestätigung wird abgelehnt
            }
            catch (Exception ex)
            {
                //Fehlermeldung ausgeben
                base_.LogError("OnSleep", ex.Message, "", false);
            }
        }
    }
}

/*
 * Groups Android versions of app-wide service interfaces as nested classes. MessageAndroid handles
 * toasts, NFC resume, a token-reset flag, shared context values and an error log. The other
 * classes verify host names, end the process and report the OS version. The context values and the
 * log live in static fields of the outer class, so every MessageAndroid object reads and writes
 * the same values, and they last until the process ends.
 */
using Android.OS;
using Android.Widget;
using Javax.Net.Ssl;
using CaltaRo.Services;
using System.Text;


namespace CaltaRo.Platforms.Android
{
    /// <summary>
    /// The Android IHTTPClientHandlerCreationService.
    /// </summary>
    internal class IHTTPClientHandlerCreationService
    {
        public static bool mbResetToken = false;
        public static string msFirma = "";
        public static string msJahr = "";
        public static string msKostenstelle = "";
        public static string msArbeitsschein = "";
        public static string msPosition = "";
        public static string msZeit_QR_Code = "";

        public static global::Android.App.Activity mactivity = null;

        /// <summary>
        /// Static and never cleared here, so the log grows with every ErrorLogSchreiben call for
        /// the life of the process.
        /// </summary>
        private static StringBuilder msbFehler = new StringBuilder();



        public class MessageAndroid : IMessage
        {
            public void LongAlert(string message)
            {

                Toast.MakeText(global::Android.App.Application.Context, message, ToastLength.Long).Show();
            }

            public void ShortAlert(string message)
            {
                Toast.MakeText(global::Android.App.Application.Context, message, ToastLength.Short).Show();
            }
            public void CrossNFC_OnResume()
            {
                Plugin.NFC.CrossNFC.OnResume();
            }
            public void ResetToken(bool bToken)
            {
                mbResetToken = bToken;
            }
            public string getFirma()
            {
                return msFirma;
            }
            public void setFirma(string sFa)
            {
                msFirma = sFa;
            }
            public string getArbeitsschein()
            {
                return msArbeitsschein;
            }
            public void setArbeitsschein(string sArbeitsschein)
            {
                msArbeitsschein = sArbeitsschein;
            }
            public string getPosition()
            {
                return msPosition;
            }
            public void setPosition(string sPosition)
            {
                msPosition = sPosition;
            }
            public string getZeit_QR_Code()
            {
                return msZeit_QR_Code;
            }
            public void setZeit_QR_Code(string sZeit_QR_Code)
            {
                msZeit_QR_Code = sZeit_QR_Code;
            }
            public string getJahr()
            {
                return msJahr;
            }
            public void setJahr(string sJahr)
            {
                msJahr = sJahr;
            }
            public string getKostenstelle()
            {
                return msKostenstelle;
            }
            public void setKostenstelle(string sKostenstelle)
            {
                msKostenstelle = sKostenstelle;
            }
            public void AufrufProTeam(string sFa, int iJahr, int iKostenstelle, int iArbeitsschein, int iPosition, string sDatum)
            {


                MainActivity.AufrufProTeam(sFa, iJahr, iKostenstelle, iArbeitsschein, iPosition, sDatum);


            }
            /// <summary>
            /// Static, so Android code can log without a MessageAndroid object. Each entry starts
            /// with a line break: after one call with "X", the log reads a newline followed by
            /// "Android:    X".
            /// </summary>
            public static void ErrorLogSchreiben(string sFehler)
            {
                try
                {
                    msbFehler.Append(System.Environment.NewLine + "Android:    " + sFehler);
                }
                catch
                {

                }
            }
            public string getLesenAndroidErrorLog()
            {
                // Returns the whole log as one string; it is empty until the first entry.
                return msbFehler.ToString();
            }

        }



        internal class IgnoreSSLHostnameVerifier : Java.Lang.Object, IHostnameVerifier
        {
            /// <summary>
            /// Captured once in the static constructor, so every instance uses the same default
            /// verifier.
            /// </summary>
            private static readonly IHostnameVerifier mPlatformVerifier;

            static IgnoreSSLHostnameVerifier()
            {
                mPlatformVerifier = HttpsURLConnection.DefaultHostnameVerifier;
            }

            public bool Verify(string hostname, ISSLSession session)
            {
                // Delegates to the platform's default verifier, so a host name that does not match
                // the certificate is rejected just as it would be without this class.
                return mPlatformVerifier.Verify(hostname, session); // Prüfung über den Standard-Verifier der Plattform
            }
        }


        public class CloseApplicationAndroid : ICloseApplication
        {
            public void closeApplication()
            {
                // Kills the app's own process by its id at once, so nothing after this call runs
                // in the process.
                global::Android.OS.Process.KillProcess(global::Android.OS.Process.MyPid());
            }

        }
        public class VersionService : ISdk
        {

            public string Version()
            {
                string result = "Android ";
                try
                {
                    // Example: a device on Android 13 gives "Android 13"; if reading the release
                    // fails, the error text is appended instead.
                    result += Build.VERSION.Release;
                }
                catch (Exception ex)
                {
                    result += " Fehler Version: " + ex.Message;
                }
                return result;
            }
        }



    }
}

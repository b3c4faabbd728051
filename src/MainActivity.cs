/*
 * Launcher activity that hooks the NFC plugin into the activity lifecycle, asks for notification
 * permission and creates the notification channel. It copies job extras from launching intents
 * into static fields on IHTTPClientHandlerCreationService. Intents arrive in OnCreate or, for an
 * instance already on top, in OnNewIntent, which also stores a NavigationID in Preferences and
 * passes the intent to the NFC plugin. OnCreate stores the activity in a static context wrapper so
 * the static AufrufProTeam can start another app; that call therefore depends on OnCreate having
 * run.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using Plugin.NFC;
using CaltaRo.Platforms.Android;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Text;

namespace CaltaRo
{
    /// <summary>
    /// SingleTop sends a new intent for the running top instance to OnNewIntent instead of creating
    /// another activity. The listed configuration changes, such as rotation, do not recreate the
    /// activity, so OnCreate does not run again for them. The two filters let NDEF tags and RUN
    /// intents with this MIME type open the activity.
    /// </summary>
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
    [IntentFilter(
        actions: new string[] { "android.nfc.action.NDEF_DISCOVERED" },
        Categories = new[] { Intent.CategoryDefault },
        DataMimeType = "application/de.obvelix_software.garrario_ext")]
    [IntentFilter(
        actions: new string[] { "android.intent.action.RUN" },
        Categories = new[] { Intent.CategoryDefault },
        DataMimeType = "application/de.obvelix_software.garrario_ext")]
    public class MainActivity : MauiAppCompatActivity
    {
        // CreateNotificationChannel registers the channel under this ID. On Android 8 and later,
        // notifications must name the same ID to appear on this channel.
        internal static readonly string Channel_ID = "TestChannel";
        internal static readonly int NotificationID = 101;
        private static string msdeProTeam = "de.obvelix.proteammobile.proteammobile";
        // Assigned in OnCreate and read by the static AufrufProTeam, which has no activity
        // instance of its own.
        static private ContextWrapper contextwrapper { get; set; }
        protected override async void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            // OnResume and OnNewIntent below pass events to the plugin after this call.
            Plugin.NFC.CrossNFC.Init(this);

            base.OnCreate(savedInstanceState);

            contextwrapper = this;

            // The request runs asynchronously with request code 1. Its result is not handled here,
            // so setup continues whether or not the user grants it.
            if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.PostNotifications) != Android.Content.PM.Permission.Granted)
            {
                AndroidX.Core.App.ActivityCompat.RequestPermissions(this, new[] { Android.Manifest.Permission.PostNotifications }, 1);
            }

            CreateNotificationChannel();

            if (this.Intent != null)
            {
                // The shared values change only if all five extras are present. If any is missing,
                // the values from an earlier launch remain.
                if (this.Intent.HasExtra("fa") && this.Intent.HasExtra("jahr") && this.Intent.HasExtra("as") && this.Intent.HasExtra("kostenstelle") && this.Intent.HasExtra("pos"))
                {
                    IHTTPClientHandlerCreationService.msFirma = this.Intent.GetStringExtra("fa");
                    IHTTPClientHandlerCreationService.msJahr = this.Intent.GetStringExtra("jahr");
                    IHTTPClientHandlerCreationService.msArbeitsschein = this.Intent.GetStringExtra("as");
                    IHTTPClientHandlerCreationService.msKostenstelle = this.Intent.GetStringExtra("kostenstelle");
                    IHTTPClientHandlerCreationService.msPosition = this.Intent.GetStringExtra("pos");
                }
            }

            // Every creation overwrites this static reference, so after a recreation it points to
            // the newest activity.
            IHTTPClientHandlerCreationService.mactivity = this;
        }

        protected override void OnResume()
        {
            base.OnResume();
            Plugin.NFC.CrossNFC.OnResume();
        }

        protected override void OnNewIntent(Android.Content.Intent intent)
        {
            base.OnNewIntent(intent);
            try
            {
                // The NavigationID extra is stored; it replaces any earlier value so the newest
                // notification target wins.
                if (intent.Extras != null)
                    foreach (var key in intent.Extras.KeySet())
                        if (key == "NavigationID")
                        {
                            var _navigationid = intent.Extras.GetString(key);
                            if (Microsoft.Maui.Storage.Preferences.ContainsKey("NavigationID"))
                                Microsoft.Maui.Storage.Preferences.Remove("NavigationID");
                            Microsoft.Maui.Storage.Preferences.Set("NavigationID", _navigationid);
                        }
                // A new launch by the other app while this one runs brings its job extras here;
                // they replace the shared job values as in OnCreate.
                if (intent.HasExtra("fa") && intent.HasExtra("jahr") && intent.HasExtra("as") && intent.HasExtra("kostenstelle") && intent.HasExtra("pos"))
                {
                    IHTTPClientHandlerCreationService.msFirma = intent.GetStringExtra("fa");
                    IHTTPClientHandlerCreationService.msJahr = intent.GetStringExtra("jahr");
                    IHTTPClientHandlerCreationService.msArbeitsschein = intent.GetStringExtra("as");
                    IHTTPClientHandlerCreationService.msKostenstelle = intent.GetStringExtra("kostenstelle");
                    IHTTPClientHandlerCreationService.msPosition = intent.GetStringExtra("pos");
                }
                // Runs after the extras are handled, so NDEF_DISCOVERED intents delivered to the
                // running activity still reach the NFC plugin.
                Plugin.NFC.CrossNFC.OnNewIntent(intent);
            }
            catch (Exception)
            {

            }
        }

        // Builds a RUN intent whose MIME type must match a filter declared by the receiving app.
        // Numbers are sent as strings under the keys "jahr", "asnr" and "pos". If starting fails,
        // for example because no app handles the type, the exception message is shown in a long
        // Toast.
        public static void AufrufProTeam(string sFa, int iJahr, int iKostenstelle, int iArbeitsschein, int iPosition, string sDatum)
        {
            try
            {
                Android.Net.Uri uri = Android.Net.Uri.Parse("application/" + msdeProTeam);
                Intent intent = new Intent("android.intent.action.RUN");
                intent.SetType("application/" + msdeProTeam);
                intent.PutExtra("fa", sFa);
                intent.PutExtra("jahr", iJahr.ToString());
                intent.PutExtra("datum", sDatum);
                intent.PutExtra("asnr", iArbeitsschein.ToString());
                intent.PutExtra("pos", iPosition.ToString());

                contextwrapper.StartActivity(intent);
            }
            catch(Exception ex)
            {
                Android.Widget.Toast.MakeText(contextwrapper, ex.Message, Android.Widget.ToastLength.Long).Show();
            }
        }

        private void CreateNotificationChannel()
        {
            // Notification channels exist only from API 26. On older versions this does nothing.
            if (OperatingSystem.IsOSPlatformVersionAtLeast("android", 26))
            {
                var channel = new NotificationChannel(Channel_ID,
                                                      "Test Notification Channel",
                                                      NotificationImportance.Default);
                var notificationManager = (NotificationManager)this.GetSystemService(Android.Content.Context.NotificationService);
                // Android ignores a repeat creation of an existing channel with the same values,
                // so calling this on every OnCreate is harmless.
                notificationManager.CreateNotificationChannel(channel);
            }
        }
    }
}

/*
 * Shows the user's messages and date-range entries in a list, grouped under month headings, and
 * keeps them current. Each time the page appears it creates a WebApi client and starts a server
 * sync that reloads the list from the local DB when it succeeds. It also starts a five-second
 * timer that reloads only when Deklarationen.TimerNachrichtenNeu is set.
 * Deklarationen.SleepNachrichten links appearing and disappearing: true keeps the timer running,
 * false lets it stop on its next tick. Pull-to-refresh runs the same sync, and the title gets an
 * offline suffix whenever there is no internet access.
 */
using CaltaRo.Datenbank;
using CaltaRo.Models;
using CaltaRo.Services;
using System.Collections.ObjectModel;

namespace CaltaRo
{
    public partial class NachrichtenPage : ContentPage
    {
        public ObservableCollection<string> Items { get; set; }

        /// <summary>
        /// Base page title, shown alone when online and with Deklarationen.GarraRio_Offline
        /// appended when offline.
        /// </summary>
        private string msTitle = "GarraRio Nachrichten";
        private ObservableCollection<Models.ZeiterfassungArbeitsplan> mlza = new ObservableCollection<Models.ZeiterfassungArbeitsplan>();

        /// <summary>
        /// Prefix for log entries; each handler appends its own name, e.g.
        /// "Nachrichten.DatenLesen".
        /// </summary>
        private static string msLog = "Nachrichten";

        /// <summary>
        /// Replaced on every OnAppearing and null until the page first appears, which is why
        /// OnBackButtonPressed checks it.
        /// </summary>
        WebApi webApi = null;
        /// <summary>
        /// Created on the first appearance and reused afterwards.
        /// </summary>
        DB mdb = null;

        public NachrichtenPage()
        {
            InitializeComponent();

            // The initial title reflects the connection state at construction; later changes
            // arrive through Connectivity_ConnectivityChanged.
            if (base_.getInternet(true))
            {
                Title = msTitle;
            }
            else
            {
                Title = msTitle + Deklarationen.GarraRio_Offline;
            }

            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }


        /// <summary>
        /// Only NetworkAccess.Internet counts as online; any lesser access level gets the offline
        /// suffix.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
        {
            try
            {
                if (e.NetworkAccess == NetworkAccess.Internet)
                {
                    Title = msTitle;
                }
                else
                {
                    Title = msTitle + Deklarationen.GarraRio_Offline;
                }
            }
            catch (Exception ex)
            {
                base_.LogError(msLog + ".Connectivity_ConnectivityChanged", ex.Message);
            }
        }

        /// <summary>
        /// Returning true consumes the back press; false lets navigation go back as usual. On
        /// Android with NFC scanning enabled the press is always consumed and the user is asked
        /// whether to quit instead. If anything throws, bReturn stays true and the press is
        /// consumed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            bool bReturn = true;
            try
            {
                if (webApi != null && webApi.benutzerEinstellungen != null && DeviceInfo.Platform == DevicePlatform.Android && webApi.benutzerEinstellungen.ScanNFC == true)
                {
                    // The dialog is shown after this method has already returned true, so the
                    // answer cannot change the return value; only "Ja" quits.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        if (await DisplayAlert("GarraRio", "Möchten Sie GarraRio schließen?", "Ja", "Nein"))
                        {
                            if (Application.Current != null)
                            {
                                Application.Current.Quit();
                            }
                        }
                    });
                }
                else
                {
                    bReturn = false;
                }

            }
            catch (Exception ex)
            {
                CaltaRo.Services.base_.LogError(msLog + ".OnBackButtonPressed", ex.Message);
            }

            return bReturn;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                webApi = new Services.WebApi();
                if (mdb == null)
                {
                    mdb = new Datenbank.DB();
                }
            }
            catch (Exception ex)
            {
                Services.base_.LogError(msLog + ".OnAppearing1", ex.Message);
            }

            try
            {

                // Set before the timer starts; OnDisappearing clears it, and that is what makes
                // the timer stop.
                Deklarationen.SleepNachrichten = true;

                // Not awaited: the sync runs on while the timer is set up, and its exceptions are
                // caught inside DatenSyncAsync.
                DatenSyncAsync();

                // A timer of an earlier appearance still waiting for its next tick is stopped, so
                // only one runs.
                mTimer?.Stop();
                var timer = Dispatcher.CreateTimer();
                mTimer = timer;

                timer.Interval = TimeSpan.FromSeconds(5);
                // Each tick queues a conditional reload and then checks the flag, so after the
                // page disappears the next tick still queues one read before stopping the timer.
                timer.Tick += (s, e) =>
                {
                    MainThread.BeginInvokeOnMainThread(() => DatenLesen(false));

                    if (Deklarationen.SleepNachrichten == false)
                    {
                        timer.Stop();
                    }
                };

                timer.Start();

                // Removing before adding keeps exactly one subscription however often the page
                // appears.
                MyListView.Refreshing -= MyListView_Refreshing;
                MyListView.Refreshing += MyListView_Refreshing;
            }
            catch (Exception e)
            {
                base_.LogError(msLog + ".OnAppearing2", e.Message);
            }
        }


        /// <summary>
        /// True while a pull-to-refresh sync is running, so repeated Refreshing events start no
        /// second sync.
        /// </summary>
        bool mbRefreshing = false;
        /// <summary>
        /// Timer of the latest appearance, kept so the next appearance can stop it.
        /// </summary>
        IDispatcherTimer mTimer = null;

        private void MyListView_Refreshing(object? sender, EventArgs e)
        {
            try
            {
                if (mbRefreshing == false)
                {
                    mbRefreshing = true;
                    DatenSyncAsync();
                }
            }
            catch (Exception ex)
            {
                CaltaRo.Services.base_.LogError(msLog + ".MyListView_Refreshing", ex.Message);
            }
        }


        /// <summary>
        /// Calls DatenLesen with bSync true, which reloads regardless of TimerNachrichtenNeu.
        /// </summary>
        async Task DatenSyncAsync()
        {
            try
            {
                // The list is reloaded only when the sync reports success. The refresh spinner is
                // stopped and mbRefreshing cleared in every case, so a later pull-to-refresh syncs
                // again.
                if (await webApi.DatenLesenAsyncNachrichtenDatum())
                {
                    DatenLesen(true);
                }
                MyListView.EndRefresh();

                mbRefreshing = false;
            }
            catch (Exception ex)
            {
                CaltaRo.Services.base_.LogError(msLog + ".DatenSyncAsync", ex.Message);
                MyListView.EndRefresh();
                mbRefreshing = false;
            }
        }


        async void NeueNachricht_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Opens the compose page modally in its own NavigationPage without setting Item,
                // unlike EvetClicked, which fills Item from the selection.
                await Navigation.PushModalAsync(new NavigationPage(new GarraRio.Views.NeueNachrichtenPage()));
            }
            catch (Exception ex)
            {
                CaltaRo.Services.base_.LogError(msLog + ".NeueNachricht_Clicked", ex.Message);
            }
        }

        /// <summary>
        /// Only the flag is cleared here; the timer stops itself on its next tick.
        /// </summary>
        protected override void OnDisappearing()
        {

            try
            {
                Deklarationen.SleepNachrichten = false;
            }
            catch (Exception ex)
            {
                CaltaRo.Services.base_.LogError(msLog + ".OnDisappearing", ex.Message);
            }
            base.OnDisappearing();
        }

        /// <summary>
        /// Rebuilds the list when bSync forces it or Deklarationen.TimerNachrichtenNeu is set, and
        /// clears that flag on every call that does not throw. Returns true even when nothing was
        /// read or an error was logged.
        /// </summary>
        private bool DatenLesen(bool bSync)
        {
            try
            {
                if (bSync || Deklarationen.TimerNachrichtenNeu == true)
                {

                    mlza.Clear();

                    string whereStr = "";

                    // Entries for the user's company with an empty filter and a default date.
                    // Months are compared only between neighbours, so the headings follow the
                    // order the DB returns.
                    var listData = mdb.getNachrichten(webApi.benutzerEinstellungen.Firma, whereStr, new DateTime(), false);

                    // -1 matches no month, so the first item always gets a heading.
                    int monat = -1;

                    int i = 0;

                    foreach (var item in listData)
                    {
                        // Example: items dated 3 Jan, 20 Jan, 2 Feb get monatvisible true, false,
                        // true, with month names in the current culture on the first and third.
                        if (item.Datum_Von.Month != monat)
                        {
                            item.monat = item.Datum_Von.ToString("MMMM");
                            monat = item.Datum_Von.Month;
                            item.monatvisible = true;
                        }
                        else
                        {
                            item.monatvisible = false;
                        }

                        // MSG items show a creation time and a sender or recipient instead of a
                        // date range.
                        if (item.Art.Equals("MSG"))
                        {
                            item.Nachricht = false;
                            item.PushNachricht = true;

                            // Personalnummer "0" marks a message the user sent, as EvetClicked
                            // passes it as EigeneNachricht. Such a message shows the recipient and
                            // is red until Gelesen is "T", then CornflowerBlue. Received messages
                            // are always blue and show the sender.
                            if (item.Personalnummer.Equals("0"))
                            {
                                if (item.Gelesen.Equals("T"))
                                {
                                    item.ColorBackground = Colors.CornflowerBlue;
                                }
                                else
                                {
                                    item.ColorBackground = Colors.Red;
                                }
                                item.Datum_Bis_ = "an " + item.An_Name;
                            }
                            else
                            {
                                item.ColorBackground = Colors.Blue;
                                item.Datum_Bis_ = "von " + item.Von_Name;
                            }

                            item.Datum_Von_ = "Zeit: " + item.Angelegt_Am.ToShortTimeString();
                            item.Bemerkung = item.Bemerkung;
                        }
                        else
                        {
                            // Other kinds show a from–to date range, with dates only and no time.
                            item.bindestrich = "-";
                            item.Datum_Von_ = item.Datum_Von.Date.ToShortDateString();
                            item.Datum_Bis_ = item.Datum_Bis.Date.ToShortDateString();
                        }

                        // Row shading alternates white and light gray per item across the whole
                        // list, regardless of month headings.
                        if (i == 0)
                        {
                            item.ColorBackgroundTag = Colors.White;
                            i = 1;
                        }
                        else
                        {
                            item.ColorBackgroundTag = Colors.LightGray;
                            i = 0;
                        }
                    }

                    // Assigning the list replaces whatever was shown before.
                    MyListView.ItemsSource = listData;

                    // The title is re-evaluated on each reload with the same online check as the
                    // constructor.
                    if (CaltaRo.Services.base_.getInternet(true))
                    {
                        Title = msTitle;
                    }
                    else
                    {
                        Title = msTitle + Deklarationen.GarraRio_Offline;
                    }
                }

                Deklarationen.TimerNachrichtenNeu = false;
            }
            catch (Exception ex)
            {
                CaltaRo.Services.base_.LogError(msLog + ".DatenLesen", ex.Message);
            }
            return true;
        }


        public void OnUrlaubStornieren(object sender, EventArgs e)
        {
        }


        public void OnUrlaubBeantragen(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Only MSG items open the message page, prefilled with Guid, text, sender name and whether
        /// it is the user's own. Any exception here, including one from a null selection, is
        /// dropped without logging.
        /// </summary>
        async void EvetClicked(object s, SelectedItemChangedEventArgs e)
        {
            try
            {
                if ((e.SelectedItem as Nachrichten).Art.Equals("MSG"))
                {
                    Nachrichten n = e.SelectedItem as Nachrichten;
                    await Navigation.PushModalAsync(new NavigationPage(new GarraRio.Views.NeueNachrichtenPage { Item = { Guid = n.Guid, Text = n.Bemerkung, VonName = n.Von_Name, EigeneNachricht = n.Personalnummer.Equals("0") } }));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

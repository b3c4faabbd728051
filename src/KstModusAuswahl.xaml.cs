/*
 * A page that shows one worker's open time-tracking record for a cost center, lets the worker stop
 * it, and lets them start and end up to five breaks. The constructor stores the identifiers.
 * OnAppearing loads the record from the local database and rebuilds the break state with
 * DatenLesenPause. It also starts a one-second timer for the elapsed work time and, if a break is
 * open, a second timer for the break time. The scan button runs OnScanButtonClicked, then
 * ZeitSetzen, then ZeitSetzenAsync, which saves the record locally and, when online, through the
 * web API. The break state is shared between the record's pause_beginn fields, the mdatePauseEnde
 * fields and the mbPause flags, and slots 0 and 1 always move together. In NFC mode, confirmation
 * dialogs are skipped and messages appear as long alerts instead of dialogs.
 */
using Maui.FreakyControls;
using CaltaRo.Models;
using CaltaRo.Datenbank;
using CaltaRo.Services;
using System.Globalization;

namespace CaltaRo;

public partial class KstModusAuswahl : ContentPage
{
    /// <summary>
    /// Prefix for every error log entry written by this page, followed by the method name.
    /// </summary>
    static string msLog = "KstModusAuswahl";
    /// <summary>
    /// Scan-button caption for a running work session that has no open break; StartStop and
    /// DatenLesenPause switch between this and msScanPauseEnde.
    /// </summary>
    static string msScanEnde = "Stop";
    /// <summary>
    /// Scan-button caption while a break is open; StartStop shows it together with cmdScanPause
    /// instead of cmdScanOff.
    /// </summary>
    static string msScanPauseEnde = "Pause beenden";

    /// <summary>
    /// The record being edited, loaded in OnAppearing; the break and save methods read it without a
    /// null check, so they rely on OnAppearing having found one.
    /// </summary>
    Zeiterfassung mZeiterfassung { get; set; }
    string msTitle = "GarraRio";
    /// <summary>
    /// Caption removed from lblPauseStart.Text in OnScanButtonClicked, so that only a real break
    /// start time counts as "break shown".
    /// </summary>
    string msPauseStart = "Pause";
    string msPnr { get; set; }
    /// <summary>
    /// Text of lblEndeText while the work timer runs; AktualisierenZeit and PauseBeendenStarten
    /// only act when the label holds exactly this value.
    /// </summary>
    string msScanDauer = "Dauer";
    string msFa = "";
    string msRev = "";
    /// <summary>
    /// End of break slot 0. The default DateTime means "not ended", and every comparison in this
    /// page against new DateTime() relies on that meaning.
    /// </summary>
    DateTime mdatePauseEnde { get; set; }
    /// <summary>
    /// End of break slot 1. Starting the first break fills pause_beginn and pause_beginn1 together,
    /// and ending it fills this field and mdatePauseEnde together.
    /// </summary>
    DateTime mdatePauseEnde1 { get; set; }
    DateTime mdatePauseEnde2 { get; set; }
    DateTime mdatePauseEnde3 { get; set; }
    DateTime mdatePauseEnde4 { get; set; }
    DateTime mdatePauseEnde5 { get; set; }
    /// <summary>
    /// Keeps the work-duration timer created in OnAppearing alive; once it is false, that timer
    /// stops on its next tick.
    /// </summary>
    bool mbTScanTimer = false;
    /// <summary>
    /// Running-break flags for slots 1 to 5, where index i is true while slot i's break is open.
    /// Index 0 is read but not written in this page; EingabeLeeren resets the array.
    /// </summary>
    bool[] mbPause = new bool[6];
    /// <summary>
    /// NFC mode: confirmations are answered yes automatically, and messages go to
    /// Deklarationen.gIMessage.LongAlert instead of DisplayAlert.
    /// </summary>
    bool mbNFC { get; set; }
    int miKst = 0;
    DB mdb = new DB();
    string msScanStart = "Start";
    /// <summary>
    /// Makes sure OnTimedEventPause_ creates at most one break timer per appearance; OnDisappearing
    /// clears it.
    /// </summary>
    bool mbPauseTimerStart = false;
    /// <summary>
    /// Re-entry guard for OnScanButtonClicked while it awaits the confirmation dialog.
    /// </summary>
    bool mbOnScanButtonClicked = false;
    /// <summary>
    /// Computed once, when the page is created. It is parsed back with Convert.ToDateTime for the
    /// record lookup and sent to the web API, so a page kept open past midnight keeps the earlier
    /// date.
    /// </summary>
    string msAktDatum = base_.DatumEuropa().ToShortDateString();

    public KstModusAuswahl(string sFa, string pnr, string pnr_name, string sBenutzername, int kst, string rev, bool NFC)
    {
        // The XAML controls must exist before the labels below are set.
        InitializeComponent();
        try 
        {
            msFa = sFa;
            miKst = kst;
            msPnr = pnr;
            msRev = rev;
            mbNFC = NFC;

            txtNameKst.Text = pnr_name;
            txtNameRevier.Text = "";
            // The district label is cleared and hidden in every case; only the worker's name is
            // shown.
            txtNameRevier.IsVisible = false;
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".KstModusAuswahl", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Refreshes lblEnde once a second with the time elapsed since lblStart, for as long as
    /// lblEndeText still reads msScanDauer.
    /// </summary>
    void AktualisierenZeit()
    {
        try
        {
            // & evaluates both sides, so an empty lblStart still makes Equals run; a null label
            // text would throw and be logged.
            if (lblStart.Text.Length > 0 & lblEndeText.Text.Equals(msScanDauer))
            { 
                // Convert.ToDateTime on a time-only string such as "22:30" yields that time on the
                // current date.
                DateTime dateStart = Convert.ToDateTime(lblStart.Text);
                var diff = base_.DatumEuropa() - dateStart; // Zeit Differenz aus heute und Startzeit
                if (diff.TotalMinutes < 0)
                {
                    // A start time later than now is taken as yesterday. For example, start
                    // "22:30" at 01:15 gives −21:15, and moving the start back a day gives 02:45.
                    dateStart = dateStart.AddDays(-1);
                    diff = base_.DatumEuropa() - dateStart;
                }
                string timeDauer = "";
                // The hours part appears only from one hour on. 2h45m0s becomes "02:45:00", and
                // 12m5s becomes "12:05".
                if (diff.TotalHours >= 1)
                {
                    timeDauer = diff.Hours.ToString("00") + ":";
                }
                timeDauer = timeDauer + diff.Minutes.ToString("00") + ":" + diff.Seconds.ToString("00");
                lblEnde.Text = timeDauer;
                lblEndeText.Text = msScanDauer;
                lblEndeText.IsVisible = true;
            }
        }
        catch (Exception ex) 
        { 
            base_.LogError(msLog + ".AktualisierenZeit", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Adds the offline suffix to the page title whenever the network access is anything other than
    /// full internet.
    /// </summary>
    private void Connectivity_ConnectivityChanged(object sender, Microsoft.Maui.Networking.ConnectivityChangedEventArgs e)
    {
        try
        {
            if (e.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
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
            base_.LogError(msLog + ".Connectivity_ConnectivityChanged", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Gives the hour offset added to today's midnight to form the lower time bound for the record
    /// lookup in OnAppearing.
    /// </summary>
    int StundenMinus()
    {
        int iStd = -24;
        try
        {
            // Only a setting from 10 to 24 is used. For example, at 14:00 with setting 12 the
            // offset is +2, giving 02:00 today; at 08:00 with setting 20 it is −12, giving 12:00
            // yesterday.
            if (Deklarationen.webApi.benutzerEinstellungen.ZeitBeendenAuto >= 10 & Deklarationen.webApi.benutzerEinstellungen.ZeitBeendenAuto <= 24)
            {
                // Any other setting, or an exception while reading it, leaves −24, which means
                // midnight of the previous day.
                iStd = base_.DatumEuropa().Hour - Deklarationen.webApi.benutzerEinstellungen.ZeitBeendenAuto;
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".StundenMinus", ex.Message, "", false);
        }
        return iStd;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            // Loads the first matching record for the order, cost center and worker, starting from
            // msAktDatum plus StundenMinus. With no match, no timer starts and the page only sets
            // its title.
            mZeiterfassung = mdb.getZeiterfassung(msFa, miKst, msPnr, Convert.ToDateTime(msAktDatum).AddHours(StundenMinus()), false, Deklarationen.KostenstellenModus, false, true, true, false, false).FirstOrDefault();
            if (mZeiterfassung != null)
            {
                lblStart.Text = mZeiterfassung.beginn;

                // DatenLesenPause returns true whenever not all six break durations are filled.
                // OnTimedEventPause_ then decides on its own whether a break is actually open.
                if (DatenLesenPause())
                {
                    OnTimedEventPause_();
                }

                // Each appearance creates a new timer. The flag set here is what stops it, once
                // OnDisappearing clears it.
                mbTScanTimer = true;
                var timer = Dispatcher.CreateTimer();
                timer.Interval = TimeSpan.FromSeconds(1.0);
                timer.Tick += (s, e) =>
                {
                    // The label update is queued on the main thread; the stop check runs on the
                    // tick itself, so one last update can still run after the flag is cleared.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        AktualisierenZeit();
                    });
                    if (!mbTScanTimer)
                    {
                        timer.Stop();
                    }
                };
                timer.Start();
            }

            // The title is set once from the current connectivity state;
            // Connectivity_ConnectivityChanged updates it when the state changes.
            if (base_.getInternet(true))
            {
                Title = msTitle;
            }
            else
            {
                Title = msTitle + Deklarationen.GarraRio_Offline;
            }

            // The last known GPS position is fetched in the background. Failures are logged here,
            // apart from the outer catch.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await base_.GetLastKnownLocationAsync_(); // GPS holen
                }
                catch (Exception ex)
                {
                    base_.LogError(msLog + ".OnAppearing 2", ex.Message, "", false);
                }
            });
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".OnAppearing", ex.Message, "", false);
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        try
        {
            // The duration and break timers stop on their next tick; OnAppearing starts them again.
            mbTScanTimer = false;
            // Clearing this shared flag also stops any other timer elsewhere that checks it.
            Deklarationen.gbAlleTimerAus = false;
            // Lets the next OnAppearing start a new break timer.
            mbPauseTimerStart = false;
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".OnDisappearing", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Rebuilds the break state from the loaded record. It finds the open break, computes the end
    /// time of finished breaks, and sets labels and buttons to match. It returns false only when
    /// all breaks are taken (or on an exception before the flag is set); otherwise it returns true.
    /// </summary>
    bool DatenLesenPause()
    {
        bool bPause = false;
        try
        {
            // With all six duration strings filled, no further break can be started, so the break
            // button is hidden.
            if (AllePausenGenommen())
            {
                cmdPause.IsVisible = false;
                return false;
            }

            bPause = true;
            int iPausenZaehler = 0;
            DateTime dPauseBeginn = new DateTime();
            string sPause = "";
            string sMsgText = "";
            // Slots are checked in ascending order, and each open slot overwrites dPauseBeginn, so
            // the highest open slot decides what is shown.
            for (int i = 1; i <= 5; i++)
            {
                switch (i)
                {
                    case 1:
                        // Slot 1 also covers slot 0, because both are started together. A duration
                        // missing in either one counts as open, and in that case sPause may still
                        // hold slot 0's duration.
                        if ((mZeiterfassung.pause_beginn != new DateTime() | mZeiterfassung.pause_beginn1 != new DateTime()) & (mZeiterfassung.pause.Length == 0 | mZeiterfassung.pause1.Length == 0))  // Pause 1 gestartet
                        {
                            dPauseBeginn = mZeiterfassung.pause_beginn;
                            sPause = mZeiterfassung.pause;
                            iPausenZaehler = i;
                            mbPause[i] = true;
                            lblPauseStartText.Text = "1. Pause";
                        }
                        else if (mZeiterfassung.pause_beginn1 != new DateTime())
                        {
                            sMsgText = "2. Pause";
                        }
                        if (mZeiterfassung.pause.Length > 0)
                        {
                            // A stored duration is minutes from the break start. For example,
                            // start 12:00 and "30" give an end of 12:30.
                            mdatePauseEnde = mZeiterfassung.pause_beginn.AddMinutes(base_.NullCut.Double_(mZeiterfassung.pause));
                        }
                        if (mZeiterfassung.pause1.Length > 0)
                        {
                            mdatePauseEnde1 = mZeiterfassung.pause_beginn1.AddMinutes(base_.NullCut.Double_(mZeiterfassung.pause1));
                        }

                        break;
                    case 2:
                        if (mZeiterfassung.pause_beginn2 != new DateTime() & mZeiterfassung.pause2.Length == 0)  // Pause 2 gestartet
                        {
                            dPauseBeginn = mZeiterfassung.pause_beginn2;
                            sPause = mZeiterfassung.pause2;
                            iPausenZaehler = i;
                            mbPause[i] = true;
                            lblPauseStartText.Text = "2. Pause";
                        }
                        else if (mZeiterfassung.pause_beginn2 != new DateTime())
                        {
                            sMsgText = "3. Pause";
                        }
                        if (mZeiterfassung.pause2.Length > 0)
                        {
                            mdatePauseEnde2 = mZeiterfassung.pause_beginn2.AddMinutes(base_.NullCut.Double_(mZeiterfassung.pause2));
                        }
                        break;
                    case 3:
                        if (mZeiterfassung.pause_beginn3 != new DateTime() & mZeiterfassung.pause3.Length == 0)  // Pause 3 gestartet
                        {
                            dPauseBeginn = mZeiterfassung.pause_beginn3;
                            sPause = mZeiterfassung.pause3;
                            iPausenZaehler = i;
                            mbPause[i] = true;
                            lblPauseStartText.Text = "3. Pause";
                        }
                        else if (mZeiterfassung.pause_beginn3 != new DateTime())
                        {
                            sMsgText = "4. Pause";
                        }
                        if (mZeiterfassung.pause3.Length > 0)
                        {
                            mdatePauseEnde3 = mZeiterfassung.pause_beginn3.AddMinutes(base_.NullCut.Double_(mZeiterfassung.pause3));
                        }
                        break;
                    case 4:
                        if (mZeiterfassung.pause_beginn4 != new DateTime() & mZeiterfassung.pause4.Length == 0)  // Pause 4 gestartet
                        {
                            dPauseBeginn = mZeiterfassung.pause_beginn4;
                            sPause = mZeiterfassung.pause4;
                            iPausenZaehler = i;
                            mbPause[i] = true;
                            lblPauseStartText.Text = "4. Pause";
                        }
                        else if (mZeiterfassung.pause_beginn4 != new DateTime())
                        {
                            sMsgText = "5. Pause";
                        }
                        if (mZeiterfassung.pause4.Length > 0)
                        {
                            mdatePauseEnde4 = mZeiterfassung.pause_beginn4.AddMinutes(base_.NullCut.Double_(mZeiterfassung.pause4));
                        }
                        break;
                    case 5:
                        if (mZeiterfassung.pause_beginn5 != new DateTime() & mZeiterfassung.pause5.Length == 0)  // Pause 5 gestartet
                        {
                            dPauseBeginn = mZeiterfassung.pause_beginn5;
                            sPause = mZeiterfassung.pause5;
                            iPausenZaehler = i;
                            mbPause[i] = true;
                            lblPauseStartText.Text = "Pause";
                        }
                        if (mZeiterfassung.pause5.Length > 0)
                        {
                            mdatePauseEnde5 = mZeiterfassung.pause_beginn5.AddMinutes(base_.NullCut.Double_(mZeiterfassung.pause5));
                        }
                        break;
                }
            }
            // The default DateTime here means that no slot is open.
            if (dPauseBeginn != new DateTime())
            {
                double dPause = 0;
                bool bDauerVorhanden = false;
                if (sPause.Length > 0)
                {
                    CultureInfo ci = CultureInfo.CurrentCulture;
                    // The stored duration uses a dot as its decimal separator. English cultures
                    // parse it directly; for others the dot becomes a comma, so "7.5" is read as
                    // 7,5.
                    if (ci.Name.Equals("en-US") | ci.Name.Equals("en-GB"))
                    {
                        dPause = Convert.ToDouble(sPause);
                    }
                    else
                    {
                        dPause = Convert.ToDouble(sPause.Replace(".", ","));
                    }
                    bDauerVorhanden = true;
                }

                lblPauseDauer.IsVisible = true;
                lblPauseDauerText.IsVisible = true;

                cmdScanPause.IsVisible = true;
                cmdScanOff.IsVisible = false;
                // With a stored duration, the fixed length is shown. Without one, the break is
                // still running, so the elapsed time is shown and the scan caption becomes "Pause
                // beenden".
                if (dPause > 0 | bDauerVorhanden)
                {
                    // Minutes are rounded to whole minutes. For example, 75 gives 1h15m, so sDauer
                    // is "15:00" and becomes "01:15:00".
                    TimeSpan dauer = new(0, Convert.ToInt32(dPause), 0);
                    string sDauer = dauer.Minutes.ToString("00") + ":" + dauer.Seconds.ToString("00");
                    if (dauer.Hours > 0)
                    {
                        sDauer = dauer.Hours.ToString("00") + ":" + sDauer;
                    }
                    lblPauseDauer.Text = sDauer;
                    // Records the computed end in the end field of the slot that was found.
                    switch (iPausenZaehler)
                    {
                        case 0:
                            mdatePauseEnde = dPauseBeginn.AddMinutes(dPause);
                            break;
                        case 1:
                            mdatePauseEnde1 = dPauseBeginn.AddMinutes(dPause);
                            break;
                        case 2:
                            mdatePauseEnde2 = dPauseBeginn.AddMinutes(dPause);
                            break;
                        case 3:
                            mdatePauseEnde3 = dPauseBeginn.AddMinutes(dPause);
                            break;
                        case 4:
                            mdatePauseEnde4 = dPauseBeginn.AddMinutes(dPause);
                            break;
                        case 5:
                            mdatePauseEnde5 = dPauseBeginn.AddMinutes(dPause);
                            break;
                    }
                    lblScan.Text = msScanEnde;
                }
                else
                {
                    lblPauseDauer.Text = PauseZeitSetzen(dPauseBeginn);
                    lblScan.Text = msScanPauseEnde;
                }
                lblPauseStart.Text = dPauseBeginn.Hour.ToString("00") + ":" + dPauseBeginn.Minute.ToString("00");
                lblPauseStart.IsVisible = true;
                lblPauseStartText.IsVisible = true;

                // Shows the break start and hides the break button, so a second break cannot be
                // started while one is open.
                PauseSetzen(dPauseBeginn);
            }
            else
            {
                // No break is open, so only the label of the next break is shown. It stays empty
                // when no break has finished.
                lblPauseStartText_.Text = sMsgText;
                lblPauseStartText_.IsVisible = true;
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".DatenLesenPause", ex.Message, "", false);
        }
        return bPause;
    }

    /// <summary>
    /// Handles the stop-work button. It ends an open break through PauseBeendetOK, asks for
    /// confirmation unless NFC mode is on, and then closes the record with ZeitSetzen.
    /// </summary>
    private async void OnScanButtonClicked(object sender, EventArgs args)
    {
        try
        {
            if (!mbOnScanButtonClicked)
            {
                mbOnScanButtonClicked = true;
                // The first argument tells whether a break time is shown. The end is the current
                // local time as "H:M" without padding (for example "9:5") while the timer runs,
                // otherwise lblEnde.
                if (ZeitspanneOK(lblPauseStart.Text.Replace(msPauseStart, "").Length > 0, lblStart.Text, lblEndeText.Text.Equals(msScanDauer) ? DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString() : lblEnde.Text))
                {
                    try
                    {
                        // If a break is still open, this call starts the end-break flow instead
                        // and returns false, so the work time is not closed in the same click.
                        if (PauseBeendetOK(true))
                        {
                            bool bJa = false;
                            if (mbNFC)
                            {
                                bJa = true;
                            }
                            else
                            {
                                bJa = await DisplayAlert("Beenden", "Möchten sie die Arbeitszeit beenden?", "Ja", "Nein");
                            }

                            if (bJa)
                            {
                                ZeitSetzen();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        base_.LogError(msLog + ".OnScanButtonClicked", ex.Message, "", false);
                        mbOnScanButtonClicked = false;
                    }
                }
            }
            // Clears the guard on every path once the dialog and ZeitSetzen have been started;
            // ZeitSetzen itself runs on without being awaited.
            mbOnScanButtonClicked = false;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Toggles the break: PauseBeendenStarten decides from mbPause whether to start or end one.
    /// </summary>
    private void OnPauseButtonClicked(object sender, EventArgs args)
    {
        try
        {
            PauseBeendenStarten();
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".OnPauseButtonClicked", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Closes the work time. It sets the end labels, saves the record through ZeitSetzenAsync with
    /// iAuto 0, and then clears the page and navigates back.
    /// </summary>
    private async void ZeitSetzen(bool bScanQRCodeKstBeendenFalscheKSt = false)
    {
        try 
        {
            if (ZeitspanneOK(false, lblStart.Text, lblEndeText.Text.Equals(msScanDauer) ? DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString() : lblEnde.Text))
            { 
                // Shows the start caption; StartStop(true) then hides the stop button unless a
                // break is still flagged.
                lblScan.Text = msScanStart;
                StartStop(true);
                if (bScanQRCodeKstBeendenFalscheKSt)
                {
                    // With the flag set, the label shows one minute earlier. For example, 10:00 is
                    // shown as "09:59".
                    DateTime dateEnde = DateTime.Now.AddMinutes(-1);
                    lblEnde.Text = dateEnde.Hour.ToString("00") + ":" + dateEnde.Minute.ToString("00");
                }
                else
                {
                    lblEnde.Text = DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00");
                }
                lblEndeText.IsVisible = true;
                lblEndeText.Text = "Stop";

                // This check blocks the save while a break is open; it shows a message instead of
                // ending the break.
                if (PauseBeendetOK(false))
                {
                    // Only the record's guid is taken from the record here; the company and
                    // personnel number come from the user settings.
                    await ZeitSetzenAsync(0, Deklarationen.webApi.benutzerEinstellungen.Firma, base_.NullCut.Double_(Deklarationen.webApi.benutzerEinstellungen.Personalnummer), miKst, mZeiterfassung.guid, false, msRev, bScanQRCodeKstBeendenFalscheKSt);
                    EingabeLeeren();
                }
            }
        }
        catch (Exception ex) 
        { 
            base_.LogError(msLog + ".ZeitSetzen", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Resets every label, break field and flag so the page state is empty, then pops the page. It
    /// runs after a successful stop.
    /// </summary>
    private async void EingabeLeeren()
    {
        try
        {
            miKst = 0;
            msRev = "";
            txtNameRevier.Text = "";
            lblStart.Text = "";
            lblStartText.IsVisible = false;
            lblEnde.Text = "";
            lblEndeText.IsVisible   = false;
            lblEndeText.Text = msScanDauer;
            lblPauseDauer.Text = "";
            lblPauseDauerText.IsVisible = false;
            lblPauseStart.Text = "";
            mdatePauseEnde = new();
            mdatePauseEnde1 = new();
            mdatePauseEnde2 = new();
            mdatePauseEnde3 = new();
            mdatePauseEnde4 = new();
            mdatePauseEnde5 = new();
            // A new array resets all break flags at once.
            mbPause = new bool[6]; // alle Pausen auf false setzen
            cmdPause.IsVisible = false;
            lblScan.Text = msScanStart;
            // lblScan now reads msScanStart, so StartStop hides the stop button and does not show
            // the break button.
            StartStop(true);

            lblPauseStart.IsVisible = false;
            lblPauseStartText.IsVisible = false;

            indi.IsRunning = false;
            indi.IsEnabled = false;
            indi.IsVisible = true;

            await Navigation.PopAsync(true);
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".EingabeLeeren", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Writes the work end, break durations and location into mZeiterfassung, then saves it. With
    /// Pause true only the break fields change; iAuto 0 sets the end, 1 the start and 2 the end
    /// against the clock. The shown callers ignore the returned value.
    /// </summary>
    private async Task<bool> ZeitSetzenAsync(int iAuto, string fa, double pnr, int kst, string guid, bool Pause, string rev, bool bScanQRCodeKstBeendenFalscheKSt = false)
    {
        try 
        {
            if (mZeiterfassung != null)
            {
                // A cost center of 0 or less means none is selected, and the user is asked to
                // enter one.
                if (kst > 0)
                {
                    bool bZeitFehlt = false;
                    // The record can only be changed while its start or end is still empty or
                    // "00:00"; a record with both set counts as already scanned.
                    if (mZeiterfassung == null || (mZeiterfassung.beginn.Length == 0 | mZeiterfassung.ende.Length == 0 | mZeiterfassung.beginn.Equals("00:00") | mZeiterfassung.ende.Equals("00:00"))) // Zeit noch nicht gesetzt?
                    {
                        DateTime dateEnde = base_.DatumEuropa();
                        if (!ZeitspanneOK(Pause, mZeiterfassung.beginn, dateEnde.Hour.ToString("00") + ":" + dateEnde.Minute.ToString("00")))
                        {
                            return true;
                        }
                        // The record is marked unsynced before any change, so a failure part-way
                        // through leaves it pending.
                        if (mZeiterfassung != null) mZeiterfassung.sync = false;
                        if (mZeiterfassung != null)
                        {
                            string dateStringHeute;
                            if (!Pause)
                            {
                                if (iAuto == 0)
                                {
                                    if (mZeiterfassung.beginn.Length > 0)
                                    {
                                        lblStart.Text = mZeiterfassung.beginn;
                                        lblStartText.IsVisible = true;
                                    }

                                    // The end is stored as zero-padded "HH:mm" taken from
                                    // base_.DatumEuropa, together with the end location.
                                    mZeiterfassung.ende = dateEnde.Hour.ToString("00") + ":" + dateEnde.Minute.ToString("00");
                                    LocationEndeSetzen(mZeiterfassung);
                                    lblEnde.Text = mZeiterfassung.ende;
                                    lblEndeText.IsVisible = true;
                                    lblEndeText.Text = "Stop";
                                }
                                if (iAuto == 1)
                                {
                                    dateStringHeute = base_.DatumEuropa().ToShortDateString();
                                    // A start time is accepted only when the hour part of the time
                                    // since midnight is 12 or less. For example, 12:59 passes, and
                                    // 13:00 sets bZeitFehlt and shows a message.
                                    if (dateEnde >= Convert.ToDateTime(dateStringHeute) & dateEnde.Subtract(Convert.ToDateTime(dateStringHeute)).Hours <= 12)
                                    {
                                        mZeiterfassung.beginn = dateEnde.Hour.ToString("00") + ":" + dateEnde.Minute.ToString("00");
                                        lblStart.Text = mZeiterfassung.beginn;
                                        lblStartText.IsVisible = true;
                                    }
                                    else
                                    {
                                        if (mbNFC)
                                        {
                                            Deklarationen.gIMessage.LongAlert("Die Endzeit ist kleiner als die Beginnzeit.");
                                        }
                                        else
                                        {
                                            await DisplayAlert("Zeit", "Die Endzeit ist kleiner als die Beginnzeit.", "OK");
                                        }
                                        bZeitFehlt = true;
                                    }
                                }
                                if (iAuto == 2)
                                {
                                    lblEnde.Text = base_.DatumEuropa().ToShortTimeString();
                                    if (dateEnde <= Convert.ToDateTime(lblEnde.Text) & Convert.ToDateTime(lblEnde.Text).Subtract(dateEnde).Hours <= 12)
                                    {
                                        mZeiterfassung.ende = dateEnde.Hour.ToString("00") + ":" + dateEnde.Minute.ToString("00");
                                        LocationEndeSetzen(mZeiterfassung);
                                        lblEnde.Text = mZeiterfassung.ende;
                                    }
                                    else
                                    {
                                        if (mbNFC)
                                        {
                                            Deklarationen.gIMessage.LongAlert("Die Endzeit ist kleiner als die Beginnzeit.");
                                        }
                                        else
                                        {
                                            await DisplayAlert("Zeit", "Die Endzeit ist kleiner als die Beginnzeit.", "OK");
                                        }
                                        bZeitFehlt = true;
                                    }
                                }
                            }
                            // For each slot that has both a start and an end, the duration is
                            // stored as whole minutes with the fraction cut off. For example,
                            // 12:00:00 to 12:29:50 gives "29".
                            if (mZeiterfassung.pause_beginn != new DateTime())
                            {
                                if (mdatePauseEnde != new DateTime())
                                {
                                    mZeiterfassung.pause = ((int)(mdatePauseEnde - mZeiterfassung.pause_beginn).TotalMinutes).ToString();
                                }
                            }

                            if (mZeiterfassung.pause_beginn1 != new DateTime())
                            {
                                if (mdatePauseEnde1 != new DateTime())
                                {
                                    mZeiterfassung.pause1 = ((int)(mdatePauseEnde1 - mZeiterfassung.pause_beginn1).TotalMinutes).ToString();
                                }
                            }

                            if (mZeiterfassung.pause_beginn2 != new DateTime())
                            {
                                if (mdatePauseEnde2 != new DateTime())
                                {
                                    mZeiterfassung.pause2 = ((int)(mdatePauseEnde2 - mZeiterfassung.pause_beginn2).TotalMinutes).ToString();
                                }
                            }

                            if (mZeiterfassung.pause_beginn3 != new DateTime())
                            {
                                if (mdatePauseEnde3 != new DateTime())
                                {
                                    mZeiterfassung.pause3 = ((int)(mdatePauseEnde3 - mZeiterfassung.pause_beginn3).TotalMinutes).ToString();
                                }
                            }

                            if (mZeiterfassung.pause_beginn4 != new DateTime())
                            {
                                if (mdatePauseEnde4 != new DateTime())
                                {
                                    mZeiterfassung.pause4 = ((int)(mdatePauseEnde4 - mZeiterfassung.pause_beginn4).TotalMinutes).ToString();
                                }
                            }

                            if (mZeiterfassung.pause_beginn5 != new DateTime())
                            {
                                if (mdatePauseEnde5 != new DateTime())
                                {
                                    mZeiterfassung.pause5 = ((int)(mdatePauseEnde5 - mZeiterfassung.pause_beginn5).TotalMinutes).ToString();
                                }
                            }

                            mZeiterfassung.programm = Deklarationen.Modul;

                            // Immer noch keine Location --> 0,0 
                            if (mZeiterfassung.latitude == 0 | mZeiterfassung.longitude == 0)
                            {
                                mZeiterfassung.latitude = base_.Latitude;
                                mZeiterfassung.longitude = base_.Longitude;
                            }

                            // Modification stamps are written only when no time error was found.
                            if (!bZeitFehlt)
                            {
                                mZeiterfassung.sync = false;
                                mZeiterfassung.geaendert_am = base_.DatumEuropa();
                                mZeiterfassung.geaendert_von = Deklarationen.webApi.benutzerEinstellungen.Benutzername;
                            }
                        }
                        if(!bZeitFehlt) 
                        { 
                            // Without a guid, the record is not saved and an error message is
                            // shown.
                            if (mZeiterfassung.guid.Length > 0)
                            {
                                mZeiterfassung.programm = Deklarationen.Modul;
                                if (bScanQRCodeKstBeendenFalscheKSt)
                                {
                                    // Marks the record as ended with a wrong cost center,
                                    // combining the two configured texts.
                                    mZeiterfassung.grund = Deklarationen.gsAusgestempeltMitFalscherKst + " " + Deklarationen.ScanQRCodeKstFalsch + "**";
                                }

                                // An upload is attempted only with internet, no recorded offline
                                // error and a configured server. The sync flag stores the result,
                                // so failed uploads stay pending.
                                if (base_.getInternet(true) & !Deklarationen.mbOfflineWgFehler & Deklarationen.webApi.benutzerEinstellungen.Server.Length > 0)
                                {
                                    if (await Deklarationen.webApi.DatenSchreibenZeiterfassung(kst, msAktDatum, mZeiterfassung))
                                    {
                                        mZeiterfassung.sync = true;
                                    }
                                    else
                                    {
                                        mZeiterfassung.sync = false;
                                    }
                                }
                                else
                                {
                                    mZeiterfassung.sync = false;
                                }

                                // The record is always saved locally, whether or not the upload
                                // succeeded.
                                mdb.setZeiterfassung(mZeiterfassung);
                            }
                            else
                            {
                                if (mbNFC)
                                {
                                    Deklarationen.gIMessage.LongAlert("Daten speichern GarraRio " + AppInfo.VersionString + "Fehler: " + Deklarationen.msUnerwarteterFehler);
                                }
                                else
                                {
                                    await DisplayAlert("Daten speichern GarraRio " + AppInfo.VersionString, Deklarationen.msUnerwarteterFehler, "OK");
                                }
                            }
                        }
                    }
                    else
                    {
                        if (mbNFC)
                        {
                            Deklarationen.gIMessage.LongAlert("Arbeitnehmer " + mZeiterfassung.pnr_name + " wurde bereits fertig gescannt.");
                        }
                        else
                        {
                            await DisplayAlert("Arbeitnehmer", "Arbeitnehmer " + mZeiterfassung.pnr_name + " wurde bereits fertig gescannt.", "OK");
                        }
                    }
                }
                else
                {
                    if (mbNFC)
                    {
                        Deklarationen.gIMessage.LongAlert("Bitte geben sie zuerst eine Kostenstelle ein.");
                    }
                    else
                    {
                        await DisplayAlert("Kostenstelle", "Bitte geben sie zuerst eine Kostenstelle ein.", "OK");
                    }
                }
            }
            else
            {
                if (mbNFC)
                {
                    Deklarationen.gIMessage.LongAlert("Bitte warten Sie mit dem Scannen und probieren Sie es in ein paar Sekunden noch einmal.");
                }
                else
                {
                    await DisplayAlert("Scan", "Bitte warten Sie mit dem Scannen und probieren Sie es in ein paar Sekunden noch einmal.", "OK");
                }
            }
        }
        catch (Exception ex) 
        { 
            base_.LogError(msLog + ".ZeitSetzenAsync", ex.Message, "", false);
        }
        return true;
    }

    /// <summary>
    /// Copies the current device position into the record's end coordinates.
    /// </summary>
    void LocationEndeSetzen(Zeiterfassung z)
    {
        try
        {
            z.latitude_ende = base_.Latitude;
            z.longitude_ende = base_.Longitude;
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".LocationEndeSetzen", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Returning false keeps the default back-button handling of the platform.
    /// </summary>
    protected override bool OnBackButtonPressed() { return false; }

    /// <summary>
    /// Checks that the start and end times form a valid span. Callers stop saving or closing when
    /// it returns false.
    /// </summary>
    private bool ZeitspanneOK(bool Pause, string Beginn, string Ende)
    {
        bool bZeitOK = true;
        try
        {
            // Bei Pause keine Kontrolle
            if (!Pause)
            {
                // Only a start time that is set, not empty and not "00:00", gets here.
                if (Beginn.Length > 0 & !Beginn.Equals("00:00"))  // Beginnzeit da
                {
                }
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".ZeitspanneOK", ex.Message, "", false);
        }
        return bZeitOK;
    }

    /// <summary>
    /// True only when all six duration strings, slot 0 to slot 5, are non-empty. A missing record
    /// throws, is logged, and gives false.
    /// </summary>
    private bool AllePausenGenommen()
    {
        bool bPause = false;
        try
        {
            bPause = mZeiterfassung.pause.Length > 0 & mZeiterfassung.pause1.Length > 0 & mZeiterfassung.pause2.Length > 0 & mZeiterfassung.pause3.Length > 0 & mZeiterfassung.pause4.Length > 0 & mZeiterfassung.pause5.Length > 0;
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".AllePausenGenommen", ex.Message, "", false);
        }
        return bPause;
    }

    /// <summary>
    /// Returns true when no break is open. Otherwise, with PauseBeenden it starts the end-break
    /// flow, and without it shows a message; both of these return false.
    /// </summary>
    private bool PauseBeendetOK(bool PauseBeenden)
    {
        bool bPause = false;
        try
        {
            if(AllePausenGenommen())
            {
                bPause = true;
            }
            // Pause gestartet?
            else if (mZeiterfassung.pause_beginn == new DateTime() & mdatePauseEnde == new DateTime() | (mZeiterfassung.pause_beginn != new DateTime() & mdatePauseEnde != new DateTime() & (mZeiterfassung.pause_beginn1 == new DateTime() & mdatePauseEnde1 == new DateTime())) | (mZeiterfassung.pause_beginn1 != new DateTime() & mdatePauseEnde1 != new DateTime() & (mZeiterfassung.pause_beginn2 == new DateTime() & mdatePauseEnde2 == new DateTime())) | (mZeiterfassung.pause_beginn2 != new DateTime() & mdatePauseEnde2 != new DateTime() & (mZeiterfassung.pause_beginn3 == new DateTime() & mdatePauseEnde3 == new DateTime())) | (mZeiterfassung.pause_beginn3 != new DateTime() & mdatePauseEnde3 != new DateTime() & (mZeiterfassung.pause_beginn4 == new DateTime() & mdatePauseEnde4 == new DateTime())) | (mZeiterfassung.pause_beginn4 != new DateTime() & mdatePauseEnde4 != new DateTime() & (mZeiterfassung.pause_beginn5 == new DateTime() & mdatePauseEnde5 == new DateTime())) | (mZeiterfassung.pause_beginn5 != new DateTime() & mdatePauseEnde5 != new DateTime()))
            {
                bPause = true;
            }
            else if (PauseBeenden)
            {
                PauseBeendenStarten();
            }
            else
            {
                if (mbNFC)
                {
                    Deklarationen.gIMessage.LongAlert("Bitte beenden Sie zuerst ihre Pause.");
                }
                else
                {
                    // The dialog is not awaited, so false is returned while the message is still
                    // visible.
                    DisplayAlert("", "Bitte beenden Sie zuerst ihre Pause.", "OK");
                }
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".PauseBeendetOK", ex.Message, "", false);
        }
        return bPause;
    }

    /// <summary>
    /// Sets the visibility of the stop, end-break and break buttons. bStart true hides the stop
    /// button.
    /// </summary>
    void StartStop(bool bStart)
    {
        try
        {
            // Pause verstrichen und nicht beendet?
            if (lblPauseStart.Text.Length > 0 & (mbPause[0] | mbPause[1] | mbPause[2] | mbPause[3] | mbPause[4] | mbPause[5]))  // Pause verstrichen?
            {

                cmdScanPause.IsVisible = true;
                cmdScanOff.IsVisible = false;
                lblScan.Text = msScanPauseEnde;
                return;
            }

            cmdScanOff.IsVisible = !bStart;
            cmdScanPause.IsVisible = false;
            // The break button comes back only during a running session (caption not msScanStart)
            // and while slot 5 has not ended. The old break labels are cleared at the same time.
            if (!lblScan.Text.Equals(msScanStart) & mdatePauseEnde5 == new DateTime())
            {
                cmdPause.IsVisible = true;
                lblPauseDauer.Text = "";
                lblPauseStart.Text = "";
                lblPauseDauer.IsVisible = false;
                lblPauseDauerText.IsVisible = false;
                lblPauseStart.IsVisible = false;
                lblPauseStartText.IsVisible = false;
            }
        }
        catch (Exception ex)
        {
            base_.LogError("StartStop.Fehler: ", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Starts or ends a break after the user confirms (automatic in NFC mode), saves the record
    /// with Pause true, and then navigates back. A running work session is required.
    /// </summary>
    private async void PauseBeendenStarten()
    {
        try
        {
            bool bPauseStarten = false;
            string sTitle = "Möchten Sie die Pause starten?";
            if (mbPause[0] | mbPause[1] | mbPause[2] | mbPause[3] | mbPause[4] | mbPause[5])
            {
                sTitle = "Möchten Sie die Pause beenden?";
            }
            else
            {
                bPauseStarten = true;
            }

            // Starting a break requires the break button to be visible; ending a break is always
            // allowed.
            if (!(!cmdPause.IsVisible & bPauseStarten))
            {
                bool bJa = false;
                if (lblStart.Text.Length > 0 & lblEndeText.Text.Equals(msScanDauer))
                {
                    if (mbNFC)
                    {
                        bJa = true;
                    }
                    else
                    {
                        bJa = await DisplayAlert("Pause", sTitle, "Ja", "Nein");
                    }

                    if (bJa)
                    {
                        if (sTitle.Equals("Möchten Sie die Pause starten?"))
                        {
                            DateTime datePauseBeginn = new DateTime();
                            {
                                // The first free start slot is used. The first break fills slots 0
                                // and 1 with the same time. If all slots are taken, the default
                                // DateTime is passed on to PauseSetzen.
                                if (mZeiterfassung.pause_beginn == new DateTime())
                                {
                                    mZeiterfassung.pause_beginn = base_.DatumEuropa();
                                    mZeiterfassung.pause_beginn1 = mZeiterfassung.pause_beginn;
                                    datePauseBeginn = mZeiterfassung.pause_beginn1;
                                    mbPause[1] = true;
                                }
                                else if (mZeiterfassung.pause_beginn2 == new DateTime())
                                {
                                    mZeiterfassung.pause_beginn2 = base_.DatumEuropa();
                                    datePauseBeginn = mZeiterfassung.pause_beginn2;
                                    mbPause[2] = true;
                                }
                                else if (mZeiterfassung.pause_beginn3 == new DateTime())
                                {
                                    mZeiterfassung.pause_beginn3 = base_.DatumEuropa();
                                    datePauseBeginn = mZeiterfassung.pause_beginn3;
                                    mbPause[3] = true;
                                }
                                else if (mZeiterfassung.pause_beginn4 == new DateTime())
                                {
                                    mZeiterfassung.pause_beginn4 = base_.DatumEuropa();
                                    datePauseBeginn = mZeiterfassung.pause_beginn4;
                                    mbPause[4] = true;
                                }
                                else if (mZeiterfassung.pause_beginn5 == new DateTime())
                                {
                                    mZeiterfassung.pause_beginn5 = base_.DatumEuropa();
                                    datePauseBeginn = mZeiterfassung.pause_beginn5;
                                    mbPause[5] = true;
                                }
                            }
                            PauseSetzen(datePauseBeginn);

                            // Saves the new break start at once, so it is kept even if the page is
                            // closed.
                            await ZeitSetzenAsync(0, Deklarationen.webApi.benutzerEinstellungen.Firma, base_.NullCut.Double_(Deklarationen.webApi.benutzerEinstellungen.Personalnummer), miKst, mZeiterfassung.guid, true, msRev);
                            lblScan.Text = msScanPauseEnde;
                        }
                        else  // Pause beenden
                        {
                            // Proceeds only while at least one break end is unset; if all are set,
                            // the break counts as already taken.
                            if (mdatePauseEnde == new DateTime() | mdatePauseEnde1 == new DateTime() | mdatePauseEnde2 == new DateTime() | mdatePauseEnde3 == new DateTime() | mdatePauseEnde4 == new DateTime() | mdatePauseEnde5 == new DateTime())
                            {
                                lblScan.Text = msScanEnde;

                                // Checks from the highest slot down. The first slot that has
                                // started, has all lower slots started and has no end gets the
                                // current time as its end.
                                if (mZeiterfassung.pause_beginn != new DateTime() & mZeiterfassung.pause_beginn1 != new DateTime() & mZeiterfassung.pause_beginn2 != new DateTime() & mZeiterfassung.pause_beginn3 != new DateTime() & mZeiterfassung.pause_beginn4 != new DateTime() & mZeiterfassung.pause_beginn5 != new DateTime() & mdatePauseEnde5 == new DateTime())
                                {
                                    mbPause[5] = false;
                                    mdatePauseEnde5 = base_.DatumEuropa();
                                }
                                else if (mZeiterfassung.pause_beginn != new DateTime() & mZeiterfassung.pause_beginn1 != new DateTime() & mZeiterfassung.pause_beginn2 != new DateTime() & mZeiterfassung.pause_beginn3 != new DateTime() & mZeiterfassung.pause_beginn4 != new DateTime() & mdatePauseEnde4 == new DateTime())
                                {
                                    mbPause[4] = false;
                                    mdatePauseEnde4 = base_.DatumEuropa();
                                }
                                else if (mZeiterfassung.pause_beginn != new DateTime() & mZeiterfassung.pause_beginn1 != new DateTime() & mZeiterfassung.pause_beginn2 != new DateTime() & mZeiterfassung.pause_beginn3 != new DateTime() & mdatePauseEnde3 == new DateTime())
                                {
                                    mbPause[3] = false;
                                    mdatePauseEnde3 = base_.DatumEuropa();
                                }
                                else if (mZeiterfassung.pause_beginn != new DateTime() & mZeiterfassung.pause_beginn1 != new DateTime() & mZeiterfassung.pause_beginn2 != new DateTime() & mdatePauseEnde2 == new DateTime())
                                {
                                    mdatePauseEnde2 = base_.DatumEuropa();
                                    mbPause[2] = false;
                                }
                                else
                                {
                                    // The fallback ends the first break by setting slots 0 and 1
                                    // to the same time, matching how it was started.
                                    mdatePauseEnde1 = base_.DatumEuropa();
                                    mdatePauseEnde = base_.DatumEuropa();
                                    mbPause[1] = false;
                                }
                                // ZeitSetzenAsync turns the new end into a stored duration in
                                // minutes.
                                await ZeitSetzenAsync(0, Deklarationen.webApi.benutzerEinstellungen.Firma, base_.NullCut.Double_(Deklarationen.webApi.benutzerEinstellungen.Personalnummer), miKst, mZeiterfassung.guid, true, msRev);
                            }
                            else
                            {
                                if (mbNFC)
                                {
                                    Deklarationen.gIMessage.LongAlert("Pause wurde bereits genommen.");
                                }
                                else
                                {
                                    await DisplayAlert("Pause", "Pause wurde bereits genommen.", "OK");
                                }
                            }
                        }
                    }
                }
                // The buttons are refreshed before the page is popped. The user returns to the
                // previous page after a confirmed break start or break end.
                StartStop(false);
                // The page is popped only when the user confirmed, or when NFC mode confirmed
                // automatically.
                if (bJa) { await Navigation.PopAsync(true); }
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".cmdPauseOnClick", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Shows the break start as zero-padded "HH:mm" and hides the break button while the break is
    /// open.
    /// </summary>
    private void PauseSetzen(DateTime datePauseBeginn)
    {
        try
        {
            lblPauseStart.Text = datePauseBeginn.Hour.ToString("00") + ":" + datePauseBeginn.Minute.ToString("00");
            lblPauseStart.IsVisible = true;
            lblPauseStartText.IsVisible = true;

            cmdPause.IsVisible = false;
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".PauseBezsetzen", ex.Message, "", false);
        }
    }

    private void OnTimedEventPause_()
    {
        try
        {
            DateTime dateStart = new DateTime();
            DateTime dateEnde = new DateTime();
            // Later slots overwrite earlier ones, so the highest slot that has a start or an end
            // decides which break is used.
            if (mZeiterfassung.pause_beginn != new DateTime() | mdatePauseEnde != new DateTime())
            {
                dateStart = mZeiterfassung.pause_beginn;
                dateEnde = mdatePauseEnde;
            }
            if (mZeiterfassung.pause_beginn1 != new DateTime() | mdatePauseEnde1 != new DateTime())
            {
                dateStart = mZeiterfassung.pause_beginn1;
                dateEnde = mdatePauseEnde1;
            }
            if (mZeiterfassung.pause_beginn2 != new DateTime() | mdatePauseEnde2 != new DateTime())
            {
                dateStart = mZeiterfassung.pause_beginn2;
                dateEnde = mdatePauseEnde2;
            }
            if (mZeiterfassung.pause_beginn3 != new DateTime() | mdatePauseEnde3 != new DateTime())
            {
                dateStart = mZeiterfassung.pause_beginn3;
                dateEnde = mdatePauseEnde3;
            }
            if (mZeiterfassung.pause_beginn4 != new DateTime() | mdatePauseEnde4 != new DateTime())
            {
                dateStart = mZeiterfassung.pause_beginn4;
                dateEnde = mdatePauseEnde4;
            }
            if (mZeiterfassung.pause_beginn5 != new DateTime() | mdatePauseEnde5 != new DateTime())
            {
                dateStart = mZeiterfassung.pause_beginn5;
                dateEnde = mdatePauseEnde5;
            }

            if (lblPauseDauer != null & lblPauseStart != null)
            {

                // A timer is needed only when the chosen slot has started and has no end yet.
                if (dateStart != new DateTime() & dateEnde == new DateTime())
                {
                    // Only one break timer may be started, which is guarded by mbPauseTimerStart.
                    // It keeps running while the shared flag Deklarationen.gbAlleTimerAus stays
                    // true, and it stops on the first tick after OnDisappearing or another part
                    // of the program clears it.
                    if ((base_.DatumEuropa() - dateStart).TotalMinutes > 0 & !mbPauseTimerStart)
                    {
                        mbPauseTimerStart = true;
                        Deklarationen.gbAlleTimerAus = true;
                        var timer = Dispatcher.CreateTimer();
                        timer.Interval = TimeSpan.FromSeconds(1.0);
                        timer.Tick += (s, e) =>
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                methodRunPeriodically();
                            });
                            if (!Deklarationen.gbAlleTimerAus)
                            {
                                timer.Stop();
                            }
                        };
                        timer.Start();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".OnTimedEventPause", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Called once a second by the break timer. It picks the slot the same way OnTimedEventPause_
    /// does and refreshes the shown break length.
    /// </summary>
    private void methodRunPeriodically()
    {
        try
        {
            DateTime dateStart = new DateTime();
            DateTime dateEnde = new DateTime();
            if (mZeiterfassung.pause_beginn != new DateTime() | mdatePauseEnde != new DateTime())
            {
                dateStart = mZeiterfassung.pause_beginn;
                dateEnde = mdatePauseEnde;
            }
            if (mZeiterfassung.pause_beginn1 != new DateTime() | mdatePauseEnde1 != new DateTime())
            {
                dateStart = mZeiterfassung.pause_beginn1;
                dateEnde = mdatePauseEnde1;
            }
            if (mZeiterfassung.pause_beginn2 != new DateTime() | mdatePauseEnde2 != new DateTime())
            {
                dateStart = mZeiterfassung.pause_beginn2;
                dateEnde = mdatePauseEnde2;
            }
            if (mZeiterfassung.pause_beginn3 != new DateTime() | mdatePauseEnde3 != new DateTime())
            {
                dateStart = mZeiterfassung.pause_beginn3;
                dateEnde = mdatePauseEnde3;
            }
            if (mZeiterfassung.pause_beginn4 != new DateTime() | mdatePauseEnde4 != new DateTime())
            {
                dateStart = mZeiterfassung.pause_beginn4;
                dateEnde = mdatePauseEnde4;
            }
            if (mZeiterfassung.pause_beginn5 != new DateTime() | mdatePauseEnde5 != new DateTime())
            {
                dateStart = mZeiterfassung.pause_beginn5;
                dateEnde = mdatePauseEnde5;
            }

            if (lblPauseDauer != null & lblPauseStart != null)
            {
                if (dateStart != new DateTime() & dateEnde == new DateTime())
                {
                    // A break start later than now leaves the label as it is.
                    if ((base_.DatumEuropa() - dateStart).TotalMinutes > 0)
                    {
                        lblPauseDauer.IsVisible = true;
                        lblPauseDauer.Text = PauseZeitSetzen(dateStart);
                        lblPauseDauerText.IsVisible = true;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".methodRunPeriodically", ex.Message, "", false);
        }
    }

    /// <summary>
    /// Formats the time since the break start. For example, 1h5m9s gives "01:05:09" and 4m30s gives
    /// "04:30"; only the hours part of the span is used, so whole days are not shown.
    /// </summary>
    private string PauseZeitSetzen(DateTime datePauseBeginn)
    {
        string sDauer = "";
        try
        {
            TimeSpan dauer = base_.DatumEuropa() - datePauseBeginn;
            if (dauer.TotalHours >= 1)
            {
                sDauer = dauer.Hours.ToString("00") + ":";
            }
            sDauer = sDauer + dauer.Minutes.ToString("00") + ":" + dauer.Seconds.ToString("00");
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".PauseZeitSetzen", ex.Message, "", false);
        }
        return sDauer;
    }
}

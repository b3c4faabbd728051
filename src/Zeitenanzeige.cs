/*
 * Shows a scrollable day-by-day work schedule and sends recorded times to the server. When the
 * page appears it creates the WebApi and DB objects and resets mListViewDatum to today. It then
 * asks the server for planned (Soll) entries from the first of the month through month end plus
 * three weeks, and DatenLesen rebuilds the list from the local database. DatenLesen builds one
 * ZeiterfassungArbeitsplan row per day: future days come from planned entries via DatenLesenSoll,
 * while today and past days combine booked times with absence entries. Along the way it sums hours
 * per month into mdSummeMonatsstunden, which MonatssummeAnzeigen displays. The send button pushes
 * times through the shared Deklarationen.webApi and rebuilds the list on success, and connectivity
 * changes and each rebuild set an offline suffix on the title.
 */
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Devices;
using CaltaRo.Datenbank;
using CaltaRo.Services;
using CaltaRo.Models;
using Microsoft.Maui.Platform;
using System.Collections.ObjectModel;

namespace CaltaRo;

public partial class Zeitenanzeige : ContentPage
{
	/// <summary>
	/// Prefix for every LogError call, extended with the method name, e.g.
	/// "CaltaRo.Zeitenanzeige.DatenLesen".
	/// </summary>
	private static string msLog = "CaltaRo.Zeitenanzeige";
	/// <summary>
	/// Page title; the suffix Deklarationen.GarraRio_Offline is appended when the device has no
	/// internet.
	/// </summary>
	private string msTitle = "GarraRio Arbeitsplan";
	/// <summary>
	/// Recreated in every OnAppearing; its benutzerEinstellungen supplies company, personnel number
	/// and the display switches read throughout the page.
	/// </summary>
	private WebApi webApi;

	private bool mbRefreshing = false;
    /// <summary>
    /// Reference date for the list; OnAppearing sets it to today's date from base_.DatumEuropa(),
    /// and DatenLesen starts at the first of the month when it equals today.
    /// </summary>
    private DateTime mListViewDatum;
    /// <summary>
    /// Rows behind MyListView, one per day; every DatenLesen call clears and refills it.
    /// </summary>
    private ObservableCollection<ZeiterfassungArbeitsplan> mlza = new ObservableCollection<ZeiterfassungArbeitsplan>();
	/// <summary>
	/// Row for today's date, picked during DatenLesen, so that DatenSyncAsync can scroll it to the
	/// top.
	/// </summary>
	private ZeiterfassungArbeitsplan mAktZa= new ZeiterfassungArbeitsplan();
	/// <summary>
	/// Local SQLite access, created on the first appearance and kept for later ones.
	/// </summary>
	private DB mdb;
    int miTageSync = -1; //Anzahl der Tage die synchronisiert werden
	
	// Für Monatssummenanzeige
	double[] mdSummeMonatsstunden = new double[9912]; // Jahr/Monat-Array (Jahr-2000)*100+Monat: 2405

    // Anzahl Tage, die zusätzlich zum Monat im Arbeitsplan angezeigt werden
    int mi3Wochen = 3 * 7;

	public Zeitenanzeige()
	{
		InitializeComponent();
        // Connectivity.ConnectivityChanged is a static event, subscribed once per page instance
        // here, so the title follows the network state.
        Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
    }

    /// <summary>
    /// Send-button handler that checks, in order, that webApi exists, that user name, password,
    /// server and port are non-empty, that no earlier write is still waiting for the server, and
    /// that the device is online. The first failing check sets sFehler. Only when all checks pass
    /// are the times written, and a successful write rebuilds the list before reporting
    /// Deklarationen.ZeiterfassungCount.
    /// </summary>
    private async void Senden_Clicked(object sender, EventArgs e)
	{
        try
        {
            string sFehler = "";
            string sFehlerZeiten ="Zeiten konnten nicht gesendet werden";
			string SendenZeiterfassung = "Senden der Zeiten";
            
			bool bInternet = base_.getInternet(false);

            if (webApi != null)
            {
                // & binds tighter than &&, so the null check on benutzerEinstellungen guards all
                // four length tests, but those four are each evaluated even when an earlier one is
                // already empty.
                if (webApi.benutzerEinstellungen != null && webApi.benutzerEinstellungen.Benutzername.Length > 0 &
                                webApi.benutzerEinstellungen.Kennwort.Length > 0 & webApi.benutzerEinstellungen.Server.Length > 0 &
                                webApi.benutzerEinstellungen.Portnummer.Length > 0)
                {
                    if (!Deklarationen.WartenAufSchreibenZeit)
                    {
                        if (bInternet)
						{
                            // Writes through the shared Deklarationen.webApi, not through this
                            // page's webApi field.
                            if (!await Deklarationen.webApi.DatenSchreibenZeiterfassung())
                            {
                                sFehler = "Beim Speichern der Daten auf dem Server (Zeiten) ist ein Fehler aufgetreten. Bitte kontaktieren Sie ihren Systemadministrator.";
                            }
                            else
                            {
								// Rebuilds the rows from the local database after the write.
								DatenLesen();

								if (Deklarationen.ZeiterfassungCount > 0)
								{
									await DisplayAlert(SendenZeiterfassung, "Es wurde/n " + Deklarationen.ZeiterfassungCount.ToString() + " Zeit/en erfolgreich gesendet.", "OK");
								}
								else
								{
									await DisplayAlert(SendenZeiterfassung, "Es wurden keine Zeiten zum Senden gefunden.", "OK");
								}
							}
                        }
						else
						{
							sFehler = "Bitte prüfen Sie ihre Internetverbindung!";
						}
                    }
					else
					{
						sFehler = "Es wird auf eine Antwort des Servers  (Schreiben-Zeiterfassung) gewartet!";
					}
                }
                else { sFehler = "Benutzereinstellungen nicht korrekt. Bitte kontaktieren Sie ihren Systemadministrator!"; }
            }
            else { sFehler = "Interner WebApi Fehler. Bitte kontaktieren Sie ihren Systemadministrator!"; }


            // Every failure message ends here: when online it is also mailed through
            // base_.EmailSendenAsync and shown with a "Fehler:" label; when offline it is only
            // shown.
            if (sFehler.Length > 0)
            {
                if (bInternet)
                {
					// The alert below does not wait for the task returned by this call.
					var rc = base_.EmailSendenAsync(SendenZeiterfassung, sFehler, webApi, true, "");
                    await DisplayAlert(SendenZeiterfassung, sFehlerZeiten + Environment.NewLine + "Fehler:" + sFehler, "OK");
                }
                else
                {
                    await DisplayAlert(SendenZeiterfassung, sFehlerZeiten + Environment.NewLine + sFehler, "OK");
                }
            }
        }
        catch (Exception ex) { base_.LogError(msLog + ".Senden_Clicked", ex.Message, "", false); }
    }

    // Zurücktaste
    //
    protected override bool OnBackButtonPressed()
    {
        // Returning true swallows the back press. On Android with NFC scanning enabled the value
        // stays true and a confirmation dialog decides whether the app quits; otherwise false
        // allows normal back navigation. An exception thrown before the else also leaves true.
        var bAbbruch = true;
        try
        {
            // & binds tighter than &&, so the platform and ScanNFC are read only after both null
            // checks succeed.
            if (webApi != null && webApi.benutzerEinstellungen != null && DeviceInfo.Platform == DevicePlatform.Android & webApi.benutzerEinstellungen.ScanNFC)
            {
                // OnBackButtonPressed must return synchronously, so the awaited dialog is queued
                // on the main thread and the method returns before the user answers.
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
                bAbbruch = false;
            }
        }
        catch (Exception ex) { base_.LogError(msLog + ".OnBackButtonPressed", ex.Message, "", false); }


        return bAbbruch;
    }

    private void Connectivity_ConnectivityChanged(object sender, Microsoft.Maui.Networking.ConnectivityChangedEventArgs e)
    {
        try
        {
            // Any access level other than NetworkAccess.Internet, including constrained or
            // local-only access, adds the offline suffix.
            if (e.NetworkAccess == NetworkAccess.Internet)
            {
                Title = msTitle;
            }
            else
            {
                Title = msTitle +  Deklarationen.GarraRio_Offline;
            }
        }
        catch (Exception ex) { base_.LogError(msLog + ".Connectivity_ConnectivityChanged", ex.Message, "", false); }
    }


    /// <summary>
    /// Fills the display slots of row za from planned entries, starting at slot iz. iKst is the
    /// cost centre of the previous slot, so a change opens a new cost-centre header. Entries
    /// flagged ist_gebucht, which DatenLesen matched to a booked time, are skipped. Returns the
    /// next free slot: for example, iz 2 with three unbooked entries returns 5. On an exception it
    /// returns 0. fa and sPnr are not read.
    /// </summary>
    private int DatenLesenSoll(bool IstVorhanden, int iz,int iKst, ZeiterfassungArbeitsplan za, string fa, string sPnr,
            ObservableCollection<ZeiterfassungSoll> lzeiterfassungsoll)
    {
        int iz1 = 0;
        try
        {
            int ikst = iKst;
           
            // With no planned entries the captions of slot 0 are blanked, unless IstVorhanden says
            // booked times already use them.
            if (lzeiterfassungsoll.Count > 0)
            {
                bool bSollGebucht = false;
                // Sorting by cost centre, date and begin keeps the slots of one cost centre
                // together, so comparing with ikst detects each change.
                foreach (var lzsoll in lzeiterfassungsoll.OrderBy(kst => kst.kst).ThenBy(x => x.datum).ThenBy(t => t.beginn))
                {
                    if (!lzsoll.ist_gebucht) //ist_gebucht
                    {
                        za.symbol = lzsoll.symbol;

                        // Slot 0 takes the row's own cost centre; with a cost centre of 0 or less
                        // only its name is copied, and begin, end and planned duration keep their
                        // earlier values before the absence handling below.
                        if (iz == 0)
                        {
                            za.kostenstelle = lzsoll.kst;
                            if (za.kostenstelle > 0)
                            {
                                za.beginn[0] = lzsoll.beginn;
                                za.ende[0] = lzsoll.ende;
								// The dash between begin and end appears when either side has
								// text.
								if (!string.IsNullOrEmpty(za.beginn[0]) | !string.IsNullOrEmpty(za.ende[0]))
								{
									za.bindestrich[0] = "-";
								}
                                za.dauersoll[iz] = DecimalToTime(lzsoll.dauer);
                            }

                            za.kstbez[0] = lzsoll.kstbez;
                            // Absence symbols blank the planned duration. For U or K the begin
                            // text becomes "Urlaub" or "Krank" and end and dash are cleared, so
                            // symbol U with 08:00–16:00 shows only "Urlaub".
                            za.dauersoll[iz] = UrlaubDauerSoll(za.dauersoll[iz], lzsoll.symbol, "");
                            za.beginn[iz] = UrlaubInhalt(za.beginn[iz], lzsoll.symbol, lzsoll.beginn, lzsoll.ende, true);
                            za.ende[0] = UrlaubInhalt(za.ende[0], lzsoll.symbol, lzsoll.beginn, lzsoll.ende, false);
                            za.bindestrich[0] = UrlaubInhalt(za.bindestrich[0], lzsoll.symbol, lzsoll.beginn, lzsoll.ende, false);
                            za.ColorSync[0] = UrlaubColor(lzsoll.symbol);
                        }
                        else // wenn ZE gebucht, andere Soll-Kostenstellen/Zeiten
                        {
                            // A cost centre that differs from the previous slot switches on this
                            // slot's cost-centre header; the same cost centre hides the begin
                            // caption instead.
                            if (lzsoll.kst != ikst)
                            {
                                za.kst[iz] = true;
                                za.kstbez[iz] = lzsoll.kstbez;
                                za.ist_bez[iz] = "";
                            }
                            else
                            {
                                za.beginn_bez[iz] = "";
                            }
                            za.zeit[iz] = true; //21.02.2023
                            za.soll_bez[iz] = "Soll";
                            za.ist_bez[iz] = "Ist";

                            if (lzsoll.kst > 0)
                            {
                                za.beginn[iz] = lzsoll.beginn;
                                za.ende[iz] = lzsoll.ende;
                                if (za.beginn[iz].Length > 0 | za.ende[iz].Length > 0)
                                {
                                    za.bindestrich[iz] = "-";

                                }
                                za.dauersoll[iz] = DecimalToTime(lzsoll.dauer);
                            }
                            // Overwrites the "Ist" caption set just above, so later planned slots
                            // show only the "Soll" caption.
                            za.ist_bez[iz] = "";
                            za.dauersoll[iz] = UrlaubDauerSoll(za.dauersoll[iz], lzsoll.symbol, "");
                            za.beginn[iz] = UrlaubInhalt(za.beginn[iz], lzsoll.symbol, lzsoll.beginn, lzsoll.ende, true);
                            za.ende[iz] = UrlaubInhalt(za.ende[iz], lzsoll.symbol, lzsoll.beginn, lzsoll.ende, false);
                            za.bindestrich[iz] = UrlaubInhalt(za.bindestrich[iz], lzsoll.symbol, lzsoll.beginn, lzsoll.ende, false);
                            za.ColorSync[iz] = UrlaubColor(lzsoll.symbol);

                        }
                        // Remembered so the next entry can detect a cost-centre change.
                        ikst = lzsoll.kst;

                        iz++;
                    }
                    else
                    {
                        bSollGebucht = true;
                    }
                } // for

                // Red background when no entry in the list was flagged booked.
                if (!bSollGebucht)
                {
                    za.ColorBackground = Colors.Red;
                }                 
                
                // za.symbol holds the symbol last written to this row, so yellow replaces red or
                // the default when that symbol is U.
                if (za.symbol.Equals("U"))
                {
                    za.ColorBackground = Colors.Yellow;
                }

            }
            else //if (lzeiterfassungsoll.Count > 0)
            {
                if (!IstVorhanden)
                {
                    za.beginn_bez[0] = "";
                    za.soll_bez[0] = "";
                    za.ist_bez[0] = "";
                }
            }

            // Next free slot; stays 0 if an exception occurs before this point.
            iz1 =  iz;

        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".DatenLesenSoll", ex.Message, "", false);
        }

        return iz1;
    }

    /// <summary>
    /// Turns hours into "hh:mm", so 7.5 gives "07:30". The hh specifier shows only the hour within
    /// a day, so totals of 24 hours or more are rebuilt from days: 26.25 is 1 day 2:15 and becomes
    /// "26:15". Returns "" if TimeSpan.FromHours throws, e.g. on NaN.
    /// </summary>
    private string DecimalToTime(double dZeit)
    {
        string sZeit = "";
        try
        {
            //dZeit ist in Stunden
            //
            TimeSpan t = TimeSpan.FromHours(dZeit);
            sZeit = t.ToString(@"hh\:mm");
            if (t.Days > 0)
            {
                sZeit = ((t.Days * 24) + t.Hours).ToString() + ":" + t.Minutes.ToString("00");
            }
        }
        catch (Exception ex) { base_.LogError(msLog + ".DecimalToTime", ex.Message, "", false); }
        return sZeit;
    }

    /// <summary>
    /// Returns black for every symbol: the listed absence symbols set black again, and any other
    /// symbol keeps the initial black. A null symbol throws inside the try and still yields black.
    /// </summary>
    private Color UrlaubColor(string symbol)
    {
        Color col = Colors.Black;
        try
        {
            if (symbol.Equals("K") | symbol.Equals("U") | symbol.Equals("UB") | symbol.Equals("UG") | symbol.Equals("UN")
                | symbol.Equals("US") | symbol.Equals("UM") | symbol.Equals("UH"))
            {
                col = Colors.Black;
            }
        }
        catch (Exception ex) { base_.LogError(msLog + ".UrlaubColor", ex.Message, "", false); }

        return col;
    }

    /// <summary>
    /// With bInhaltVonSymbol true, the text becomes "Urlaub" for U or "Krank" for K and is
    /// otherwise kept. With false, the text is cleared for U or K and kept for every other symbol.
    /// beginn and ende are not read.
    /// </summary>
    private string UrlaubInhalt(string Inhalt, string symbol, string beginn, string ende, bool bInhaltVonSymbol)
    {
        string sInhalt = Inhalt;
        try
        {
            if (bInhaltVonSymbol)
            {
                if (bInhaltVonSymbol & symbol.Equals("U"))
                {
                    sInhalt = "Urlaub";
                }
				if (bInhaltVonSymbol & symbol.Equals("K"))
				{
					sInhalt = "Krank";
				}

			}
			else
			{
				if (symbol.Equals("U") | symbol.Equals("K")) // kein Soll
				{
					sInhalt = "";
				}
				else
				{
					sInhalt = Inhalt;
				}
			}
        }
        catch (Exception ex) { base_.LogError(msLog + ".UrlaubDauerSoll", ex.Message, "", false); }

        return sInhalt;
    }

    /// <summary>
    /// Replaces the planned duration by sNeuerInhalt, which every caller here passes as "", for K
    /// and for the symbols U, UB, UG, UN, US, UH and UM. Any other symbol keeps the given duration.
    /// </summary>
    private string UrlaubDauerSoll(string dauersoll, string symbol, string sNeuerInhalt)
    {
        string sdauersoll = dauersoll;
        try
        {
            if (symbol.Equals("K") | symbol.Equals("U") | symbol.Equals("UB") | symbol.Equals("UG") | symbol.Equals("UN")
					| symbol.Equals("US") | symbol.Equals("UH") | symbol.Equals("UM") | symbol.Equals("UM") | symbol.Equals("UM")
					| symbol.Equals("UM") | symbol.Equals("UM") | symbol.Equals("UM"))
            {
                sdauersoll = sNeuerInhalt;
            }
        }
        catch (Exception ex) { base_.LogError(msLog + ".UrlaubDauerSoll", ex.Message, "", false); }

        return sdauersoll;
    }

    /// <summary>
    /// DatenSync: Daten vom Server abholen und verarbeiten
    /// </summary>
    private async Task DatenSyncAsync()
    {
        try
        {
            // 1 - Day is the offset back to the first of the month, so on the 14th it is -13. The
            // request then covers that month's days plus mi3Wochen, so May gives 31 + 21 = 52 days
            // from 1 May. The offset uses the system clock's day, while mListViewDatum comes from
            // base_.DatumEuropa().
            int iAnzahlTage = 1 - System.DateTime.Now.Day;
            // Synch ab dem 1. Tag des Monats bis Monatsende + 3 Wochen

            if (await webApi.DatenLesenAsyncSoll(mListViewDatum.AddDays(iAnzahlTage),
                    DateTime.DaysInMonth(mListViewDatum.AddDays(iAnzahlTage).Year, mListViewDatum.AddDays(iAnzahlTage).Month) + mi3Wochen))
            {
                // Only a successful download rebuilds the list and scrolls today's row, set during
                // DatenLesen, to the top. When DatenLesenAsyncSoll returns false, neither the list
                // nor the sync spinner is touched here.
                DatenLesen();
                MyListView.ScrollTo(mAktZa, ScrollToPosition.Start, true);
            }
        }
        catch (Exception ex) { base_.LogError(msLog + ".DatenSyncAsync", ex.Message, "", false); }
    }

    /// <summary>
    /// DatenLesen: Lokale Datenbank(sqlite) mit den Daten des Arbeitsplans füllen 
    /// per listview Template anzeigen
    /// </summary>
    private bool DatenLesen() 
    {
        string sPnr = "";
        try
        {
            mlza.Clear();
            // A new array on every call, so repeated rebuilds after sending or syncing do not add
            // the same hours twice.
            mdSummeMonatsstunden = new double[9912]; // Jahr/Monat-Array (Jahr-2000)*100+Monat: 2405
            string sLetzterTag = ""; // vom Vortag
            string fa = webApi.benutzerEinstellungen.Firma;
            sPnr = webApi.benutzerEinstellungen.Personalnummer;
            // An empty personnel number is queried as "0".
            if (sPnr.Length == 0)
            {
                sPnr = "0";
            }
            // -1 matches no month, so the first row always shows a month header.
            int iMonat = -1;
            int iMonatVisible = 30; // Tage ab Beginn des Monats im Kalender (MyListview) anzeigen- auch ohne Daten
			// 11.05.2023 Datum Tagesanfang oder mListViewDatum
			//
			DateTime dtStart;
            double dDatumadd;
            // When the reference date is today, the list starts at the first of the month and
            // shows mi3Wochen extra days: 30 + 21 = 51.
            if (mListViewDatum.Date.Equals(base_.DatumEuropa().Date))
            {
                dtStart = mListViewDatum.Date.AddDays(1 - System.DateTime.Now.Day); // Kalender ab dem 1. des Monats
                iMonatVisible += mi3Wochen;
            }
            else
            {
                dtStart = mListViewDatum.Date;
            }
            // The span from mListViewDatum to base_.DatumEuropa() is added to the visible days.
            // The loop runs while i <= dDatumadd, so a value of 51 builds 52 rows (i = 0 to 51),
            // and any fraction from the time difference is cut off by the comparison.
            dDatumadd = (base_.DatumEuropa() - mListViewDatum).TotalDays + iMonatVisible; // 11.05.2023
			for (int i = 0; i <= dDatumadd; i++) 
            {
				ZeiterfassungArbeitsplan za = new ZeiterfassungArbeitsplan();

				za.fa = webApi.benutzerEinstellungen.Firma;
                za.datum = dtStart.AddDays(i);
                za.kstmodus = false;
                                                                                         
                if (za.datum.Month != iMonat) // Monat im Kalender anzeigen
                {
                    za.monat = za.datum.ToString(("MMMM"));
                    iMonat = za.datum.Month;
                    za.monatvisible = true;
                }
                else
                {
                    za.monatvisible = false;
                }
                // Days after today show planned entries only; today and earlier days combine
                // absence entries with booked times.
                if (za.datum.Date > System.DateTime.Now.Date) // in die Zukunft?
                {
                    DatenLesenSoll(false,0,-1, za, webApi.benutzerEinstellungen.Firma, sPnr, mdb.getZeiterfassungSoll(fa, 0, sPnr, za.datum, "")); 
                } 
                else //Kommt/Geht in der Vergangenheit/ Vom Server aktualisiert: Wir zeigen Istzeiten per Dauer
                {
                    int iz = 0;
                    // Soll in der Vergangenheit erst anzeigen, wenn keine Zeiten ZE gebucht sind
                    // Urlaub-Krankheitssamstage oder Feiertage Suchen:
                    //
                    ObservableCollection<ZeiterfassungSoll> lzeiterfassungsollvergangenheit = mdb.getZeiterfassungSoll(fa, 0, sPnr, za.datum, "U");
                    // "U" is the filter passed to the DB query; matching absence entries fill the
                    // first slots, and iz continues after them.
                    if (lzeiterfassungsollvergangenheit.Count() > 0) // vergangener Tag- Symbol = Filter für Urlaub oder Krank
                    {
                        iz = DatenLesenSoll(false, 0,-1, za, webApi.benutzerEinstellungen.Firma, sPnr, lzeiterfassungsollvergangenheit);
                    }

                    // Zeiten in der Vergangenheit
                    ObservableCollection<Zeiterfassung> lzeiterfassung = mdb.getZeiterfassung(fa, 0, sPnr, za.datum, false, sLetzterTag, false, false, false, false, webApi.benutzerEinstellungen.AnzeigeGenehmigt);
                    if (lzeiterfassung.Count > 0)
                    {
                        int ikst = -1; 
                        int ikstbuchung = 0;
                        ObservableCollection<ZeiterfassungSoll> lzeiterfassungsoll = new ObservableCollection<ZeiterfassungSoll>();

                            // In this branch the date is at most today, so only today's planned
                            // entries are loaded. For past days the list stays empty and nothing
                            // is flagged booked.
                            if (za.datum.Date >= System.DateTime.Now.Date)
                        {
                            lzeiterfassungsoll = mdb.getZeiterfassungSoll(fa, 0, sPnr, za.datum,"");
                        }
                        // Zeitenanzeige gebucht: Vom Server aktualisiert: Wir zeigen Istzeiten per Dauer
                        foreach (var lzeit in lzeiterfassung.OrderByDescending(kst => kst.kst).ThenBy(x => x.datum).ThenBy(t => t.beginn))
                        {
                            // A row holds at most 15 slots; further booked times are neither shown
                            // nor added to the month sum.
                            if (iz < 15) // max. Zeiten im Template:15
                            {
                                // Passenden Soll-Satz als gebucht markieren
                                //
                                var lzeiterfassungsollrest = lzeiterfassungsoll.Where(x => x.kst == lzeit.kst).OrderByDescending(kst => kst.kst).ThenBy(x => x.datum).ThenBy(t => t.beginn);
                                // The first planned entry with the same cost centre is flagged
                                // ist_gebucht, so the later DatenLesenSoll call skips it and shows
                                // only planned entries without a booking.
                                if (lzeiterfassungsollrest.Count()>0)
                                {
                                    lzeiterfassungsollrest.FirstOrDefault().ist_gebucht = true;
                                }

                                Kostenstelle kst = mdb.GetKostenstelle(lzeit.fa, lzeit.kst);

                                // For a cost centre not stored locally, a server request is
                                // started only when it differs from the last one requested
                                // (ikstbuchung). Consecutive bookings on it therefore cause one
                                // request, and because ikstbuchung starts at 0, cost centre 0 is
                                // never requested. Meanwhile the row uses a placeholder with an
                                // empty name.
                                if (kst == null)
                                {
                                    if (lzeit.kst != ikstbuchung)
                                    {
                                        webApi.DatenLesenKostenstelle(lzeit.kst.ToString(), false); //Soll einzeln holen 02.02.2023
                                        ikstbuchung = lzeit.kst;
                                    }
                                    kst = new Kostenstelle();
                                    kst.Kst = base_.NullCut.Integer_(lzeit.kst);
                                    kst.bez = "";
                                }
                                // Slot 0 sets the row's cost centre; later slots show a
                                // cost-centre header on each change, as in DatenLesenSoll.
                                if (iz == 0)
                                {
                                    za.kostenstelle = lzeit.kst;
                                    za.beginn[0] = lzeit.beginn;
                                    za.kstbez[0] = kst.bez;
                                }
                                else
                                {
                                    if (lzeit.kst != ikst)
                                    {
                                        za.kst[iz] = true;
                                        za.soll_bez[iz] = "";
                                        za.kstbez[iz] = kst.bez;
                                        za.ist_bez[iz] = "";
                                    }
                                    else
                                    {
                                        za.beginn_bez[iz] = "";
                                    }

                                    za.zeit[iz] = true;
                                    za.beginn[iz] = lzeit.beginn;
                                }
                                // & binds tighter than |, so end and duration show when AnzeigeIst
                                // is on, or when the booking has a reason and AnzeigeGenehmigt is
                                // on; otherwise a check mark stands in for the duration.
                                if (webApi.benutzerEinstellungen.AnzeigeIst | lzeit.grund.Length > 0 & webApi.benutzerEinstellungen.AnzeigeGenehmigt)
                                {
                                    za.ende[iz] = lzeit.ende;
                                    za.dauer[iz] = BerechnungArbeitszeit(lzeit, false);
                                    if (za.beginn[iz].Length > 0 | za.ende[iz].Length > 0)
                                    {
                                        za.bindestrich[iz] = "-";

                                    }
                                    // With a reason, only the total pause lzeit.pause is shown and
                                    // subtracted, and the duration is recomputed from it;
                                    // otherwise pauses 1 to 5 are used.
                                    if (lzeit.grund.Length > 0 & webApi.benutzerEinstellungen.AnzeigeGenehmigt) //03.02.2023 + &
                                    {
                                        za.grund[iz] = lzeit.grund;
                                        za.grund_sichtbar[iz] = true;
                                        za.pause_gesamt[iz] = PauseGesamtBerechnen("", lzeit.pause, "", "", "", "");
                                        za.dauer[iz] = BerechnungArbeitszeit(lzeit, true);
                                    }
                                    else
                                    {
                                        za.pause_gesamt[iz] = PauseGesamtBerechnen(lzeit.pause, lzeit.pause1, lzeit.pause2, lzeit.pause3, lzeit.pause4, lzeit.pause5);
                                    }

                                }
                                else
                                {
                                    za.ende[iz] = "";
                                    za.dauer[iz] = "√";
                                }
                                // Bookings not yet synced with the server show begin and duration
                                // in red.
                                if (!lzeit.sync)
                                {
                                    za.ColorSync[iz] = Colors.Red;
                                    za.ColorDauerIstSync[iz] = Colors.Red;
                                }
                                za.soll_bez[iz] = "";

                                ikst = lzeit.kst;
                                iz++;

                                // A stored dauer, such as a whole absence day, is added as it is;
                                // otherwise the hours come from begin, end and pauses. The index
                                // uses the row's month, so May 2024 adds to slot 2405.
                                if (lzeit.dauer > 0) // Alle ganzen Tage(Urlaub,Feier), nicht halben Tage (Soll)
                                {
                                    mdSummeMonatsstunden[((lzeit.datum.Year - 2000) * 100) + iMonat] += lzeit.dauer;
                                }
                                else // Buchung
                                {
                                    mdSummeMonatsstunden[((lzeit.datum.Year - 2000) * 100) + iMonat] += BerechnungArbeitszeit_double(lzeit);
                                }
                            }
                        } //foreach

                        // Wenn kein Soll vorhanden ist was Ersatzeit anzeigt!
                        //
                        if (lzeiterfassungsollvergangenheit.Count() == 0)
                        {
                            // Appends the remaining unbooked planned entries after the booked
                            // slots, starting at slot iz with ikst as the last cost centre.
                            // IstVorhanden true keeps the captions of slot 0 when that list is
                            // empty.
                            DatenLesenSoll(true, iz, ikst,  za, webApi.benutzerEinstellungen.Firma, sPnr, lzeiterfassungsoll);
                        }
                    } // (gebuchte Zeiten)
                    else
                    {
                        //kein Soll in die Vergangenheit
                        if (za.datum.Date >= System.DateTime.Now.Date)
                        {
                            // Today without bookings shows its planned entries.
                            DatenLesenSoll(false, 0, -1, za, webApi.benutzerEinstellungen.Firma, sPnr, mdb.getZeiterfassungSoll(fa, 0, sPnr, za.datum, ""));
                        }
                        else 
                                //Kommt/Geht bzw. nur Soll in der Vergangenheit
                        {
                            // A past day without bookings shows no captions.
                            za.beginn_bez[0] = ""; za.soll_bez[0] = "";  za.ist_bez[0] = "";
                        }
                    } //(else)

                } // (gebuchte Zeiten)

                // Saturdays and Sundays get an AliceBlue background; werktag is set true on every
                // day.
                if (za.datum.DayOfWeek == DayOfWeek.Sunday || za.datum.DayOfWeek == DayOfWeek.Saturday)  // Samstag oder Sonntags-Hintergrund
                {
                    za.werktag = true;
                    za.ColorBackgroundTag = Colors.AliceBlue;
                }
                else
                {
                    za.werktag = true;
                }
                mlza.Add(za);

                // "Today" here comes from base_.DatumEuropa(), while the future-day check above
                // uses System.DateTime.Now.
                if (za.datum == base_.DatumEuropa().Date) // vorbelegen oder auf den Tag positionieren
                {
                    mAktZa = za;
                }

            } //for
            // The list gets the sorted sequence, not mlza itself.
            MyListView.ItemsSource = mlza.OrderBy(x => x.datum).ThenBy(t => t.beginn);
            if (base_.getInternet(true))
            {
                Title = msTitle;
            }
            else
            {
                Title = msTitle + Deklarationen.GarraRio_Offline;
            }
            // Shows the sum for the first month in the list and, through MonatssummeAnzeigen,
            // hides the sync spinner.
            MonatssummeAnzeigen(dtStart.Year, dtStart.Month);
        }
        catch (Exception ex) { base_.LogError(msLog + ".DatenLesen", ex.Message, "", false); return false; }

        return true;
    }
	protected override void OnAppearing()
	{
        // The spinner started below is hidden by MonatssummeAnzeigen, which runs at the end of a
        // successful DatenLesen or when a row scrolls out of view.
        base.OnAppearing();
        try
        {

          
            ZeitSyncKreis.IsVisible = true;
            ZeitSyncKreis.IsRunning = true;
            ZeitSyncKreis.BackgroundColor = Colors.LightGray;
            // A new WebApi on every appearance, so changed user settings are picked up each time
            // the page shows.
            webApi = new WebApi();
            if (mdb == null)
            {
                mdb = new DB();
            }
            // The handler is taken off first, so repeated appearances leave one subscription.
            MyListView.Refreshing -= MyListView_Refreshing;
            MyListView.Refreshing += MyListView_Refreshing;

            mListViewDatum = base_.DatumEuropa().Date; // App. OnStart muss auch bei relaunch gesetzt werden

            if (base_.getInternet(true))
            {
                Title = msTitle;
            }
            else
            {
                Title = msTitle + Deklarationen.GarraRio_Offline;

            }
        }
        catch (Exception ex) { base_.LogError(msLog + ".OnAppearing1", ex.Message, "", false); }

        try
        {
            // Not awaited: OnAppearing carries on while the sync runs, so the month-sum panel can
            // become visible before data arrive. Failures inside the sync are logged by
            // DatenSyncAsync itself.
            DatenSyncAsync();
            if (webApi.benutzerEinstellungen.MonatssummeArbeitsplan)
            {
				slSummeMonat.IsVisible = true;

			}
        }
        catch (Exception ex) { base_.LogError(msLog + ".OnAppearing2", ex.Message, "", false); }
    }
    /// <summary>
    /// As rows scroll out of view, the month-sum label switches to the month of the row that just
    /// left the screen.
    /// </summary>
    private void MyListView_Disappearing(object sender, ItemVisibilityEventArgs e)
    {
        try
        {
            var item = (ZeiterfassungArbeitsplan)e.Item;
            MonatssummeAnzeigen(item.datum.Year, item.datum.Month);
        }
        catch (Exception ex) { base_.LogError(msLog + ".MyListView_Disappearing", ex.Message, "", false); }
    }
    /// <summary>
    /// Reads the sum at (iJahr-2000)*100+iMonat and formats it with DecimalToTime, so 165.5 hours
    /// for May 2024 (slot 2405) shows "165:30". The spinner is hidden whether or not the month sum
    /// is enabled.
    /// </summary>
    private void MonatssummeAnzeigen(int iJahr,int iMonat)
        {
        try
        {
            if (webApi.benutzerEinstellungen!= null && webApi.benutzerEinstellungen.MonatssummeArbeitsplan)
            {
                //Monatsname
                string sMonatsname = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(iMonat);
                lblSummeMonat.Text = "Summe Ist-Stunden " + sMonatsname + ":";
                lblStunden.Text = DecimalToTime(mdSummeMonatsstunden[((iJahr - 2000) * 100) + iMonat]);
            }
            ZeitSyncKreis.IsVisible = false;
        }
        catch (Exception ex) { base_.LogError(msLog + ".MonatssummeAnzeigen", ex.Message, "", false); }
    }
     private  void MyListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
    {
        try
        {
			if (webApi.benutzerEinstellungen != null)
			{
				if (!webApi.benutzerEinstellungen.MonatssummeArbeitsplan)
				{
					
				}
			}
		}
        catch (Exception ex) { base_.LogError(msLog + ".OnAppearing2", ex.Message, "", false); }
    }

    /// <summary>
    /// Hours between begin and end minus pauses, formatted by DecimalToTime. An end before the
    /// begin counts as crossing midnight, so 22:00–06:00 gives -16 + 24 = 8. With bNurSollPause
    /// only the total pause field counts; otherwise pauses 1 to 5 are summed, all in minutes. For
    /// example, 08:00–16:30 with pause1 "30" gives 8.5 - 0.5 = 8, shown as "08:00".
    /// </summary>
    private string BerechnungArbeitszeit(Zeiterfassung zeit, bool bNurSollPause)
    {
        string sArbeitszeit = "";
        try
        {
            double dArbeitszeit = 0; //Stunden
            if (zeit.ende.Length > 0)
            {
                dArbeitszeit = DateTime.Parse(zeit.ende).Subtract(DateTime.Parse(zeit.beginn)).TotalMinutes / 60;
                if (DateTime.Parse(zeit.beginn) > DateTime.Parse(zeit.ende))
                {
                    dArbeitszeit = dArbeitszeit + 24; //über Mitternacht: +24 Stunden
                }
            }

            if (bNurSollPause)
            {
                //Pause: GarraRio übergibt die gesamte Pause an die erste Pause. Die anderen Pausen sind immer '0'

                //13.02.2023: Soll-Zeit bezogen auf die Anzeige - ist kein Ist-Zeit
                if (zeit.pause.Length > 0)
                {
                    dArbeitszeit -= base_.NullCut.Double_(zeit.pause) / 60;
                }
            }
            else
            {
                if (zeit.pause1.Length > 0 | zeit.pause2.Length > 0 | zeit.pause3.Length > 0 | zeit.pause4.Length > 0 | zeit.pause5.Length > 0)
                {
                    dArbeitszeit -= (base_.NullCut.Double_(zeit.pause1) + base_.NullCut.Double_(zeit.pause2) + base_.NullCut.Double_(zeit.pause3) + base_.NullCut.Double_(zeit.pause4) + base_.NullCut.Double_(zeit.pause5)) / 60;
                }
            }
            // An empty end gives zero hours minus any pauses, which is never positive, so such a
            // booking reads "0:00"; a parse error skips this and returns "".
            if (dArbeitszeit > 0 | zeit.ende.Length > 0)
            {
                sArbeitszeit = DecimalToTime(dArbeitszeit);
            }
            else
            {
                sArbeitszeit = "0:00";
            }
        }

        catch (Exception ex) { base_.LogError(msLog + ".BerechnungArbeitszeit", ex.Message, "", false); }
        return sArbeitszeit;
    }
}

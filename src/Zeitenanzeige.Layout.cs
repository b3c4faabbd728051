/*
 * Builds the timesheet page in code and handles its data refresh, hour arithmetic and vacation
 * context actions. InitializeComponent creates a send toolbar button, a hidden busy indicator, a
 * list whose cells render one day in up to 15 bound slots, and a hidden monthly-sum footer. The
 * pull-to-refresh handler guards with mbRefreshing and starts DatenSyncAsync_, which moves
 * mListViewDatum back one month, asks webApi for that range and reloads through DatenLesen on
 * success. The calculation helpers turn begin and end time strings and pause minutes into hours,
 * adding 24 when a shift crosses midnight. The cell context menu passes the row date to handlers
 * that open UrlaubPage for a request or a cancellation.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CaltaRo.Models;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using System.Diagnostics.Contracts;
using CaltaRo.Datenbank;
using Microsoft.Maui.Controls.Platform;

namespace CaltaRo;

public partial class Zeitenanzeige : ContentPage
{
	#region Fields

	/// <summary>
	/// Wired to Senden_Clicked in InitializeComponent; ZeitSyncKreis below is created stopped and
	/// hidden.
	/// </summary>
	private ToolbarItem ZeitSync;
	private ActivityIndicator ZeitSyncKreis;
	private ListView MyListView;
	/// <summary>
	/// Footer row that holds lblSummeMonat and lblStunden; it starts hidden and both labels start
	/// with empty text.
	/// </summary>
	private StackLayout slSummeMonat;
	private Label lblSummeMonat;
	private Label lblStunden;

	#endregion

	#region Layout

	/// <summary>
	/// Each cell builds 15 slots. Slot 0 is always shown and adds the day number, short weekday and
	/// a colour marker visible only on workdays, while slots 1 to 14 show only when kst[i] or
	/// zeit[i] is true. Every slot binds indexed paths such as beginn[i] and ColorSync[i], so the
	/// item type must offer those members for indices 0 to 14.
	/// </summary>
	private void InitializeComponent()
	{
		Color blau = Color.FromRgb(25, 118, 210);
		BackgroundColor = blau;

		ZeitSync = new ToolbarItem
		{
			Text = "Senden"
		};
		ZeitSync.Clicked += Senden_Clicked;
		ToolbarItems.Add(ZeitSync);

		StackLayout slHaupt = new();

		ZeitSyncKreis = new ActivityIndicator
		{
			IsRunning = false,
			BackgroundColor = Colors.LightGray,
			IsVisible = false
		};
		if (Application.Current != null && Application.Current.Resources.TryGetValue("ObveLixRot", out object oFarbe))
		{
			ZeitSyncKreis.Color = (Color)oFarbe;
		}
		slHaupt.Children.Add(ZeitSyncKreis);

		MyListView = new ListView
		{
			BackgroundColor = Colors.LightGray,
			HasUnevenRows = true,
			IsPullToRefreshEnabled = true
		};
		MyListView.ItemAppearing += MyListView_ItemAppearing;
		MyListView.ItemDisappearing += MyListView_Disappearing;

		// Ein Tag je Zeile: Monat, dann je belegtem Platz (max. 15) Kostenstelle, Beginn-Ende, Soll und Ist, Grund
		MyListView.ItemTemplate = new DataTemplate(() =>
		{
			StackLayout slTag = new()
			{
				Margin = new Thickness(0, 1, 0, 0),
				Padding = new Thickness(8),
				Spacing = 0
			};
			slTag.SetBinding(BackgroundColorProperty, "ColorBackgroundTag");

			Label lblMonat = new()
			{
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center,
				TextColor = Colors.Black
			};
			lblMonat.SetBinding(IsVisibleProperty, "monatvisible");
			lblMonat.SetBinding(Label.TextProperty, "monat");
			slTag.Children.Add(lblMonat);

			for (int i = 0; i < 15; i++)
			{
				Grid gridKst = new()
				{
					Padding = new Thickness(0),
					RowSpacing = 0,
					ColumnSpacing = 0,
					ColumnDefinitions = { new ColumnDefinition(25), new ColumnDefinition(10), new ColumnDefinition(GridLength.Star) }
				};
				Grid gridZeit = new()
				{
					Padding = new Thickness(0),
					RowSpacing = 0,
					ColumnSpacing = 0,
					RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) },
					ColumnDefinitions = { new ColumnDefinition(25), new ColumnDefinition(10), new ColumnDefinition(45), new ColumnDefinition(10), new ColumnDefinition(45),
						new ColumnDefinition(GridLength.Star), new ColumnDefinition(50), new ColumnDefinition(50) }
				};
				// Platz 0 ist die Kopfzeile des Tages, weitere Plätze nur, wenn belegt
				if (i == 0)
				{
					Label lblTag = new()
					{
						FontSize = 16,
						VerticalOptions = LayoutOptions.Center,
						TextColor = Colors.Black
					};
					lblTag.SetBinding(Label.TextProperty, new Binding("datum", stringFormat: "{0:dd}"));
					gridKst.Add(lblTag, 0, 0);

					Label lblWochentag = new()
					{
						FontSize = 12,
						VerticalOptions = LayoutOptions.Center,
						TextColor = Colors.Black
					};
					lblWochentag.SetBinding(Label.TextProperty, new Binding("datum", stringFormat: "{0:ddd}"));
					gridZeit.Add(lblWochentag, 0, 1);

					foreach (Grid grid in new[] { gridKst, gridZeit })
					{
						Label lblFarbe = new()
						{
							FontSize = 16,
							Text = " "
						};
						lblFarbe.SetBinding(IsVisibleProperty, "werktag");
						lblFarbe.SetBinding(BackgroundColorProperty, "ColorBackground");
						grid.Add(lblFarbe, 1, grid == gridZeit ? 1 : 0);
					}
				}
				else
				{
					gridKst.SetBinding(IsVisibleProperty, "kst[" + i + "]");
					gridZeit.SetBinding(IsVisibleProperty, "zeit[" + i + "]");
				}

				Label lblKst = new()
				{
					FontSize = 12,
					Margin = new Thickness(5, 0, 0, 0),
					VerticalOptions = LayoutOptions.Center,
					TextColor = Colors.Black,
					MaxLines = 1
				};
				lblKst.SetBinding(Label.TextProperty, "kstbez[" + i + "]");
				gridKst.Add(lblKst, 2, 0);
				slTag.Children.Add(gridKst);

				// Zeile 0: Überschriften, Zeile 1: Beginn - Ende, Pause, Soll, Ist
				(string sFeld, int iSpalte, int iZeile, string sFarbe)[] felder =
				{
					("beginn_bez", 2, 0, ""), ("soll_bez", 6, 0, ""), ("ist_bez", 7, 0, ""),
					("beginn", 2, 1, "ColorSync"), ("bindestrich", 3, 1, "ColorSync"), ("ende", 4, 1, "ColorSync"),
					("pause_gesamt", 5, 1, ""), ("dauersoll", 6, 1, "ColorTextSoll"), ("dauer", 7, 1, "ColorDauerIstSync")
				};
				foreach (var feld in felder)
				{
					Label lblFeld = new()
					{
						FontSize = feld.iZeile == 0 ? 10 : 12,
						Margin = new Thickness(feld.iSpalte == 2 ? 5 : 0, 0, 0, 0),
						HorizontalOptions = feld.iSpalte >= 6 ? LayoutOptions.End : LayoutOptions.Start,
						VerticalOptions = LayoutOptions.Center,
						FontAttributes = feld.sFeld.Equals("dauer") ? FontAttributes.Bold : FontAttributes.None,
						TextColor = Colors.Black,
						MaxLines = 1
					};
					lblFeld.SetBinding(Label.TextProperty, feld.sFeld + "[" + i + "]");
					if (feld.sFarbe.Length > 0)
					{
						lblFeld.SetBinding(Label.TextColorProperty, feld.sFarbe + "[" + i + "]");
					}
					gridZeit.Add(lblFeld, feld.iSpalte, feld.iZeile);
				}
				slTag.Children.Add(gridZeit);

				Label lblGrund = new()
				{
					FontSize = 12,
					Margin = new Thickness(40, 0, 0, 0),
					TextColor = Colors.Black
				};
				lblGrund.SetBinding(IsVisibleProperty, "grund_sichtbar[" + i + "]");
				lblGrund.SetBinding(Label.TextProperty, "grund[" + i + "]");
				slTag.Children.Add(lblGrund);
			}

			ViewCell vcTag = new()
			{
				View = slTag
			};

			// Urlaub für den Tag beantragen oder stornieren (CommandParameter = Datum der Zeile)
			MenuItem miBeantragen = new()
			{
				Text = "beantragen"
			};
			miBeantragen.SetBinding(MenuItem.CommandParameterProperty, "datum");
			miBeantragen.Clicked += OnUrlaubBeantragen;
			vcTag.ContextActions.Add(miBeantragen);

			MenuItem miStornieren = new()
			{
				Text = "stornieren"
			};
			miStornieren.SetBinding(MenuItem.CommandParameterProperty, "datum");
			miStornieren.Clicked += OnUrlaubStornieren;
			vcTag.ContextActions.Add(miStornieren);

			return vcTag;
		});
		slHaupt.Children.Add(MyListView);

		slSummeMonat = new StackLayout
		{
			BackgroundColor = blau,
			IsVisible = false,
			Orientation = StackOrientation.Horizontal,
			HorizontalOptions = LayoutOptions.End,
			VerticalOptions = LayoutOptions.Center,
			Padding = new Thickness(10, 0, 10, 10)
		};

		lblSummeMonat = new Label
		{
			Text = "",
			VerticalOptions = LayoutOptions.Start,
			HorizontalOptions = LayoutOptions.Start,
			HeightRequest = 20,
			TextColor = Colors.White
		};
		ContentView cvSummeMonat = new()
		{
			Padding = new Thickness(0),
			HorizontalOptions = LayoutOptions.End,
			Content = lblSummeMonat
		};
		slSummeMonat.Children.Add(cvSummeMonat);

		lblStunden = new Label
		{
			Text = "",
			VerticalOptions = LayoutOptions.End,
			HorizontalOptions = LayoutOptions.End,
			HeightRequest = 20,
			TextColor = Colors.White
		};
		ContentView cvStunden = new()
		{
			Padding = new Thickness(0),
			Content = lblStunden
		};
		slSummeMonat.Children.Add(cvStunden);

		slHaupt.Children.Add(slSummeMonat);

		Content = slHaupt;
	}

	#endregion

	#region Calculations

	/// <summary>
	/// Berechnung Arbeitsszeit von Zeiterfassung als double
	/// </summary>
	/// <param name="zeit">Zeiterfassung</param>
	/// <returns>Arbeitszeit als double</returns>
	private double BerechnungArbeitszeit_double
		(
		Zeiterfassung zeit
		)
	{
		// Stays 0 when parsing throws, or when no end time is set, so an open entry yields 0.
		double zeitFormatted = 0;

		try
		{
			double dArbeitszeit = 0;
			if (zeit.ende.Length > 0)
			{
				// Hours between the parsed times; for example 22:00 to 06:00 gives -16, and the
				// next step adds 24 to make 8 hours across midnight.
				dArbeitszeit = ((DateTime.Parse(zeit.ende).Subtract(DateTime.Parse(zeit.beginn))).TotalMinutes) / 60;

				if (DateTime.Parse(zeit.beginn) > DateTime.Parse(zeit.ende))
				{
					dArbeitszeit += 24;
				}
			}

			// When pause1 is set, the minutes in zeit.pause are converted to hours and subtracted.
			if (zeit.pause1.Length > 0)
			{
				dArbeitszeit -= Services.base_.NullCut.Double_(zeit.pause) / 60;
			}
			if (dArbeitszeit > 0 | zeit.ende.Length > 0)
			{
				zeitFormatted = dArbeitszeit;
			}

		}
		catch (Exception ex)
		{
			Services.base_.LogError(msLog + ".BerechnungArbeitszeit", ex.Message, "");
		}

		return zeitFormatted;
	}

	/// <summary>
	/// Berechnung Gesamtpause von Zeiterfassung
	/// </summary>
	/// <param name="pause"></param>
	/// <param name="pause1"></param>
	/// <param name="pause2"></param>
	/// <param name="pause3"></param>
	/// <param name="pause4"></param>
	/// <param name="pause5"></param>
	/// <returns>Pause als string</returns>
	/// 
	private string PauseGesamtBerechnen(string pause, string pause1, string pause2, string pause3, string pause4, string pause5)
	{
		string sGesamt = "";
		double dGesamtStunden = 0;

		try
		{
			// Each non-empty pause string is read as minutes and added in hours; for example 30
			// and 15 give 0.75.
			if (pause1.Length > 0)
			{
				dGesamtStunden += Services.base_.NullCut.Double_(pause1) / 60;
			}
			if (pause2.Length > 0)
			{
				dGesamtStunden += Services.base_.NullCut.Double_(pause2) / 60;
			}
			if (pause3.Length > 0)
			{
				dGesamtStunden += Services.base_.NullCut.Double_(pause3) / 60;
			}
			if (pause4.Length > 0)
			{
				dGesamtStunden += Services.base_.NullCut.Double_(pause4) / 60;
			}
				if (pause5.Length > 0)
				{
					dGesamtStunden += Services.base_.NullCut.Double_(pause5) / 60;
				}

				// No pause at all leaves the result empty instead of a zero pause text.
				if (dGesamtStunden > 0)
			{
				sGesamt = "   Pause " + DecimalToTime(dGesamtStunden);
			}
		}
		catch (Exception ex)
		{
			Services.base_.LogError(msLog + ".PauseGesamtBerechnen", ex.Message, "");
		}

		return sGesamt;
	}

	/// <summary>
	/// Works like BerechnungArbeitszeit_double but subtracts each of the five pause fields and
	/// returns text; for example 08:00 to 16:30 with pause1 30 gives 8.5 - 0.5 = 8, returned as
	/// "8".
	/// </summary>
	public static string BerechnungArbeitszeit
		(
		string beginn,
		string ende,
		string pause1,
		string pause2,
		string pause3,
		string pause4,
		string pause5
		)
	{
		// Stays empty if a time fails to parse or no end time is given.
		string sArbeitszeitFormatted = "";

		try
		{
			double dArbeitszeit = 0;
			if (ende.Length > 0)
			{
				dArbeitszeit = ((DateTime.Parse(ende).Subtract(DateTime.Parse(beginn))).TotalMinutes) / 60;

				if (DateTime.Parse(beginn) > DateTime.Parse(ende))
				{
					dArbeitszeit += 24;
				}
			}

			if (pause1.Length > 0)
			{
				dArbeitszeit -= Services.base_.NullCut.Double_(pause1) / 60;
			}
			if (pause2.Length > 0)
			{
				dArbeitszeit -= Services.base_.NullCut.Double_(pause2) / 60;
			}
			if (pause3.Length > 0)
			{
				dArbeitszeit -= Services.base_.NullCut.Double_(pause3) / 60;
			}
			if (pause4.Length > 0)
			{
				dArbeitszeit -= Services.base_.NullCut.Double_(pause4) / 60;
			}
			if (pause5.Length > 0)
			{
				dArbeitszeit -= Services.base_.NullCut.Double_(pause5) / 60;
			}

			if (dArbeitszeit > 0 | ende.Length > 0)
			{
				// Rounded to two decimals and formatted with the current culture, so whole numbers
				// carry no decimals.
				sArbeitszeitFormatted = Math.Round(dArbeitszeit, 2).ToString();
			}
			// Only an exact zero is padded to "0,00"; other values keep their own format.
			if (sArbeitszeitFormatted.Equals("0"))
			{
				sArbeitszeitFormatted = "0,00";
			}
		}
		catch (Exception ex)
		{
			Services.base_.LogError(msLog + ".BerechnungArbeitszeit", ex.Message, "");
		}

		return sArbeitszeitFormatted;
	}

	#endregion

	#region Events

	private async Task DatenSyncAsync_()
	{

		try
		{
			int iMaxMonth = 0;
			bool bolMonatSync = true;
			if (webApi.benutzerEinstellungen != null)
			{
				if (webApi.benutzerEinstellungen.MonatsZurueckArbeitsplan > 0)
				{
					iMaxMonth = webApi.benutzerEinstellungen.MonatsZurueckArbeitsplan;
				}
			}
			DateTime dMindestDatum = mListViewDatum.AddMonths(-1);
			if (iMaxMonth > 0)
			{
				DateTime dActuelDatum = DateTime.Now;
				dActuelDatum = dActuelDatum.AddDays(-DateTime.Now.Day);
				// Counts months in 30-day steps between the last day of the previous month and the
				// last day of the month before dMindestDatum; for example mid-June against 10
				// March compares 31 May with the end of February, 92 days, which rounds to 3.
				int iDiffMonat = Convert.ToInt32((dActuelDatum.Subtract(dMindestDatum.AddDays(-dMindestDatum.Day))).TotalDays / 30);
				// Going back further than MonatsZurueckArbeitsplan months skips the server read,
				// and only the refresh state is reset.
				if (iDiffMonat > iMaxMonth)
				{
					bolMonatSync = false;
				}
			}

			if (bolMonatSync)
			{
				// One calendar month back from the current list date, taken before mListViewDatum
				// moves to the first of the earlier month.
				int iTage = (int)(mListViewDatum.Date - dMindestDatum.Date).TotalDays;
				mListViewDatum = new DateTime(dMindestDatum.Year, dMindestDatum.Month, 1);
				// A value of -1 marks the first sync: it becomes the day of the month seven days
				// before today's European date, for example 13 on the 20th, or 0 in the first
				// seven days, lengthening the read range; after the read it is reset to 0.
				if (miTageSync == -1)
				{
					int tageSync = -7;
					if (Services.base_.DatumEuropa().Day > tageSync * -1)
					{
						miTageSync = Services.base_.DatumEuropa().AddDays(tageSync).Day;
					}
					else
					{
						miTageSync = 0;
					}
				}

				// The list is reloaded only when the server read succeeds; the pull-down indicator
				// and the busy flag are reset in every case.
				if (await webApi.DatenLesenAsyncSoll(mListViewDatum, iTage + miTageSync))
				{
					DatenLesen();
				}
				MyListView.EndRefresh();
				mbRefreshing = false;

				miTageSync = 0;
			}
			else
			{
				MyListView.EndRefresh();
				mbRefreshing = false;
			}
		}
		catch (Exception ex)
		{
			Services.base_.LogError(msLog + ".DatenSyncAsync", ex.Message, "");
			MyListView.EndRefresh();
			mbRefreshing = false;
		}
	}

	private void MyListView_Refreshing(object sender, EventArgs e)
    {
        try
        {
            // The flag stops a second sync while one runs; DatenSyncAsync_ is started without
            // awaiting and clears the flag itself on each of its paths.
            if (!mbRefreshing)
            {
                mbRefreshing = true;
                DatenSyncAsync_();
            }
        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".MyListView_Refreshing", ex.Message, "");
        }
    }

    public void OnUrlaubStornieren(object sender, EventArgs e)
    {
        try
        {

            var mi = ((MenuItem)sender);
            string mcPersonalnummer = webApi.benutzerEinstellungen.Personalnummer;
            string mcFirma = webApi.benutzerEinstellungen.Firma;

            ObservableCollection<ZeiterfassungSoll> lzsUrlaub;
            lzsUrlaub = mdb.getZeiterfassungSoll(mcFirma, 0, mcPersonalnummer, Convert.ToDateTime(mi.CommandParameter), "U");
            bool bolUrlaubKorrigiert = false;
			DateTime dUrlaubBeginn;
			DateTime dUrlaubEnde;

			// The database must hold a U entry for the tapped date before mlza is searched.
			if (lzsUrlaub.Count > 0)
            {
                dUrlaubBeginn = (Convert.ToDateTime(mi.CommandParameter)).Date;
                dUrlaubEnde = (Convert.ToDateTime(mi.CommandParameter)).Date;

                // The entry matching the date is extended forward and backward while neighbouring
                // entries carry UB, UG or U; for example, if positions 4 to 6 carry those symbols
                // and 3 and 7 do not, tapping position 5 yields the dates of positions 4 and 6.
                for (int i = 0; i < mlza.Count; i++)
                {
                    if ((mlza.ElementAt(i).symbol.Equals("UB") | mlza.ElementAt(i).symbol.Equals("UG") | mlza.ElementAt(i).symbol.Equals("U"))
                        & mlza.ElementAt(i).datum.Date.Equals(dUrlaubEnde))
                    {
                        for (int j = i; j < mlza.Count; j++)
                        {
                            if (!(mlza.ElementAt(j).symbol.Equals("UB") | mlza.ElementAt(j).symbol.Equals("UG") | mlza.ElementAt(j).symbol.Equals("U")))
							{
								break;
							}
							dUrlaubEnde = mlza.ElementAt(j).datum;
							bolUrlaubKorrigiert = true;
						}
						for (int x = i; x >= 0; x--)
						{
							if (!(mlza.ElementAt(x).symbol.Equals("UB") | mlza.ElementAt(x).symbol.Equals("UG") | mlza.ElementAt(x).symbol.Equals("U")))
							{
								break;
							}
							dUrlaubBeginn = mlza.ElementAt(x).datum;
							bolUrlaubKorrigiert = true;
						}
						break;
                    }
                }

                if (bolUrlaubKorrigiert)
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        UrlaubPage pWin = new(Deklarationen.UrlaubsantragStorno, dUrlaubBeginn.Date, dUrlaubEnde.Date);

                        await Navigation.PushAsync(pWin, true);
                    });
                }
            }
            // Also reached when the database has entries but no vacation symbol matches the date
            // in mlza.
            if (!bolUrlaubKorrigiert)
            {
                DisplayAlert("Urlaub stornieren", "Es wurde kein Urlaub zum stornieren gefunden.", "OK");
            }

        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".OnUrlaubStornieren", ex.Message, "");
        }
    }

    public void OnUrlaubBeantragen(object sender, EventArgs e)
    {
        try
        {
            // The tapped row date is used as both start and end of the request; navigation is
            // dispatched to the main thread.
            var mi = ((MenuItem)sender);
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                UrlaubPage pWin = new(Deklarationen.Urlaubsantrag, (Convert.ToDateTime(mi.CommandParameter)).Date,
                    (Convert.ToDateTime(mi.CommandParameter)).Date);

                await Navigation.PushAsync(pWin, true);
            });

        }
        catch (Exception ex)
        {
            Services.base_.LogError(msLog + ".OnUrlaubBeantragen", ex.Message, "");
        }
    }

    #endregion


}

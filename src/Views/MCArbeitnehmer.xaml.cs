/*
 * A MAUI page for picking an employee (Models.Arbeitnehmer) for the company in the user settings,
 * with an optional display password in front of the list. OnAppearing creates the WebApi, sets the
 * password flags in Deklarationen, fills lstAn from the local database and then starts
 * DatenLesenANAsync, which reloads lstAn after a web read. The search bar runs Suchleiste, which
 * filters a snapshot of lstAn (Items_) into Items. A tap writes the chosen employee into
 * NFCEinlesen and closes the page. The password flags are static in Deklarationen, so they are
 * shared with other code that reads them.
 */
using static System.Net.Mime.MediaTypeNames;
using static System.Net.WebRequestMethods;
using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;
using CaltaRo.Models;
using CaltaRo.Services;
using CaltaRo.Datenbank;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls.Xaml;


namespace CaltaRo.Views;

//  https://stackoverflow.com/questions/35772063/listview-in-xamarin-forms-with-alternating-row-colors




[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MCArbeitnehmer : ContentPage
{

    /// <summary>
    /// Created anew in each OnAppearing; the password check and both loads read its
    /// benutzerEinstellungen, so OnPasswortClicked relies on OnAppearing having run first.
    /// </summary>
    private WebApi webApi;
    /// <summary>
    /// Stays on the page across reloads and scrolling, so which rows are shaded depends on the
    /// order in which cells appear.
    /// </summary>
    private bool isRowEven;

    Datenbank.DB mdb = new Datenbank.DB();

    private string msAktDatum = base_.DatumEuropa().ToShortDateString();
    private string msLog = "MCArbeitnehmer.";
    private string msTitle = "Arbeitnehmerauswahl";
    #region Globale Variablen Suchleiste
    /// <summary>
    /// Holds the current search result; Suchleiste clears and refills this same instance and binds
    /// it to MyListView.
    /// </summary>
    private ObservableCollection<Models.Arbeitnehmer> Items { get; }
    /// <summary>
    /// Snapshot of lstAn that searches filter from; both loads set it to null so the next search
    /// copies the fresh list.
    /// </summary>
    private ObservableCollection<Models.Arbeitnehmer> Items_ { get; set; }
    #endregion
    #region Globale Variablen ANListe
    IList<Models.Arbeitnehmer> lstAn { get; set; }
    #endregion

    public MCArbeitnehmer()
	{
        try
        {
            InitializeComponent();

            // Wired before Items is created; the handler swallows exceptions itself, while
            // Suchleiste logs its own.
            searchResults.TextChanged += OnTextChanged;

            Items = new ObservableCollection<Models.Arbeitnehmer>();
        }
        catch (Exception ex)
        {
            _ = Services.base_.LogError(msLog + ".MCArbeitnehmer", ex.Message, "");
        }

    }

    /// <summary>
    /// Runs after the local load in OnAppearing and, if the web read reports success, reads the
    /// list again from the local database and rebinds it under the same password rule.
    /// </summary>
    async Task DatenLesenANAsync()
    {
        // https://stackoverflow.com/questions/17661021/how-do-you-implement-a-deferred-task-in-an-async-method

        try
        {
            // httpService
            if (await webApi.DatenLesenArbeitnehmer("", true, true))
            {

                lstAn=mdb.getArbeitnehmer(webApi.benutzerEinstellungen.Firma, true);
                Items_ = null;
                // Without a confirmed password the list stays empty even though lstAn is filled,
                // so OnPasswortClicked can bind it later without reloading.
                if(!CaltaRo.Models.Deklarationen.gbPasswortSchutzANOK)
                {
                    MyListView.ItemsSource = null;
                }
                else
                {
                    MyListView.ItemsSource = lstAn;
                }
            }
        }

        catch (Exception ex)
        {
            _ = Services.base_.LogError(msLog + ".DatenLesenANAsync", ex.Message, "");
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        try
        {

            #region inicialisierungen Datum und Time
            // Subscribed while the page is shown; OnDisappearing removes it.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            webApi = new WebApi();
            // Any non-empty display password in the settings turns protection on; an empty one
            // turns it off for this visit.
            if (base_.NullCut.String_(webApi.benutzerEinstellungen.AnzeigePsw).Length>0)
            {
                CaltaRo.Models.Deklarationen.gbPasswortSchutzAN = true;
            }
            else
            {
                CaltaRo.Models.Deklarationen.gbPasswortSchutzAN = false;
            }


            msTitle = "Arbeitnehmerauswahl";

            // Protection that is on but not yet confirmed shows the password panel and hides the
            // search bar; in every other case only the search bar is made visible.
            if(CaltaRo.Models.Deklarationen.gbPasswortSchutzAN & !CaltaRo.Models.Deklarationen.gbPasswortSchutzANOK)
            {
                slPasswortEingabe.IsVisible = true;
                slSearchResults.IsVisible = false;
            }

            else
            {
                slSearchResults.IsVisible = true;
            }

            try
            {
                // Fills the list from the local database straight away, before the web read below
                // finishes.
                if (webApi.benutzerEinstellungen != null)
                {
                    lstAn = mdb.getArbeitnehmer(webApi.benutzerEinstellungen.Firma, true);
                    Items_ = null;
                    if (!CaltaRo.Models.Deklarationen.gbPasswortSchutzANOK)
                    {
                        MyListView.ItemsSource = null;
                    }
                    else
                    {
                        MyListView.ItemsSource = lstAn;
                    }
                }
            }
            catch (Exception ex)
            {
                _ = base_.LogError(msLog + ".MCKostenstelle", ex.Message, "");
            }


            #region Überprüfung Internetverbindung
            // Sets the first title; afterwards Connectivity_ConnectivityChanged keeps the offline
            // suffix up to date.
            if (Services.base_.getInternet(true))
            {
                Title = msTitle;
            }
            else
            {
                Title = msTitle + Models.Deklarationen.GarraRio_Offline;
            }
            #endregion

            // Not awaited, so OnAppearing returns while the web read runs; its errors are logged
            // inside DatenLesenANAsync.
            DatenLesenANAsync();

            #endregion

        }
        catch (Exception ex)
        {
            _ = Services.base_.LogError(msLog + ".OnAppearing", ex.Message, "");
        }
    }

    /// <summary>
    /// Compares the input with the stored password ordinally and case-sensitively; a null input
    /// throws and the exception is logged.
    /// </summary>
    private void OnPasswortClicked(object sender, EventArgs args)
    {
        try
        {
            if (txtPasswortEingabe.Text.Equals(webApi.benutzerEinstellungen.AnzeigePsw))
            {
                slPasswortEingabe.IsVisible = false;
                slSearchResults.IsVisible = true;
                // Set on Deklarationen rather than on the page, so later page instances skip the
                // password panel in OnAppearing.
                CaltaRo.Models.Deklarationen.gbPasswortSchutzANOK = true;
                MyListView.ItemsSource = lstAn;
            }
            else
            {
                CaltaRo.Models.Deklarationen.gIMessage.LongAlert("Bitte überprüfen Sie das Kennwort.");
            }
        }
        catch (Exception ex)
        {
            _ = Services.base_.LogError(msLog + ".OnPasswortClicked", ex.Message, "");
        }
    }

    /// <summary>
    /// Shades every second cell that appears, counting from the first, because the flag flips on
    /// each call; the other cells keep their default background.
    /// </summary>
    void Cell_OnAppearing(object sender, EventArgs e)
    {
        try
        {
            if (isRowEven)
            {
                var viewCell = (ViewCell)sender;
                if (viewCell.View != null)
                {
                    viewCell.View.BackgroundColor = Colors.WhiteSmoke;
                }
            }

            isRowEven = !isRowEven;

        }
        catch (Exception ex)
        {
            _ = base_.LogError(msLog + ".Cell_OnAppearing", ex.Message, "");
        }
    }



    #region Suche in Suchleiste
    void OnTextChanged(object sender, EventArgs e)
    {
        try
        {
            var searchBar = (SearchBar)sender;
            Suchleiste(searchBar.Text);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Splits the text at spaces, and an employee is kept only if every non-blank term occurs,
    /// ignoring case, in the last name, first name, personnel number or creation date.
    /// </summary>
    public void Suchleiste(string s)
    {
        try
        {

            // The source list is copied from lstAn on the first search after each reload of lstAn.
            // If lstAn is still null, the copy throws and the error is logged.
            if (Items_ == null)
            {
                Items_ = new ObservableCollection<Models.Arbeitnehmer>(this.lstAn);
            }


            if (s.Length > 0)
            {
                // Example: "an 12" gives the terms "an" and "12"; an employee with the first name
                // Anna and personnel number 1234 matches both and is kept.
                List<string> lstSuchbegriffe = s.Split(' ').ToList();
                var ListeArbeitnehmer_ = new ObservableCollection<Models.Arbeitnehmer>(Items_);
                var NeueListeArbeitnehmer = new ObservableCollection<Models.Arbeitnehmer>();

                foreach (var An in ListeArbeitnehmer_)
                {
                    List<bool> lstSuch = new List<bool>();
                    foreach (String strSuch in lstSuchbegriffe)
                    {
                        // Double spaces produce empty terms, which are skipped; if every term is
                        // blank (text "  "), lstSuch stays empty and no employee is kept.
                        if (strSuch.Trim().Length > 0)
                        {
                            var strSuchU = strSuch.Trim().ToUpper();
                            // The non-short-circuit | evaluates all four fields, so a null
                            // nachname or vorname throws even when another field would match.
                            if (An.nachname.ToUpper().IndexOf(strSuchU) >= 0 | An.vorname.ToUpper().IndexOf(strSuchU) >= 0 | An.Personalnummer.ToString().ToUpper().IndexOf(strSuchU) >= 0 | An.Angelegt_am.ToString().ToUpper().IndexOf(strSuchU) >= 0)
                            {
                                lstSuch.Add(true);
                            }
                            else
                            {
                                lstSuch.Add(false);
                            }
                        }
                    }
                    bool bAlleGefunden = false;
                    if (lstSuch.Count > 0)
                    {
                        bAlleGefunden = true;
                        foreach (var lstb in lstSuch)
                        {
                            if (!lstb)
                            {
                                bAlleGefunden = false; break;
                            }
                        }
                    }
                    if (bAlleGefunden)
                    {
                        NeueListeArbeitnehmer.Add(An);
                    }
                }


                if (NeueListeArbeitnehmer != null)
                {
                    Items.Clear();
                    foreach (var item in new ObservableCollection<Models.Arbeitnehmer>(NeueListeArbeitnehmer))
                        Items.Add(item);
                }
                else
                {
                    Items.Clear();
                    foreach (var item in this.Items_)
                        Items.Add(item);
                }

            }
            else
            {
                Items.Clear();

                foreach (var item in this.Items_)
                    Items.Add(item);
            }
            // & binds tighter than |, so the list shows when the password is confirmed, or when
            // protection is off and the text has more than four characters, spaces included.
            // Example: with protection off, "Mü" hides the list and "Müller" shows it.
            if (CaltaRo.Models.Deklarationen.gbPasswortSchutzANOK | !CaltaRo.Models.Deklarationen.gbPasswortSchutzAN & s.Length > 4)
            {
                MyListView.ItemsSource = Items;
            }
            else
            {
                MyListView.ItemsSource = null;
            }

        }
        catch (Exception ex)
        {
            _ = base_.LogError(msLog + ".Suchleiste", ex.Message, "");
        }

    }
    #endregion

    /// <summary>
    /// Removes the handler added in OnAppearing, so each visit leaves only one subscription in
    /// place.
    /// </summary>
    protected override void OnDisappearing()
    {
        try
        {
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }
        catch (Exception ex)
        {
            _ = Services.base_.LogError(msLog + ".OnDisappearing", ex.Message, "");
        }
        base.OnDisappearing();
    }

    #region Aktualisierung Verbindungsanzeige
    void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
        try
        {
            // Only full internet access counts as online; local-only or constrained access shows
            // the offline suffix.
            if (e.NetworkAccess == NetworkAccess.Internet)
            {
                this.Title = msTitle;
            }
            else
            {
                this.Title = msTitle + Models.Deklarationen.GarraRio_Offline;
            }
        }
        catch (Exception ex)
        {
            _ = Services.base_.LogError(msLog + ".Connectivity_ConnectivityChanged", ex.Message, "");
        }
    }
    #endregion

    /// <summary>
    /// Hands the chosen employee to NFCEinlesen through its static properties and then returns to
    /// the previous page.
    /// </summary>
    async void Handle_ItemTapped(object sender, Microsoft.Maui.Controls.ItemTappedEventArgs e)
    {
        


        #region Aufruf Asynchrone Tätigkeit
        try
        {
            if (e.Item == null)
                return;
            Models.Arbeitnehmer item = (Models.Arbeitnehmer)e.Item;
            NFCEinlesen.Arbeitnehmer = item.Personalnummer.ToString();
            // The outer Trim drops the joining space when one part is empty; for example, "" and
            // "Meier" give "Meier".
            NFCEinlesen.ArbeitnehmerVorZuName = (item.vorname.ToString().Trim() + " " + item.nachname.ToString().Trim()).Trim();
            // The selection is cleared only after the pop animation finishes.
            await Navigation.PopAsync(true);
            //Deselect Item
            ((ListView)sender).SelectedItem = null;
        }
        catch (Exception ex)
        {
            _ = Services.base_.LogError(msLog + ".Handle_ItemTapped", ex.Message, "");
        }
        #endregion

    }

}

/*
 * Shows a list of Kostenstelle entries and lets the user pick one. On each appearance the page
 * creates a new WebApi and binds the locally stored entries at once, if user settings exist. It
 * then sets the title from the internet state and starts a background refresh that rebinds the
 * list when DatenLesenKostenstelle returns true. Tapping a row copies its Kst, bez and
 * GarraRio_Scan into static KstModus fields and pops the page, so the caller reads the choice from
 * KstModus after returning. Each handler logs its errors through base_.LogError instead of
 * throwing them.
 */
using CaltaRo.Datenbank;
using CaltaRo.Models;
using CaltaRo.Services;
using System.Collections.ObjectModel;

namespace CaltaRo;

public partial class MCKostenstelle : ContentPage
{
    WebApi webApi;
    public ObservableCollection<string> Items { get; set; }
    IList<Kostenstelle> lstKst { get; set; }
    DB mdb = new DB();
    private string msAktDatum = base_.DatumEuropa().ToShortDateString();
    /// <summary>
    /// One flag is shared by all cells and flipped in every Cell_OnAppearing, so every second cell
    /// that appears gets the shaded background.
    /// </summary>
    bool isRowEven = false;
    string msLog = "MCKostenstelle.";
    string msTitle = "Kostenstellenauswahl";

    /// <summary>
    /// The connectivity handler is attached while the page is shown (OnAppearing, OnDisappearing),
    /// so the static event does not keep a closed page alive.
    /// </summary>
    public MCKostenstelle()
    {
        InitializeComponent();
    }

    private async Task DatenLesenKstAsync()
    {
        try
        {
            // Only when the web refresh with an empty argument reports true are the entries read
            // again from mdb and rebound; otherwise the list loaded in OnAppearing stays.
            if (await webApi.DatenLesenKostenstelle(""))
            {
                lstKst = mdb.GetKostenstellen(webApi.benutzerEinstellungen.Firma, true);
                MyListView.ItemsSource = lstKst;
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".DatenLesenKstAsync", ex.Message, "");
        }
    }
    protected override void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            // A fresh WebApi is created each time the page is shown, so benutzerEinstellungen is
            // read anew on every appearance.
            webApi = new WebApi();
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            try
            {
                // Local entries for the settings' Firma are bound before any network call, so the
                // list is filled even when offline.
                if (webApi.benutzerEinstellungen != null)
                {
                    lstKst = mdb.GetKostenstellen(webApi.benutzerEinstellungen.Firma, true);
                    MyListView.ItemsSource = lstKst;
                }
            }
            catch (Exception msg)
            {
                base_.LogError(msLog + ".MCKostenstelle", msg.Message, "");
            }

            if (base_.getInternet())
            {
                Title = msTitle;
            }
            else
            {
                Title = (msTitle + Deklarationen.GarraRio_Offline);
            }

            // OnAppearing does not wait for the refresh, and DatenLesenKstAsync catches its own
            // exceptions, so the discarded task carries no errors.
            _ = DatenLesenKstAsync();
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".OnAppearing", ex.Message, "");
        }
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        try
        {
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".OnDisappearing", ex.Message, "");
        }
    }
    void Cell_OnAppearing(object sender, EventArgs e)
    {
        try
        {
            // Example: the first cell sees false and keeps its default colour, and the flag
            // becomes true. The second cell sees true and gets WhiteSmoke.
            if (isRowEven == true)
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
            base_.LogError(msLog + ".Cell_OnAppearing", ex.Message, "");
        }
    }
    private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
        try
        {
            var access = e.NetworkAccess;
            // Any access other than full Internet, such as Local or ConstrainedInternet, counts as
            // offline and gets the offline suffix.
            if (access == NetworkAccess.Internet)
            {
                Title = msTitle;
            }
            else
            {
                Title = (msTitle + Deklarationen.GarraRio_Offline);
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".Connectivity_ConnectivityChanged", ex.Message, "");
        }
    }

    async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        try
        {
            if (e.Item == null)
                return;

            Kostenstelle kst = (Kostenstelle)e.Item;

            // If bez is null, its ToString call throws; the catch logs it and the page is not
            // popped.
            KstModus.Kostenstelle = kst.Kst.ToString();
            KstModus.KostenstelleBezeichnung = kst.bez.ToString();
            KstModus.GarraRio_Scan = kst.GarraRio_Scan;

            await Navigation.PopAsync();
            ((ListView)sender).SelectedItem = null;
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".Handle_ItemTapped", ex.Message, "");
        }
    }
}

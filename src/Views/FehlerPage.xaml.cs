/*
 * Shows log text read through LogWriter in txtFehler when the page is built, and the button
 * handler deletes the log and empties the field.
 */
using CaltaRo.Models;

namespace CaltaRo.Views;

public partial class FehlerPage : ContentPage
{
	
	public FehlerPage()
	{
		InitializeComponent();
		this.Title = "Protokolle GarraRio";
        try
        {
            LogWriter oLog = new LogWriter("", "", false);
            string sLog = oLog.LogRead(false);
            txtFehler.Text = sLog;
        }
        catch (Exception)
        {
        }
    }

    void OnFehlerButtonClicked(object sender, EventArgs args)
    {
        try
        {
            LogWriter oLog = new LogWriter("", "", false); 
            oLog.LogDelete("");
            // The field is only cleared after LogDelete returns; any exception is swallowed, so a
            // failed delete leaves the shown text unchanged.
            txtFehler.Text = "";
        }
        catch (Exception)
        {
        }
    }
}

using CaltaRo.Services;
using Plugin.NFC;

namespace CaltaRo.Models;

/// <summary>
/// NFC-Leser der App über Plugin.NFC (CrossNFC.Current): jede gelesene Karte setzt serialNumber
/// und löst StartNfCScan aus, solange NfcIsEnabled gesetzt ist.
/// </summary>
public class NFCGarraRio
{
    private static readonly string msLog = "NFCGarraRio";
    private bool mbAbonniert = false;

    public event StartNfCScan StartNfCScan;

    /// <summary>
    /// Seriennummer der zuletzt gelesenen Karte, wie Plugin.NFC sie liefert (z.B. "04:2C:35:...").
    /// </summary>
    public string serialNumber { get; set; } = "";

    /// <summary>
    /// false (z.B. im Ruhezustand der App): gelesene Karten werden nicht gemeldet.
    /// </summary>
    public bool NfcIsEnabled { get; set; } = true;

    /// <summary>
    /// Startet das Lesen, wenn NFC vorhanden und eingeschaltet ist; sonst false.
    /// </summary>
    public bool NFC_StartenAsync()
    {
        bool bGestartet = false;
        try
        {
            if (CrossNFC.Current.IsAvailable && CrossNFC.Current.IsEnabled)
            {
                if (!mbAbonniert)
                {
                    CrossNFC.Current.OnMessageReceived += Current_OnMessageReceived;
                    mbAbonniert = true;
                }
                NfcIsEnabled = true;
                CrossNFC.Current.StartListening();
                bGestartet = true;
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".NFC_StartenAsync", ex.Message);
        }
        return bGestartet;
    }

    private void Current_OnMessageReceived(ITagInfo tagInfo)
    {
        try
        {
            if (NfcIsEnabled)
            {
                serialNumber = tagInfo?.SerialNumber ?? "";
                StartNfCScan?.Invoke();
            }
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".Current_OnMessageReceived", ex.Message);
        }
    }

    public void StopListening()
    {
        try
        {
            CrossNFC.Current.StopListening();
        }
        catch (Exception ex)
        {
            base_.LogError(msLog + ".StopListening", ex.Message);
        }
    }

    /// <summary>
    /// Auf iOS muss das Lesen vom Benutzer gestartet werden; auf Android wird nur (wieder) gelesen.
    /// </summary>
    public Task BeginListeningiOS()
    {
        NFC_StartenAsync();
        return Task.CompletedTask;
    }
}

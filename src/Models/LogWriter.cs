using CaltaRo.Services;

namespace CaltaRo.Models;

/// <summary>
/// Protokolldatei der App im App-Datenordner (FileSystem.AppDataDirectory): base_.LogError
/// schreibt hinein, AboutPage ("Protokoll senden") und FehlerPage lesen und löschen sie.
/// </summary>
internal class LogWriter
{
    private const string msDateiname = "garrario_protokoll.txt";
    private static readonly object mSperre = new object();

    /// <summary>
    /// Mit bSchreiben wird sofort eine Zeile (Ort, Meldung) ins Protokoll geschrieben.
    /// </summary>
    public LogWriter(string sWo, string sMeldung, bool bSchreiben)
    {
        if (bSchreiben)
        {
            LogWrite(sWo, sMeldung);
        }
    }

    private static string Dateipfad()
    {
        string sOrdner;
        try
        {
            sOrdner = FileSystem.Current.AppDataDirectory;
        }
        catch (Exception)
        {
            sOrdner = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }
        Directory.CreateDirectory(sOrdner);
        return Path.Combine(sOrdner, msDateiname);
    }

    private static void LogWrite(string sWo, string sMeldung)
    {
        lock (mSperre)
        {
            File.AppendAllText(Dateipfad(), base_.DatumEuropa().ToString("dd.MM.yyyy HH:mm:ss") + " " + sWo + Deklarationen.LogTag + sMeldung + Environment.NewLine);
        }
    }

    /// <summary>
    /// Gibt das Protokoll zurück ("" wenn keins da ist); mit bNeuesteZuerst die letzte Zeile zuerst.
    /// </summary>
    public string LogRead(bool bNeuesteZuerst = false)
    {
        lock (mSperre)
        {
            string sDatei = Dateipfad();
            if (!File.Exists(sDatei))
            {
                return "";
            }
            string[] asZeilen = File.ReadAllLines(sDatei);
            if (bNeuesteZuerst)
            {
                Array.Reverse(asZeilen);
            }
            return string.Join(Environment.NewLine, asZeilen);
        }
    }

    /// <summary>
    /// Löscht das Protokoll; ein angegebener Grund wird als erste Zeile des neuen Protokolls geschrieben.
    /// </summary>
    public void LogDelete(string sGrund)
    {
        lock (mSperre)
        {
            File.Delete(Dateipfad());
            if (base_.NullCut.String_(sGrund).Length > 0)
            {
                LogWrite("LogDelete", sGrund);
            }
        }
    }
}

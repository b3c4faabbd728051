/*
 * Declares one contract that bundles alerts, paired string getters and setters for stored values,
 * a token reset, an error-log read and an NFC resume hook.
 */
using System;

namespace CaltaRo.Services;

public interface IMessage
{
    void LongAlert(string message);
    void ShortAlert(string message);


    void ResetToken(Boolean bToken);

    string getFirma();
    string getJahr();
    string getKostenstelle();
    string getArbeitsschein();
    string getPosition();
    string getZeit_QR_Code();

    void setFirma(string sFa);
    void setJahr(string sJahr);
    void setKostenstelle(string sKostenstelle);
    void setPosition(string sPosition);
    void setArbeitsschein(string sArbeitsschein);
    void setZeit_QR_Code(string sZeit_QR_Code);

    /// <summary>
    /// Takes sFa and sDatum as strings but the year, Kostenstelle, Arbeitsschein and position as
    /// integers, unlike the string getters and setters above.
    /// </summary>
    void AufrufProTeam(string sFa, int iJahr, int iKostenstelle, int iArbeitsschein, int iPosition, string sDatum);
    string getLesenAndroidErrorLog();

    void CrossNFC_OnResume();



}

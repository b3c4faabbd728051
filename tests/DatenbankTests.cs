/*
 * Tests the phone database directly, without starting the app. Each test points XDG_DATA_HOME at a
 * fresh temporary folder, so the database file is created there and no test sees another's rows.
 * One test checks that WebApi creates the file, reads stored settings, and that Erstellen reports
 * a failed step. The other checks that times and planned times come back newest first.
 */
using CaltaRo.Models;
using CaltaRo.Services;

namespace CaltaRo.Tests;

public class DatenbankTests
{
    [Fact]
    public void WebApi_legt_die_Datenbank_an_und_liest_die_gespeicherten_Einstellungen()
    {
        string ordner = Directory.CreateTempSubdirectory("caltaro-db").FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", ordner);

        // Constructing WebApi creates dbgarrario.db3 in that folder; no settings are stored yet,
        // so BenutzerAngelegt is false.
        var api = new WebApi();

        Assert.True(File.Exists(Path.Combine(ordner, "dbgarrario.db3")));
        Assert.False(api.BenutzerAngelegt);

        new Datenbank.DB().setBenutzer(new BenutzerEinstellungen { Benutzername = "m.muster", Firma = "1", Server = "localhost", Portnummer = "5443", Modul = "402" });

        Assert.True(api.DatenLesenBenutzer());
        Assert.Equal("m.muster", api.benutzerEinstellungen.Benutzername);
        Assert.Equal("5443", api.benutzerEinstellungen.Portnummer);
        Assert.Equal("402", api.benutzerEinstellungen.Modul);

        // Every later start runs the migration again, with nothing left to do; a step that fails (another
        // connection holds the write lock) is reported, not shown as success.
        Assert.True(new Datenbank.DB().Erstellen());
        var sperre = new Datenbank.DB().dbConnection;
        // This connection changes user_version and then holds an open write transaction. The next
        // Erstellen on another connection has to write and cannot, so it returns false.
        sperre.Execute("PRAGMA user_version = 133");
        sperre.BeginTransaction();
        sperre.Execute("UPDATE Ben_Einst SET token = token");
        Assert.False(new Datenbank.DB().Erstellen());
        // The rollback ends the transaction and releases the write lock.
        sperre.Rollback();
    }

    [Fact]
    public void Zeiten_und_Sollzeiten_mehrerer_Tage_kommen_neueste_zuerst()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("caltaro-db").FullName);
        var db = new Datenbank.DB();
        db.Erstellen();
        DateTime heute = DateTime.Today;
        // Rows go in out of order, with two of them today, so the expected order checks both date
        // and start time: today's 12:00 before its 07:00.
        foreach (var (tag, beginn) in new[] { (heute.AddDays(-2), "08:00"), (heute, "07:00"), (heute.AddDays(-1), "09:00"), (heute, "12:00") })
        {
            db.setZeiterfassung(new Zeiterfassung { fa = "1", pnr = 4711, kst = 100, datum = tag, guid = Guid.NewGuid().ToString(), beginn = beginn });
            db.InsertOrReplaceOne(new ZeiterfassungSoll { fa = "1", pnr = 4711, kst = 100, datum = tag, guid = Guid.NewGuid().ToString(), beginn = beginn });
        }

        var neuesteZuerst = new[] { (heute, "12:00"), (heute, "07:00"), (heute.AddDays(-1), "09:00"), (heute.AddDays(-2), "08:00") };
        Assert.Equal(neuesteZuerst, db.getZeiterfassung("1", 0, "4711", default, false, "", false, false).Select(z => (z.datum, z.beginn)));
        Assert.Equal(neuesteZuerst, db.getZeiterfassungSoll("1", 0, "4711", default, "").Select(z => (z.datum, z.beginn)));
    }
}

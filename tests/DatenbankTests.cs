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

        var api = new WebApi();

        Assert.True(File.Exists(Path.Combine(ordner, "dbgarrario.db3")));
        Assert.False(api.BenutzerAngelegt);

        new Datenbank.DB().setBenutzer(new BenutzerEinstellungen { Benutzername = "m.muster", Firma = "1", Server = "localhost", Portnummer = "5443", Modul = "402" });

        Assert.True(api.DatenLesenBenutzer());
        Assert.Equal("m.muster", api.benutzerEinstellungen.Benutzername);
        Assert.Equal("5443", api.benutzerEinstellungen.Portnummer);
        Assert.Equal("402", api.benutzerEinstellungen.Modul);
    }
}

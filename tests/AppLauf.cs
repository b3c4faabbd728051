using Android;
using Android.Content;
using Android.Runtime;
using System.Reflection;
using CaltaRo.Models;
using Microsoft.AspNetCore.Builder;
using Server;

namespace CaltaRo.Tests;

/// <summary>
/// One run of the app as Android starts it (example/ does the same): a fresh data folder, the web-service
/// stand-in on a free localhost port with its example data, then MainApplication and MainActivity.
/// With a module the settings that a passed licence check leaves are stored first, and the start page's
/// check counts as done (Deklarationen.AppStart), so the run begins behind the check.
/// </summary>
internal sealed class AppLauf : IAsyncDisposable
{
    public string Ordner { get; } = Directory.CreateTempSubdirectory("caltaro-app").FullName;
    public WebApplication Server { get; private set; }
    public Daten Daten => Server.Services.GetService(typeof(Daten)) as Daten;
    public int Port { get; private set; }

    static readonly (FieldInfo, object)[] Anfangszustand = typeof(Deklarationen).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
        .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        .Where(f => !f.IsInitOnly && !f.IsLiteral).Select(f => (f, f.GetValue(null))).ToArray();

    public static async Task<AppLauf> Starten(string modul = null, Action<BenutzerEinstellungen> einstellungen = null, Intent intent = null, bool lizenzGeprueft = true)
    {
        var lauf = new AppLauf();
        Phone.Reset();
        NeuerProzess();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", lauf.Ordner);
        string daten = Path.Combine(lauf.Ordner, "daten.json");
        File.Copy(Path.Combine(Projektordner(), "stubs", "Server", "daten.json"), daten);
        lauf.Server = Programm.Start(0, daten, Zertifikatordner());
        lauf.Port = Programm.Port(lauf.Server);

        if (modul != null)
        {
            var ben = new BenutzerEinstellungen
            {
                Benutzername = "m.muster", Kennwort = "geheim", Firma = "1", Personalnummer = "4711", Personalnummer_Name = "Max Muster",
                Server = "localhost", Portnummer = lauf.Port.ToString(), IMEI = "352099001761481", Modul = modul, VersionWebService = "6.0003.107",
                AnmeldungErfolgreich = true, AnmeldungErfolgreichdatum = DateTime.Now,
            };
            einstellungen?.Invoke(ben);
            var db = new Datenbank.DB();
            db.Erstellen();
            db.setBenutzer(ben);
        }

        lauf.hinterDerPruefung = modul != null && lizenzGeprueft;
        await lauf.AppStarten(intent);
        return lauf;
    }

    bool hinterDerPruefung;

    async Task AppStarten(Intent intent)
    {
        new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
        if (hinterDerPruefung)
            Deklarationen.AppStart = true;
        await Phone.Start(new MainActivity(), intent ?? new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher));
    }

    /// <summary>The app is closed and the user opens it again: a new process on the same data folder and service (behind the check if the first start was).</summary>
    public async Task Neustart()
    {
        await Phone.OnUi(() => Microsoft.Maui.Controls.Application.Current.Quit());
        await Phone.Ended;
        NeuerProzess();
        await AppStarten(null);
    }

    /// <summary>A new app process: the app's static state starts as it did at the first start.</summary>
    static void NeuerProzess()
    {
        Deklarationen.mtimerZeit?.Dispose(); // the old process's system timer ends with it
        foreach (var (feld, wert) in Anfangszustand)
            feld.SetValue(null, wert);
    }

    /// <summary>Waits until the condition holds on the UI thread (the app works asynchronously).</summary>
    public static async Task Warten(Func<bool> bedingung, int sekunden = 15, string was = null)
    {
        var ende = DateTime.UtcNow.AddSeconds(sekunden);
        while (!await Phone.OnUi(bedingung))
        {
            if (DateTime.UtcNow > ende)
                throw new TimeoutException("Nicht eingetreten: " + (was ?? "Bedingung") + "\n" + await Phone.OnUi(Phone.ShowScreen)
                    + "\nProtokoll der App:\n" + new LogWriter("", "", false).LogRead());
            await Task.Delay(100);
        }
    }

    /// <summary>A picture file of a QR code with the text, to hold up before the camera.</summary>
    public string QrBild(string text)
    {
        var pixel = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 400, Height = 400, Margin = 2 } }.Write(text);
        using var bild = new SkiaSharp.SKBitmap(new SkiaSharp.SKImageInfo(pixel.Width, pixel.Height, SkiaSharp.SKColorType.Bgra8888));
        System.Runtime.InteropServices.Marshal.Copy(pixel.Pixels, 0, bild.GetPixels(), pixel.Pixels.Length);
        string datei = Path.Combine(Ordner, "qr-" + Guid.NewGuid().ToString("N") + ".png");
        using (var f = File.Create(datei))
            bild.Encode(f, SkiaSharp.SKEncodedImageFormat.Png, 100);
        return datei;
    }

    /// <summary>The page the user sees now.</summary>
    public static Page Seite => Shell.Current?.CurrentPage;

    public async ValueTask DisposeAsync()
    {
        if (!Phone.Ended.IsCompleted)
        {
            try { await Phone.OnUi(() => Microsoft.Maui.Controls.Application.Current?.Quit()); } catch (Phone.PhoneException) { }
            await Task.WhenAny(Phone.Ended, Task.Delay(5000));
        }
        await Server.DisposeAsync();
    }

    static string Projektordner()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
            dir = dir.Parent;
        return dir.FullName;
    }

    /// <summary>The certificate folder the test command trusts through SSL_CERT_DIR (README).</summary>
    static string Zertifikatordner() =>
        (Environment.GetEnvironmentVariable("SSL_CERT_DIR") ?? "").Split(':').FirstOrDefault(d => File.Exists(Path.Combine(d, "cert.pem")))
        ?? throw new InvalidOperationException("SSL_CERT_DIR nennt keinen Ordner mit cert.pem (README: Testbefehl).");
}

// Stand-in for Camera.MAUI's CameraView (the camera preview control): the lens sees the picture file a test
// or try holds up in CameraView.PictureBeforeLens; barcodes in it are decoded while detection is on and the
// camera is started, and TakePhotoAsync returns it.
using Camera.MAUI.ZXingHelper;
using SkiaSharp;

namespace Camera.MAUI;

public enum CameraResult { Success, NoCameraSelected }

public enum ImageFormat { PNG }

/// <summary>One camera of the phone (its back camera).</summary>
public class CameraInfo
{
}

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCameraView(this MauiAppBuilder builder) => builder;
}

public class CameraView : View
{
    /// <summary>Path of the picture held up before the lens (null: nothing). Running cameras see a change at once.</summary>
    public static string PictureBeforeLens { get; set; }

    public event EventHandler CamerasLoaded;
    public event EventHandler<BarcodeEventArgs> BarcodeDetected;

    public CameraInfo Camera { get; set; }
    public List<CameraInfo> Cameras { get; } = new();
    public int NumCamerasDetected => Cameras.Count;
    public bool TorchEnabled { get; set; }
    public float ZoomFactor { get; set; }
    public ZXing.ZXingBarcodeDecoder BarCodeDecoder { get; set; }
    public BarcodeDecodeOptions BarCodeOptions { get; set; }
    public int BarCodeDetectionFrameRate { get; set; } = 10;
    public int BarCodeDetectionMaxThreads { get; set; }
    public bool ControlBarcodeResultDuplicate { get; set; }
    public bool BarCodeDetectionEnabled { get; set; }

    Page page;
    CancellationTokenSource running;
    string lastText;
    (string path, DateTime time, global::ZXing.Result[] results) lastDecode;

    public CameraView() => ParentChanged += (s, e) => FindPage();

    // The cameras are found once the view is on a page that is shown (the real control finds them when its
    // platform view is made); ancestors still without a parent are watched until the page is reached.
    void FindPage()
    {
        Element e = Parent;
        while (e != null && e is not Page && e.Parent != null) e = e.Parent;
        if (e is Page p)
        {
            if (p == page) return;
            if (page != null) page.Appearing -= OnPageAppearing;
            page = p;
            page.Appearing += OnPageAppearing;
        }
        else if (e != null)
        {
            e.ParentChanged -= OnAncestorParentChanged;
            e.ParentChanged += OnAncestorParentChanged;
        }
    }

    void OnAncestorParentChanged(object sender, EventArgs e) => FindPage();

    void OnPageAppearing(object sender, EventArgs e)
    {
        if (Cameras.Count > 0) return;
        Cameras.Add(new CameraInfo());
        // After the page's own appearing code (on the UI thread), as the real control reports once its platform view is up.
        Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread().Dispatch(() => CamerasLoaded?.Invoke(this, EventArgs.Empty));
    }

    public void ForceAutoFocus() { }

    public Task<CameraResult> StartCameraAsync(Size resolution = default)
    {
        if (Camera == null) return Task.FromResult(CameraResult.NoCameraSelected);
        if (running == null)
        {
            running = new CancellationTokenSource();
            var token = running.Token;
            // The camera belongs to the app's process: it goes off when that ends (its UI thread takes no more work).
            var ui = Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread();
            Task.Run(() => DetectLoop(token, ui));
        }
        return Task.FromResult(CameraResult.Success);
    }

    public Task<CameraResult> StopCameraAsync()
    {
        running?.Cancel();
        running = null;
        return Task.FromResult(CameraResult.Success);
    }

    // As the real control does with its frames: off the UI thread, a few times a second.
    async Task DetectLoop(CancellationToken token, Microsoft.Maui.Dispatching.IDispatcher ui)
    {
        while (!token.IsCancellationRequested)
        {
            try { await Task.Delay(Math.Max(1, BarCodeDetectionFrameRate) * 33, token); }
            catch (OperationCanceledException) { return; }
            if (ui != null && !ui.Dispatch(() => { })) return;
            if (!BarCodeDetectionEnabled || BarCodeDecoder == null) continue;
            global::ZXing.Result[] results;
            try { results = Decode(PictureBeforeLens); }
            catch (Exception ex) { Console.WriteLine("Kamera: Bild nicht lesbar: " + ex.Message); continue; }
            if (results.Length == 0) { lastText = null; continue; }
            if (ControlBarcodeResultDuplicate && results[0].Text == lastText) continue;
            lastText = results[0].Text;
            if (!token.IsCancellationRequested) BarcodeDetected?.Invoke(this, new BarcodeEventArgs { Result = results });
        }
    }

    global::ZXing.Result[] Decode(string path)
    {
        if (path == null || !File.Exists(path)) return [];
        var time = File.GetLastWriteTimeUtc(path);
        if (lastDecode.path == path && lastDecode.time == time) return lastDecode.results;
        using var picture = SKBitmap.Decode(path) ?? throw new InvalidDataException(path);
        var results = BarCodeDecoder.Decode(picture, BarCodeOptions);
        lastDecode = (path, time, results);
        return results;
    }

    public Task<Stream> TakePhotoAsync(ImageFormat imageFormat)
    {
        if (running == null) return Task.FromResult<Stream>(null);
        var path = PictureBeforeLens;
        using var picture = (path != null && File.Exists(path) ? SKBitmap.Decode(path) : null) ?? Nothing();
        using var data = SKImage.FromBitmap(picture).Encode(SKEncodedImageFormat.Png, 90);
        return Task.FromResult<Stream>(new MemoryStream(data.ToArray()));
    }

    // What the lens sees when nothing is held up before it.
    static SKBitmap Nothing()
    {
        var b = new SKBitmap(640, 480);
        b.Erase(SKColors.Black);
        return b;
    }
}

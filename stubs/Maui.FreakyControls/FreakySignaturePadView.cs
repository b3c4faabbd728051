// Stand-in for Maui.FreakyControls' signature pad: strokes a test or try draws on it (lists of points) raise
// StrokeCompleted; GetImageStreamAsync draws them into a PNG with SkiaSharp (uncropped, as the app asks).
using SkiaSharp;

namespace Maui.FreakyControls
{
    public enum SignatureImageFormat { Png }

    public class FreakySignaturePadView : View
    {
        readonly List<Point[]> strokes = new();

        public event EventHandler StrokeCompleted;
        public event EventHandler Cleared;

        public Color StrokeColor { get; set; } = Colors.Black;
        public float StrokeWidth { get; set; } = 2f;
        public double SignatureUnderlineWidth { get; set; }
        public double ClearHeightRequest { get; set; }
        public double ClearWidthRequest { get; set; }
        public string CaptionText { get; set; }

        /// <summary>Draws strokes on the pad as a finger would, one after another (points in the pad's units).</summary>
        public void Draw(params Point[][] newStrokes)
        {
            foreach (var stroke in newStrokes)
            {
                strokes.Add(stroke);
                StrokeCompleted?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Clear()
        {
            strokes.Clear();
            Cleared?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The strokes as a PNG picture of the pad; null while the pad is blank.</summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, bool shouldCrop, bool keepAspectRatio)
        {
            var points = strokes.SelectMany(s => s).ToList();
            if (points.Count == 0) return Task.FromResult<Stream>(null);
            float right = (float)Math.Max(Width > 0 ? Width : WidthRequest, points.Max(p => p.X) + StrokeWidth);
            float bottom = (float)Math.Max(Height > 0 ? Height : HeightRequest, points.Max(p => p.Y) + StrokeWidth);
            using var bitmap = new SKBitmap((int)Math.Ceiling(right), (int)Math.Ceiling(bottom));
            using (var canvas = new SKCanvas(bitmap))
            {
                var bg = BackgroundColor;
                canvas.Clear(bg == null ? SKColors.Transparent : ToSk(bg));
                using var paint = new SKPaint
                {
                    Color = ToSk(StrokeColor), StrokeWidth = StrokeWidth, IsAntialias = true,
                    Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round
                };
                foreach (var stroke in strokes)
                {
                    using var path = new SKPath();
                    path.MoveTo((float)stroke[0].X, (float)stroke[0].Y);
                    foreach (var p in stroke.Skip(1)) path.LineTo((float)p.X, (float)p.Y);
                    canvas.DrawPath(path, paint);
                }
            }
            using var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 90);
            return Task.FromResult<Stream>(new MemoryStream(data.ToArray()));
        }

        static SKColor ToSk(Color c) => new((byte)(c.Red * 255), (byte)(c.Green * 255), (byte)(c.Blue * 255), (byte)(c.Alpha * 255));
    }
}

namespace Maui.FreakyControls.Extensions
{
    public static class Extensions
    {
        public static void InitializeFreakyControls(this MauiAppBuilder builder) { }
    }
}

// Stand-in for Maui.FreakyControls' signature pad: strokes a test or try draws on it (lists of points) raise
// StrokeCompleted; GetImageStreamAsync draws them into a picture with SkiaSharp.
using SkiaSharp;

namespace Maui.FreakyControls
{
    public enum SignatureImageFormat { Png, Jpeg }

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

        /// <summary>The strokes as a picture; null while the pad is blank. Cropped to the strokes when asked.</summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, bool shouldCrop = true, bool keepAspectRatio = true)
        {
            var points = strokes.SelectMany(s => s).ToList();
            if (points.Count == 0) return Task.FromResult<Stream>(null);
            float pad = StrokeWidth;
            float left = 0, top = 0;
            float right = (float)Math.Max(Width > 0 ? Width : WidthRequest, points.Max(p => p.X) + pad);
            float bottom = (float)Math.Max(Height > 0 ? Height : HeightRequest, points.Max(p => p.Y) + pad);
            if (shouldCrop)
            {
                left = (float)points.Min(p => p.X) - pad; top = (float)points.Min(p => p.Y) - pad;
                right = (float)points.Max(p => p.X) + pad; bottom = (float)points.Max(p => p.Y) + pad;
            }
            using var bitmap = new SKBitmap((int)Math.Ceiling(right - left), (int)Math.Ceiling(bottom - top));
            using (var canvas = new SKCanvas(bitmap))
            {
                var bg = BackgroundColor;
                canvas.Clear(bg == null ? SKColors.Transparent : ToSk(bg));
                canvas.Translate(-left, -top);
                using var paint = new SKPaint
                {
                    Color = ToSk(StrokeColor ?? Colors.Black), StrokeWidth = StrokeWidth, IsAntialias = true,
                    Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round
                };
                foreach (var stroke in strokes.Where(s => s.Length > 0))
                {
                    using var path = new SKPath();
                    path.MoveTo((float)stroke[0].X, (float)stroke[0].Y);
                    foreach (var p in stroke.Skip(1)) path.LineTo((float)p.X, (float)p.Y);
                    if (stroke.Length == 1) path.LineTo((float)stroke[0].X, (float)stroke[0].Y);
                    canvas.DrawPath(path, paint);
                }
            }
            using var data = SKImage.FromBitmap(bitmap).Encode(
                format == SignatureImageFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 90);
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

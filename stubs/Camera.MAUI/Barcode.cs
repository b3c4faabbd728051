// Stand-in for Camera.MAUI's barcode parts (options, the ZXing decoder and its event arguments): decodes
// the camera's picture with ZXing.Net from pixels SkiaSharp reads.
using SkiaSharp;

namespace Camera.MAUI
{
    public enum BarcodeFormat { QR_CODE }

    public class BarcodeDecodeOptions
    {
        public bool AutoRotate { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; } = new();
        public bool ReadMultipleCodes { get; set; }
        public bool TryHarder { get; set; }
        public bool TryInverted { get; set; }
    }
}

namespace Camera.MAUI.ZXingHelper
{
    public class BarcodeEventArgs : EventArgs
    {
        public global::ZXing.Result[] Result { get; init; }
    }
}

namespace Camera.MAUI.ZXing
{
    using global::ZXing;

    public class ZXingBarcodeDecoder
    {
        /// <summary>The code found in the picture (none: empty); the app reads one code at a time (ReadMultipleCodes false).</summary>
        public Result[] Decode(SKBitmap picture, BarcodeDecodeOptions options)
        {
            // Drawn on white first, so transparent pixels read as paper, in the byte order the source is told.
            using var bgra = new SKBitmap(picture.Width, picture.Height, SKColorType.Bgra8888, SKAlphaType.Opaque);
            using (var canvas = new SKCanvas(bgra))
            {
                canvas.Clear(SKColors.White);
                canvas.DrawBitmap(picture, 0, 0);
            }
            var source = new RGBLuminanceSource(bgra.Bytes, bgra.Width, bgra.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
            var reader = new BarcodeReaderGeneric { AutoRotate = options.AutoRotate };
            reader.Options.TryHarder = options.TryHarder;
            reader.Options.TryInverted = options.TryInverted;
            if (options.PossibleFormats.Count > 0)
                reader.Options.PossibleFormats = options.PossibleFormats.Select(f => Enum.Parse<global::ZXing.BarcodeFormat>(f.ToString())).ToList();
            var result = reader.Decode(source);
            return result == null ? [] : [result];
        }
    }
}

// Stand-in for the BarcodeStandard package, written for this project:
// ZXing.Net computes the module pattern, SkiaSharp draws it.

using SkiaSharp;
using ZXing.OneD;

namespace BarcodeStandard
{
    /// <summary>Encodes text as a 1D barcode and draws it into a Width x Height image.</summary>
    public class Barcode
    {
        private SKImage _image;

        /// <summary>Draw the text under the bars.</summary>
        public bool IncludeLabel { get; set; }

        /// <summary>Label position (only Center exists).</summary>
        public AlignmentPositions Alignment { get; set; } = AlignmentPositions.Center;

        /// <summary>Image width in pixels; the bars are stretched across it.</summary>
        public int Width { get; set; }

        /// <summary>Image height in pixels, label included.</summary>
        public int Height { get; set; }

        public SKColor BackColor { get; set; } = SKColors.White;

        public SKColor ForeColor { get; set; } = SKColors.Black;

        /// <summary>Font of the label; a null Typeface means the default typeface.</summary>
        public SKFont LabelFont { get; set; }

        /// <summary>Stored only; guard bars are drawn like the other bars.</summary>
        public GuardBarsMode GuardBarsMode { get; set; }

        /// <summary>
        /// Encodes <paramref name="data"/> and draws the image. EAN-13 takes 12 digits (the check digit
        /// is added) or 13 digits (the check digit is verified). Throws on content the symbology cannot hold.
        /// </summary>
        public SKImage Encode(Type type, string data)
        {
            if (string.IsNullOrEmpty(data))
                throw new ArgumentException("No data to encode.", nameof(data));
            if (Width <= 0 || Height <= 0)
                throw new InvalidOperationException($"Width and Height must be positive (got {Width}x{Height}).");

            string label = data;
            bool[] modules;
            switch (type)
            {
                case Type.Ean13:
                    label = Ean13WithCheckDigit(data);
                    modules = new EAN13Writer().encode(label);
                    break;
                case Type.Code39:
                    modules = new Code39Writer().encode(data);
                    break;
                case Type.Code128:
                    modules = new Code128Writer().encode(data);
                    break;
                default:
                    throw new NotSupportedException($"Barcode type {type} is not supported.");
            }

            var image = Draw(modules, IncludeLabel ? label : null);
            _image?.Dispose();
            _image = image;
            return _image;
        }

        /// <summary>Returns the image drawn by the last <see cref="Encode"/> call, encoded as PNG.</summary>
        public byte[] GetImageData(SaveTypes saveType)
        {
            if (_image == null)
                throw new InvalidOperationException("Encode must be called before GetImageData.");
            if (saveType != SaveTypes.Png)
                throw new NotSupportedException($"Save type {saveType} is not supported.");

            using var data = _image.Encode(SKEncodedImageFormat.Png, 100);
            return data.ToArray();
        }

        private static string Ean13WithCheckDigit(string data)
        {
            if (data.Length != 12 && data.Length != 13)
                throw new ArgumentException($"EAN-13 needs 12 or 13 digits, got {data.Length} characters.", nameof(data));
            foreach (char c in data)
            {
                if (c < '0' || c > '9')
                    throw new ArgumentException("EAN-13 data must contain only digits 0-9.", nameof(data));
            }
            if (data.Length == 13)
                return data; // ZXing verifies the check digit

            int sum = 0;
            for (int i = 0; i < 12; i++)
                sum += (data[i] - '0') * (i % 2 == 0 ? 1 : 3);
            return data + (char)('0' + (10 - sum % 10) % 10);
        }

        private SKImage Draw(bool[] modules, string label)
        {
            using var surface = SKSurface.Create(new SKImageInfo(Width, Height, SKColorType.Rgba8888, SKAlphaType.Premul));
            if (surface == null)
                throw new InvalidOperationException($"Could not create a {Width}x{Height} drawing surface.");
            var canvas = surface.Canvas;
            canvas.Clear(BackColor);

            int barHeight = Height;
            if (label != null)
            {
                var source = LabelFont ?? new SKFont();
                using var font = new SKFont { Typeface = source.Typeface, Size = source.Size };
                float textWidth = font.MeasureText(label);
                if (textWidth > Width && textWidth > 0)
                    font.Size = font.Size * Width / textWidth; // shrink to fit the width

                font.GetFontMetrics(out var metrics);
                int textHeight = (int)Math.Ceiling(metrics.Descent - metrics.Ascent);
                barHeight = Math.Max(1, Height - textHeight);

                using var textPaint = new SKPaint { Color = ForeColor, IsAntialias = true };
                canvas.DrawText(label, Width / 2f, barHeight - metrics.Ascent, SKTextAlign.Center, font, textPaint);
            }

            using var barPaint = new SKPaint { Color = ForeColor, IsAntialias = false, Style = SKPaintStyle.Fill };
            float scale = (float)Width / modules.Length;
            int i = 0;
            while (i < modules.Length)
            {
                if (!modules[i])
                {
                    i++;
                    continue;
                }
                int start = i;
                while (i < modules.Length && modules[i])
                    i++;
                float x0 = MathF.Round(start * scale);
                float x1 = MathF.Max(x0 + 1, MathF.Round(i * scale));
                canvas.DrawRect(new SKRect(x0, 0, x1, barHeight), barPaint);
            }

            return surface.Snapshot();
        }
    }
}

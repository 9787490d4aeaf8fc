// Stand-in for the QrCodes package, written for this project.
// Renders a QrCodeData matrix to an ImageSharp image.

using QrCodes.Renderers.Abstractions;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace QrCodes.Renderers
{
    /// <summary>Draws QR codes as black modules on white.</summary>
    public static class ImageSharpRenderer
    {
        /// <summary>
        /// Renders <paramref name="data"/> with PixelsPerModule pixels per module (values below 1 count as 1),
        /// adding the 4-module quiet zone when DrawQuietZones is set.
        /// </summary>
        public static Image<Rgba32> Render(QrCodeData data, RendererSettings settings)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            settings ??= new RendererSettings();

            int ppm = Math.Max(1, settings.PixelsPerModule);
            int quiet = settings.DrawQuietZones ? QrCodeGenerator.QuietZone : 0;
            int modules = data.Size + 2 * quiet;
            int side = checked(modules * ppm);

            var white = new Rgba32(255, 255, 255, 255);
            var black = new Rgba32(0, 0, 0, 255);
            var image = new Image<Rgba32>(side, side, white);
            image.ProcessPixelRows(accessor =>
            {
                for (int y = 0; y < side; y++)
                {
                    var row = accessor.GetRowSpan(y);
                    int r = y / ppm - quiet;
                    if (r < 0 || r >= data.Size)
                        continue;
                    for (int x = 0; x < side; x++)
                    {
                        int c = x / ppm - quiet;
                        if (c >= 0 && c < data.Size && data.IsDark(r, c))
                            row[x] = black;
                    }
                }
            });
            return image;
        }
    }
}

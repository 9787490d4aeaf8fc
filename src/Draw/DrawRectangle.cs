/*
 * Strokes the outline of a black, antialiased rectangle on the page image. Position and size come
 * from the element's X, Y, Width and Height scaled by DPI; the rectangle argument is not used, and
 * failures are only logged.
 */
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Drawing;
using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

using Vellevia.SharePrint.Services.Model;
using Vellevia.SharePrint.ShareModules.Helpers;
using Vellevia.SharePrint.ShareModules.Model;

namespace Vellevia.SharePrint.Services.Draw
{
    public class DrawRectangle
    {
        /// <summary>
        /// 画矩形
        /// </summary>
        /// <param name="sourceImage"></param>
        /// <param name="printSetting"></param>
        /// <param name="drawObject"></param>
        /// <param name="rctb"></param>
        public static void DrawRectangleImage(Image<SixLabors.ImageSharp.PixelFormats.Rgba32> sourceImage, SDKPrintSet printSetting, SDKPrintPageDrawObject drawObject, RectangleF rctb)
        {
            try
            {
                var options = new DrawingOptions
                {
                    GraphicsOptions = new GraphicsOptions
                    {
                        Antialias = true // 减少锯齿
                    }
                };

                var brush = Brushes
                    .Solid(Color.Black); // 线条颜色

                // Values are converted to pixels, e.g. X 2, Y 3, Width 10, Height 5 at DPI 8 give
                // corners (16, 24) and (96, 64).
                float x = (float)drawObject.X * printSetting.DPI;
                float y = (float)drawObject.Y * printSetting.DPI;
                float width = (float)drawObject.Width * printSetting.DPI;
                float height = (float)drawObject.Height * printSetting.DPI;
                // p1 is top-left, p2 top-right, p3 bottom-left and p4 bottom-right, so the path
                // order p1→p2→p4→p3→p1 walks the perimeter without crossing the interior.
                var p1 = new PointF(x, y);
                var p2 = new PointF(x + width, y);
                var p3 = new PointF(x, y + height);
                var p4 = new PointF(x + width, y + height);

                var path = new SixLabors.ImageSharp.Drawing.PathBuilder()
                    .AddLine(p1, p2)
                    .AddLine(p2, p4)
                    .AddLine(p4, p3)
                    .AddLine(p3, p1)
                    .Build();

                sourceImage.Mutate(ctx =>
                {
                    // The pen is always 5 pixels wide, whatever the DPI or the element's settings.
                    ctx.Draw(options, brush, 5, path);
                });
            }
            catch (Exception ex)
            {
                // If drawing fails, the error is logged and the image may be left without the
                // outline.
                LogHelper.Error(ex.ToString());
            }
        }
    }
}

/*
 * Strokes one black, antialiased straight line on the page image from the element's (X, Y) to (X1,
 * Y1). All coordinates and the thickness are scaled by DPI; the rectangle argument is not used,
 * and failures are only logged.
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
    public class DrawLine
    {
        /// <summary>
        /// 画画直线
        /// </summary>
        /// <param name="sourceImage"></param>
        /// <param name="printSetting"></param>
        /// <param name="drawObject"></param>
        /// <param name="rctb"></param>
        public static void DrawLineImage(Image<SixLabors.ImageSharp.PixelFormats.Rgba32> sourceImage, SDKPrintSet printSetting, SDKPrintPageDrawObject drawObject, RectangleF rctb)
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

                var brush = Brushes.Solid(Color.Black); // 线条颜色
                // The endpoints are converted to pixels, e.g. X 10 and Y 5 at DPI 8 give (80, 40).
                PointF[] points = new PointF[] {
                    new PointF((float)drawObject.X * printSetting.DPI, (float)drawObject.Y * printSetting.DPI),
                    new PointF(drawObject.X1 * printSetting.DPI, drawObject.Y1 * printSetting.DPI)
                };

                // 绘制直线
                sourceImage.Mutate(ctx =>
                {
                    // Width is the pen thickness here, not a length: Width 0.5 at DPI 8 strokes a
                    // 4-pixel line.
                    ctx.DrawLine(
                        options,
                        brush,
                        (float)drawObject.Width * printSetting.DPI,
                        points);
                });
            }
            catch (Exception ex)
            {
                // If drawing fails, the error is logged and the image may be left without the
                // line.
                LogHelper.Error(ex.ToString());
            }
        }
    }
}

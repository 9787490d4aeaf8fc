/*
 * Builds a QR code image stretched to a rectangle's size and returns it for the caller to place
 * and dispose; any failure is logged and yields null.
 */
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Drawing;
using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

using Vellevia.SharePrint.ShareModules.Helpers;
using Vellevia.SharePrint.ShareModules.Model;

namespace Vellevia.SharePrint.Services.Draw
{
    public static class DrawQrCode
    {
        /// <summary>
        /// 画二维码
        /// </summary>
        /// <param name="text"></param>
        /// <param name="rctb"></param>
        public static Image<Rgba32> DrawQrCodeImage(string text, RectangleF rctb)
        {
            try
            {
                //生成像素级精确控制的二维码
                var qrCodeData = QrCodes.QrCodeGenerator.GenerateQrCode(text);

                // Pixels per module come from floor(width / 21), the module count of the smallest
                // QR version; e.g. a 100-pixel width gives 4, and widths under 21 give 0.
                var bitmap = QrCodes.Renderers.ImageSharpRenderer.Render(qrCodeData, new QrCodes.Renderers.Abstractions.RendererSettings
                {
                    PixelsPerModule = (int)Math.Floor(rctb.Width / 21), // 控制图片的大小->这里只能是整数的设定值，否则图片无法超出外部边框
                    DrawQuietZones = false
                });

                //必须进行调整大小。因为二维码版本如果匹配不到大小的话，就会设置成最小为21大小的图片，这样绘制的时候就会变小了
                bitmap.Mutate(ctx => ctx.Resize((int)rctb.Width, (int)rctb.Height));

                // After the resize the image matches the rectangle exactly, so a non-square
                // rectangle distorts the code's aspect ratio.
                return bitmap;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
                return null;
            }
        }
    }
}

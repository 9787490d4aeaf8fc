/*
 * Composites an image element onto the page bitmap. A content value naming an existing file is
 * loaded and merged unscaled at the rectangle's origin. Any other content goes to
 * ImageHelper.GetImageStreamByUrl, and the resulting stream is fitted to the element's pixel size
 * before it is merged and the temporary image is disposed.
 */
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

using Vellevia.SharePrint.Services.Enum;
using Vellevia.SharePrint.Services.Helper;
using Vellevia.SharePrint.Services.Model;
using Vellevia.SharePrint.ShareModules.Model;

namespace Vellevia.SharePrint.Services.Draw
{
    /// <summary>
    /// 画系统图片
    /// </summary>
    public static class DrawImage
    {
        /// <summary>
        /// 画图片
        /// </summary>
        /// <param name="sourceImage"></param>
        /// <param name="printSetting"></param>
        /// <param name="drawObject"></param>
        /// <param name="rctb"></param>
        public static void DrawImageImage(Image<Rgba32> sourceImage, SDKPrintSet printSetting, SDKPrintPageDrawObject drawObject, RectangleF rctb)
        {
            // The file check comes first, so a local path is never handed to the URL or base64
            // loader.
            if (File.Exists(drawObject.Content))
            {
                using var loadedImage = Image.Load<Rgba32>(drawObject.Content);
                if (loadedImage != null)
                {
                    //如果是文件，直接加载
                    ImageHelper.MergeImage(loadedImage, sourceImage, (int)rctb.X, (int)rctb.Y);
                }
            }
            else if (ImageHelper.GetImageStreamByUrl(drawObject.Content) is Stream stream and not null)
            {
                //URL或者BASE64   

                //新建空白图片
                Image<Rgba32> resultImage = null;
                // Element sizes are converted to pixels by multiplying by DPI, e.g. Width 40 at
                // DPI 8 gives 320 px; only the Center layout also receives the element's X and Y
                // in pixels.
                if (drawObject.ImageLayout == ImageLayout.Center)
                {
                    //根据外面的编辑框进去拉伸
                    resultImage = ImageHelper.CenterScaleImage(stream
                        , (int)(drawObject.Width * (decimal)printSetting.DPI), (int)(drawObject.Height * (decimal)printSetting.DPI)
                        , (int)(drawObject.X * (decimal)printSetting.DPI), (int)(drawObject.Y * (decimal)printSetting.DPI));
                }
                else
                {
                    // Every layout other than Center is sized through CutForCustom to the same
                    // pixel width and height.
                    resultImage = ImageHelper.CutForCustom(stream, (int)(drawObject.Width * (decimal)printSetting.DPI)
                        , (int)(drawObject.Height * (decimal)printSetting.DPI));
                }

                // When neither helper produces an image, nothing is drawn for this element.
                if (resultImage != null)
                {
                    //模板图片已加载，则使用该图片，并剪裁剩余的空白处                     
                    ImageHelper.MergeImage(resultImage, sourceImage, (int)rctb.X, (int)rctb.Y);

                    resultImage.Dispose();
                }
            }
        }
    }
}

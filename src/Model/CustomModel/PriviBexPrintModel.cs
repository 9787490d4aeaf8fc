/*
 * Pairs an ImageSharp RGBA label image with the driver printer settings used to print it.
 */
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace Vellevia.SharePrint.Services.Model.CustomModel
{
    /// <summary>
    /// 驱动打印的标签图片及其打印机设置
    /// </summary>
    public class PriviBexPrintModel
    {
        public Image<Rgba32> Image { get; set; }

        public PrinterSettingModel PrinterSettingModel { get; set; }
    }
}

/*
 * Settings for driver printing: printer name, paper size in millimetres, resolution, direction,
 * offsets, head dot width, binarization threshold, gap and copy count.
 */
namespace Vellevia.SharePrint.Services.Model
{
    /// <summary>
    /// 驱动打印机设置
    /// </summary>
    public class PrinterSettingModel
    {
        public string PrinterName { get; set; }

        /// <summary>
        /// 纸张宽度（毫米）
        /// </summary>
        public float PaperWidth { get; set; }

        /// <summary>
        /// 纸张高度（毫米）
        /// </summary>
        public float PaperHeight { get; set; }

        public int Dpi { get; set; }

        public int Direction { get; set; }

        public float OffsetX { get; set; }

        public float OffsetY { get; set; }

        public int MaxDotValue { get; set; }

        /// <summary>
        /// 二值化阈值
        /// </summary>
        public int Threshold { get; set; }

        public float Gap { get; set; }

        public int Copy { get; set; }
    }
}

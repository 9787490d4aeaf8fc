/*
 * Describes one element drawn on a print page: its kind in Format, its content, a position and
 * size in millimetres, a line end point, font and alignment options, inverse colour, image layout,
 * and an optional data-column binding.
 */
using Vellevia.SharePrint.Services.Enum;

namespace Vellevia.SharePrint.ShareModules.Model
{
    /// <summary>
    /// 页面绘制对象：TEXT、IMAGE、EAN_13、CODE_39、CODE_128、QRCODE、LINE、RECTANGLE
    /// </summary>
    public class SDKPrintPageDrawObject
    {
        public string Format { get; set; }

        /// <summary>
        /// 内容：文字、条码内容、图片路径或URL
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 位置和大小（毫米）
        /// </summary>
        public decimal X { get; set; }

        public decimal Y { get; set; }

        public decimal Width { get; set; }

        public decimal Height { get; set; }

        /// <summary>
        /// 直线终点（毫米）
        /// </summary>
        public float X1 { get; set; }

        public float Y1 { get; set; }

        public string FontName { get; set; } = "";

        /// <summary>
        /// The font size is stored as text, not a number, and defaults to "0".
        /// </summary>
        public string FontSize { get; set; } = "0";

        public int FontStyle { get; set; }

        /// <summary>
        /// 对齐：0 左，1 中，2 右
        /// </summary>
        public int Align { get; set; }

        public bool AutoReturn { get; set; }

        public bool AntiColor { get; set; }

        /// <summary>
        /// Defaults to Center, the first member of the enum.
        /// </summary>
        public ImageLayout ImageLayout { get; set; }

        /// <summary>
        /// 绑定的数据列，-1 不绑定
        /// </summary>
        public int ColumnIndex { get; set; } = -1;
    }
}

using System.Collections.Generic;

namespace Vellevia.SharePrint.ShareModules.Model
{
    /// <summary>
    /// 打印页
    /// </summary>
    public class SDKPrintPage
    {
        /// <summary>
        /// 页宽（毫米），0 时按文字内容计算
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// 旋转：1 90°，2 180°，3 270°
        /// </summary>
        public int Rotate { get; set; }

        /// <summary>
        /// 重复次数
        /// </summary>
        public int Repeat { get; set; }

        /// <summary>
        /// 数据文件（xls/xlsx/csv），每行一页
        /// </summary>
        public string ExcelFilePath { get; set; }

        public List<SDKPrintPageDrawObject> DrawObjects { get; set; } = new List<SDKPrintPageDrawObject>();
    }
}

/*
 * A driver print job carrying printer settings and either one System.Drawing bitmap or a list of
 * page bitmaps.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Vellevia.SharePrint.Services.Model
{
    /// <summary>
    /// 驱动打印任务：单页 Bitmap 或多页 Bitmaps
    /// </summary>
    public class DrivePrint
    {
        public PrinterSettingModel PrinterSettingModel { get; set; }

        public Bitmap Bitmap { get; set; }

        public List<Bitmap> Bitmaps { get; set; }
    }
}

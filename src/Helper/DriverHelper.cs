/*
 * Reads printer information from the operating system's installed-printer list: the names of all
 * printers, a printer's horizontal resolution converted to dots per millimetre, and a fixed dot
 * width chosen from the device name. Each method returns a fallback value instead of throwing. Any
 * exception is logged, so callers always get a usable number or list.
 */
using System.Drawing.Printing;
using Vellevia.SharePrint.ShareModules.Helpers;

namespace Vellevia.SharePrint.Services.Helper
{
    /// <summary>
    /// 驱动助手类。
    /// </summary>
    public static class DriverHelper
    {
        /// <summary>
        /// 获取所有打印机驱动名称列表。
        /// </summary>
        /// <returns>打印机驱动名称列表。</returns>
        public static List<string> GetDriverNames()
        {
            // The list is created before the try, so a failure during enumeration still returns
            // the names already collected, or an empty list, never null.
            List<string> driverNames = new List<string>();

            try
            {
                PrinterSettings.StringCollection printerNames = PrinterSettings.InstalledPrinters;
                if (printerNames != null && printerNames.Count > 0)
                {
                    foreach (string printerName in printerNames)
                    {
                        // Blank or whitespace-only names are skipped, so every returned entry is a
                        // non-empty printer name.
                        if (!string.IsNullOrWhiteSpace(printerName))
                        {
                            driverNames.Add(printerName);   // 直接添加
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }

            return driverNames;
        }

        /// <summary>
        /// 获取指定设备每毫米的点数（由 DPI 换算）
        /// </summary>
        /// <param name="deviceName">设备名称</param>
        /// <returns>每毫米点数</returns>
        public static float GetDPI(string deviceName)
        {
            // 默认值
            float dpi = 8;

            // A blank name returns the fallback 8 at once, without querying any printer.
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                return dpi;
            }

            try
            {
                PrinterSettings printerSettings = new PrinterSettings();
                printerSettings.PrinterName = deviceName;

                // Only a printer the system recognises is queried; an unknown name keeps the
                // fallback. The result is dots per millimetre rounded to a whole number, e.g. 203
                // / 25.4 = 7.99 gives 8, and 300 / 25.4 = 11.81 gives 12.
                if (printerSettings.IsValid)
                {
                    // ⚠️ 注意：printerSettings.DefaultPageSettings.PrinterResolution.X 的类型是 int，不是 float
                    int nResolution = printerSettings.DefaultPageSettings.PrinterResolution.X;

                    // 计算每毫米点数：1英寸 = 25.4毫米
                    dpi = (float)Math.Round(nResolution / 25.4f);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }

            return dpi;
        }

        /// <summary>
        /// 最大点数
        /// </summary>
        public static int GetMaxDotValue(string deviceName)
        {
            // A name containing DT20 in any letter case, because ToUpper runs first, gets 578. Any
            // other name, and a blank one, keeps 384.
            int maxDotValue = 384;

            if (string.IsNullOrWhiteSpace(deviceName))
            {
                return maxDotValue;
            }

            if (deviceName.ToUpper().Contains("DT20"))
            {
                maxDotValue = 578;
            }

            return maxDotValue;
        }
    }
}

/*
 * Sends print, stop and result calls to one of three USB printer back ends, and answers
 * model-name, resolution and maximum-dot queries for a device path. Each method reads the device
 * type from the HID, OEM and plain USB controllers and picks the first family that matches. HID
 * printers (T50PRO, T80S, SP, TP) go to HIDPrintUtil; TP2000 and MP5056 go to OEMPrintUtil; LP
 * goes to PrintUtil. There is no shared state, and the type is worked out again on every call. An
 * empty path means "any printer" for print, stop and result, and 0 or an empty name for the lookup
 * methods.
 */
#region

using System;
using System.Collections.Generic;
using Vellevia.SDK.Core;
using Vellevia.SharePrint.Services.Helper;
using Vellevia.SharePrint.Services.Model;
using Vellevia.SharePrint.Services.UsbDev;
using Vellevia.SharePrint.ShareModules.Helpers;

#endregion

namespace Vellevia.SharePrint.Services.Util
{
    public class WSPrintUtil
    {
        /// <summary>
        /// Returns true only when the chosen back end reports success; a null parameter, a failed
        /// print or any exception gives false.
        /// </summary>
        public static bool DoPrint(SDKSPParamter paramter, string devicePath = "")
        {
            bool res = false;
            try
            {
                //检查参数是否为空
                if (paramter == null)
                {
                    return res;
                }
                // The HID type is looked up again for each predicate, so one call here queries the
                // controller up to four times.
                if (HidUsbCtrlFunc.IsT50PRO(HidUsbCtrlFunc.GetDevType(devicePath)) ||
                    HidUsbCtrlFunc.IsT80S(HidUsbCtrlFunc.GetDevType(devicePath))    ||
                    HidUsbCtrlFunc.IsSP(HidUsbCtrlFunc.GetDevType(devicePath))      || HidUsbCtrlFunc.IsTP(HidUsbCtrlFunc.GetDevType(devicePath)))
                {
                    if (HIDPrintUtil.DoPrint(paramter, devicePath))
                        res = true;
                }
                else if (OEMUsbCtrlFunc.IsTP2000(OEMUsbCtrlFunc.GetDevType(devicePath)) || OEMUsbCtrlFunc.IsMP5056(OEMUsbCtrlFunc.GetDevType(devicePath)))
                {
                    if (OEMPrintUtil.DoPrint(paramter, devicePath))
                        res = true;
                }
                else if (UsbCtrlFunc.IsLP(UsbCtrlFunc.GetDevType(devicePath)))
                {
                    if (PrintUtil.DoPrint(paramter, devicePath))
                        res = true;
                }
                else
                {
                    // Runs for an empty path or a type no controller recognises. It tries HID,
                    // then OEM, then LP, and stops at the first success. If one back end throws,
                    // the catch ends the chain, so the later ones are not tried.
                    if (HIDPrintUtil.DoPrint(paramter, devicePath))
                        res = true;
                    else if (OEMPrintUtil.DoPrint(paramter, devicePath))
                        res = true;
                    else if (PrintUtil.DoPrint(paramter, devicePath))
                        res = true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so callers only ever see the boolean
                // result.
                LogHelper.Error(ex.ToString());
            }

            return res;
        }

        /// <summary>
        /// Forwards a stop request to the back end that owns the device; failures are logged and
        /// never reported to the caller.
        /// </summary>
        public static void StopPrint(string devicePath = "")
        {
            try
            {
                // A non-empty path whose type matches no family falls through every branch, and
                // nothing is stopped.
                if (!string.IsNullOrEmpty(devicePath))
                {
                    if (HidUsbCtrlFunc.IsT50PRO(HidUsbCtrlFunc.GetDevType(devicePath)) ||
                        HidUsbCtrlFunc.IsT80S(HidUsbCtrlFunc.GetDevType(devicePath))    ||
                        HidUsbCtrlFunc.IsSP(HidUsbCtrlFunc.GetDevType(devicePath))      || HidUsbCtrlFunc.IsTP(HidUsbCtrlFunc.GetDevType(devicePath)))
                    {
                        HIDPrintUtil.StopPrint(devicePath);
                    }
                    else if (OEMUsbCtrlFunc.IsTP2000(OEMUsbCtrlFunc.GetDevType(devicePath)) || OEMUsbCtrlFunc.IsMP5056(OEMUsbCtrlFunc.GetDevType(devicePath)))
                    {
                        OEMPrintUtil.StopPrint(devicePath);
                    }
                    else if (UsbCtrlFunc.IsLP(UsbCtrlFunc.GetDevType(devicePath)))
                    {
                        PrintUtil.StopPrint(devicePath);
                    }
                }
                else
                {
                    // With no path, all three back ends are asked to stop in turn; an exception in
                    // an earlier one skips the ones after it.
                    HIDPrintUtil.StopPrint(devicePath);
                    OEMPrintUtil.StopPrint(devicePath);
                    PrintUtil.StopPrint(devicePath);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Returns null when no back end gives a result, when a non-empty path matches no family,
        /// or when an exception is logged.
        /// </summary>
        public static PrintResult GetPrintResult(string devicePath = "")
        {
            PrintResult res = null;
            try
            {
                if (!string.IsNullOrEmpty(devicePath))
                {
                    if (HidUsbCtrlFunc.IsT50PRO(HidUsbCtrlFunc.GetDevType(devicePath)) ||
                        HidUsbCtrlFunc.IsT80S(HidUsbCtrlFunc.GetDevType(devicePath))    ||
                        HidUsbCtrlFunc.IsSP(HidUsbCtrlFunc.GetDevType(devicePath))      || HidUsbCtrlFunc.IsTP(HidUsbCtrlFunc.GetDevType(devicePath)))
                    {
                        res = HIDPrintUtil.GetPrintResult(devicePath);
                    }
                    else if (OEMUsbCtrlFunc.IsTP2000(OEMUsbCtrlFunc.GetDevType(devicePath)) || OEMUsbCtrlFunc.IsMP5056(OEMUsbCtrlFunc.GetDevType(devicePath)))
                    {
                        res = OEMPrintUtil.GetPrintResult(devicePath);
                    }
                    else if (UsbCtrlFunc.IsLP(UsbCtrlFunc.GetDevType(devicePath)))
                    {
                        res = PrintUtil.GetPrintResult(devicePath);
                    }
                }
                else
                {
                    // With no path, the first non-null result wins, in HID, OEM, LP order, the
                    // same order DoPrint tries.
                    res = HIDPrintUtil.GetPrintResult(devicePath);
                    if (res == null)
                    {
                        res = OEMPrintUtil.GetPrintResult(devicePath);
                        if (res == null)
                        {
                            res = PrintUtil.GetPrintResult(devicePath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }

            return res;
        }

        /// <summary>
        ///     获取所有设备地址
        /// </summary>
        /// <returns></returns>
        public static List<string> GetDevicePaths()
        {
            // Paths are appended HID first, then OEM, then LP, with no removal of duplicates. If
            // one enumerator throws, the paths gathered so far are still returned.
            var result = new List<string>();
            try
            {
                // Custom fonts are set up only after all three enumerations succeed, so an
                // exception here also skips the font setup.
                result.AddRange(HIDPrintUtil.GetDevicePaths());
                result.AddRange(OEMPrintUtil.GetDevicePaths());
                result.AddRange(PrintUtil.GetDevicePaths());
                //获取所有设备地址后，自动初始化自定义字体
                FontHelper.InitCustomFont();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// Returns an empty string for an empty path or for a device that no branch recognises.
        /// </summary>
        internal static string GetDevName(string devicePath)
        {
            if (string.IsNullOrEmpty(devicePath))
            {
                return string.Empty;
            }

            var name = "";
            // Each controller's type is read once and reused below, unlike the dispatch methods
            // above, which query again for each predicate.
            int hidDevType = HidUsbCtrlFunc.GetDevType(devicePath);
            int oemDevType = OEMUsbCtrlFunc.GetDevType(devicePath);
            int usbDevType = UsbCtrlFunc.GetDevType(devicePath);
            // The branches are checked in order, so the first family that matches decides which
            // controller supplies the name.
            if (HidUsbCtrlFunc.IsT50PRO(hidDevType)      || HidUsbCtrlFunc.IsT80S(hidDevType) ||
                HidUsbCtrlFunc.IsSP(hidDevType)          || HidUsbCtrlFunc.IsTP(hidDevType))
            {
                name = HidUsbCtrlFunc.GetDevName(devicePath);
            }
            else if (OEMUsbCtrlFunc.IsTP2000(oemDevType))
            {
                name = OEMUsbCtrlFunc.GetDevName(devicePath);
            }
            else if (UsbCtrlFunc.IsLP(usbDevType))
            {
                name = UsbCtrlFunc.GetDevName(devicePath);
            }
            else if (OEMUsbCtrlFunc.IsMP5056(oemDevType))
            {
                name = OEMUsbCtrlFunc.GetDevName(devicePath);
            }
            else if (OEMUsbCtrlFunc.IsDT(devicePath))
            {
                // DT devices are detected from the path itself rather than from a type code, and
                // they get a fixed name instead of a controller lookup.
                name = "MP50";
            }
            return name;
        }

        /// <summary>
        /// Returns 0 for an empty path or an unrecognised device, so callers must handle a zero
        /// resolution.
        /// </summary>
        internal static float GetDpi(string devicePath)
        {
            if (string.IsNullOrEmpty(devicePath))
            {
                return 0;
            }

            float dpi = 0;
            int   hidDevType     = HidUsbCtrlFunc.GetDevType(devicePath);
            int   oemDevType     = OEMUsbCtrlFunc.GetDevType(devicePath);
            int   usbDevType     = UsbCtrlFunc.GetDevType(devicePath);
            if (HidUsbCtrlFunc.IsT50PRO(hidDevType) ||
                HidUsbCtrlFunc.IsT80S(hidDevType)   ||
                HidUsbCtrlFunc.IsSP(hidDevType)     || HidUsbCtrlFunc.IsTP(hidDevType))
            {
                dpi = HidUsbCtrlFunc.GetPrinterDPI((PrinterSeries)hidDevType);
            }
            else if (OEMUsbCtrlFunc.IsTP2000(oemDevType))
            {
                dpi = OEMUsbCtrlFunc.GetPrinterDPI((PrinterSeries)oemDevType);
            }
            else if (OEMUsbCtrlFunc.IsMP5056(oemDevType))
            {
                // The series lookup is always replaced below. A device flagged as 200 gets 8 and
                // one flagged as 300 gets 11.8; any other MP5056 also gets 8.
                dpi = OEMUsbCtrlFunc.GetPrinterDPI((PrinterSeries)oemDevType);
                // The OEM type is read again here instead of reusing oemDevType, but it is read
                // for the same path.
                if (OEMUsbCtrlFunc.IsMP50_DPI_200(OEMUsbCtrlFunc.GetDevType(devicePath)))
                {
                    dpi = 8f;
                }
                else if (OEMUsbCtrlFunc.IsMP50_DPI_300(OEMUsbCtrlFunc.GetDevType(devicePath)))
                {
                    dpi = 11.8f;
                }
                else
                {
                    dpi = 8f;
                }
            }
            else if (UsbCtrlFunc.IsLP(usbDevType))
            {
                dpi = UsbCtrlFunc.GetPrinterDPI((PrinterSeries)usbDevType);
            }
            else if (OEMUsbCtrlFunc.IsDT(devicePath))
            {
                // DT devices get the same fixed 8 as the MP5056 200 and fallback cases.
                dpi = 8f;
            }
            return dpi;
        }

        /// <summary>
        /// 获取最大打印点数
        /// </summary>
        /// <param name="devicePath"></param>
        /// <returns></returns>
        internal static int GetMaxDotValue(string devicePath)
        {
            // Returns 0 for an empty path or an unrecognised device, the same as GetDpi.
            if (string.IsNullOrEmpty(devicePath))
            {
                return 0;
            }

            // The values are fixed per family, always a multiple of 8. For example, 48 * 8 = 384,
            // 72 * 8 = 576, 18 * 8 = 144 and 84 * 8 = 672.
            var hightDot = 0;
            int hidDevType = HidUsbCtrlFunc.GetDevType(devicePath);
            int oemDevType = OEMUsbCtrlFunc.GetDevType(devicePath);
            int usbDevType = UsbCtrlFunc.GetDevType(devicePath);
            // The HID families are tested in a different order from the other methods (T50PRO,
            // T80S, TP, SP), but each gets its own width, so the order only matters if a type
            // satisfies more than one predicate.
            if (HidUsbCtrlFunc.IsT50PRO(hidDevType))
            {
                hightDot = 48 * 8;
            }
            else if (HidUsbCtrlFunc.IsT80S(hidDevType))
            {
                hightDot = 72 * 8;
            }
            else if (HidUsbCtrlFunc.IsTP(hidDevType))
            {
                hightDot = 18 * 8;
            }
            else if (HidUsbCtrlFunc.IsSP(hidDevType))
            {
                hightDot = 84 * 8;
            }
            else if (OEMUsbCtrlFunc.IsTP2000(oemDevType))
            {
                // TP2000 shares SP's 672-dot width.
                hightDot = 84 * 8;
            }
            else if (OEMUsbCtrlFunc.IsMP5056(oemDevType))
            {
                // This mirrors the resolution split in GetDpi: the 300 flag gives 576 dots, and
                // the 200 flag or any other MP5056 gives 384.
                if (OEMUsbCtrlFunc.IsMP50_DPI_200(OEMUsbCtrlFunc.GetDevType(devicePath)))
                {
                    hightDot = 48 * 8;
                }
                else if (OEMUsbCtrlFunc.IsMP50_DPI_300(OEMUsbCtrlFunc.GetDevType(devicePath)))
                {
                    hightDot = 72 * 8;
                }
                else
                {
                    hightDot = 48 * 8;
                }
            }
            else if (UsbCtrlFunc.IsLP(usbDevType))
            {
                // LP printers get 20 * 8 = 160 dots, the second narrowest after TP's 144.
                hightDot = 20 * 8;
            }
            else if (OEMUsbCtrlFunc.IsDT(devicePath))
            {
                // DT devices get 384 dots, the same as T50PRO and the 200 MP5056.
                hightDot = 48 * 8;
            }
            return hightDot;
        }
    }
}

/*
 * USB helper for the OEM label printers (TP2000, MP5056 and DT20), over the same transport as
 * UsbCtrlFunc; adds the MP50 family tests and the DT20 path test.
 */
using CS_UsbDll;
using CustomerDefineNamespace;
using System.Collections.Generic;
using System.Linq;

namespace Vellevia.SharePrint.Services.UsbDev
{
    /// <summary>
    /// OEM USB 打印机控制
    /// </summary>
    public class OEMUsbCtrlFunc : UsbCtrlFunc
    {
        /// <summary>
        /// 获取已连接的 TP2000、MP5056 和 DT 打印机路径
        /// </summary>
        public static new List<string> GetDevPaths()
        {
            return UsbLib.FindDevices().Where(path => IsTP2000(GetDevType(path)) || IsMP5056(GetDevType(path)) || IsDT(path)).ToList();
        }

        /// <summary>
        /// MP50 系列
        /// </summary>
        public static bool IsMP5056(int devtype)
        {
            return IsMP50_DPI_200(devtype) || IsMP50_DPI_300(devtype);
        }

        /// <summary>
        /// 203dpi（8点/毫米）的 MP50
        /// </summary>
        public static bool IsMP50_DPI_200(int devtype)
        {
            switch ((EN_DevType)devtype)
            {
                case EN_DevType.MP50L:
                case EN_DevType.MP50L_WL:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 300dpi（11.8点/毫米）的 MP50 Pro
        /// </summary>
        public static bool IsMP50_DPI_300(int devtype)
        {
            return (EN_DevType)devtype == EN_DevType.MP50S;
        }

        /// <summary>
        /// 路径含 DT20 的设备
        /// </summary>
        public static bool IsDT(string path)
        {
            return !string.IsNullOrWhiteSpace(path) && path.ToUpper().Contains("DT20");
        }
    }
}

/*
 * USB helper for the LP label printers, over the vendor USB library. The device-type members
 * (GetDevType, GetDevName, GetPrinterDPI, IsLP, IsTP2000 ...) are HidUsbCtrlFunc's; this class adds
 * enumeration, open/close, vendor requests and bulk transfers on a device handle.
 */
using CS_UsbDll;
using System.Collections.Generic;
using System.Linq;

namespace Vellevia.SharePrint.Services.UsbDev
{
    /// <summary>
    /// USB 打印机控制（句柄方式）
    /// </summary>
    public class UsbCtrlFunc : HidUsbCtrlFunc
    {
        /// <summary>
        /// 打开失败时返回的句柄
        /// </summary>
        public const int INVALID_HANDLE_VALUE = -1;

        /// <summary>
        /// 获取已连接的LP打印机路径
        /// </summary>
        public static List<string> GetDevPaths()
        {
            return UsbLib.FindDevices().Where(path => IsLP(GetDevType(path))).ToList();
        }

        /// <summary>
        /// 按路径打开设备，失败返回 INVALID_HANDLE_VALUE
        /// </summary>
        public static nint OpenByPath(string path)
        {
            return UsbLib.Open(path);
        }

        /// <summary>
        /// 关闭设备并把句柄置为无效
        /// </summary>
        public static void CloseDev(ref nint hdev)
        {
            CloseHandle(hdev);
            hdev = INVALID_HANDLE_VALUE;
        }

        public static bool CloseHandle(nint hdev)
        {
            return UsbLib.Close(hdev);
        }

        /// <summary>
        /// 厂商控制请求，setup 块格式与 HidUsbCtrlFunc.VendorReq 相同；返回负数表示失败
        /// </summary>
        public static int VendorReq(nint hdev, byte wIndex, ushort wValue, byte[] bRead, int nTimeOut)
        {
            byte[] pSetupPacket = { 0xc0, 0x40, (byte)(wValue >> 8), (byte)wValue, wIndex, 0x00, 0x08, 0x00 };
            return UsbLib.ControlTransfer(hdev, pSetupPacket, bRead, nTimeOut);
        }

        /// <summary>
        /// 批量写，失败或超时返回负数
        /// </summary>
        public static int BulkWrite(nint hdev, byte[] lpWrite, int nLen, int dwTimeOut)
        {
            return UsbLib.BulkWrite(hdev, lpWrite, nLen, dwTimeOut);
        }

        /// <summary>
        /// 批量读，失败或超时返回负数
        /// </summary>
        public static int BulkRead(nint hdev, byte[] lpRead, int nLen, int dwTimeOut)
        {
            return UsbLib.BulkRead(hdev, lpRead, nLen, dwTimeOut);
        }
    }
}

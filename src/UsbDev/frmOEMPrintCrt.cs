/*
 * Print controller for the OEM USB printers (TP2000, MP5056): the shared print steps of
 * PrintCrtBase over a device handle from UsbCtrlFunc.
 */
namespace Vellevia.SharePrint.Services.UsbDev
{
    /// <summary>
    /// TP2000 / MP5056 USB 直接打印
    /// </summary>
    public class frmOEMPrintCrt : PrintCrtBase
    {
        private nint hdev = UsbCtrlFunc.INVALID_HANDLE_VALUE;

        public frmOEMPrintCrt(string devicePath) : base(devicePath)
        {
        }

        protected override bool OpenDev()
        {
            hdev = UsbCtrlFunc.OpenByPath(DevPath);
            return hdev != UsbCtrlFunc.INVALID_HANDLE_VALUE;
        }

        protected override void CloseDev()
        {
            if (hdev != UsbCtrlFunc.INVALID_HANDLE_VALUE)
            {
                UsbCtrlFunc.CloseDev(ref hdev);
            }
        }

        protected override int VendorReq(byte wIndex, ushort wValue, byte[] answer, int timeOut)
        {
            return UsbCtrlFunc.VendorReq(hdev, wIndex, wValue, answer, timeOut);
        }

        protected override int BulkWrite(byte[] data, int len, int timeOut)
        {
            return UsbCtrlFunc.BulkWrite(hdev, data, len, timeOut);
        }

        protected override int BulkRead(byte[] data, int len, int timeOut)
        {
            return UsbCtrlFunc.BulkRead(hdev, data, len, timeOut);
        }
    }
}

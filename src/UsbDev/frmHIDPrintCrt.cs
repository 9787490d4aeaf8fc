/*
 * Print controller for the HID printers (T50 Pro, T80S, SP, TP): the shared print steps of
 * PrintCrtBase over the HidStream of the given HidSharp device, through HidUsbCtrlFunc.
 */
using HidSharp;

namespace Vellevia.SharePrint.Services.UsbDev
{
    /// <summary>
    /// HID 直接打印
    /// </summary>
    public class frmHIDPrintCrt : PrintCrtBase
    {
        private readonly HidDevice _hidDevice;
        private HidStream _hidStream;

        public frmHIDPrintCrt(string devicePath, HidDevice hidDevice) : base(devicePath)
        {
            _hidDevice = hidDevice;
        }

        protected override bool OpenDev()
        {
            return _hidDevice != null && _hidDevice.TryOpen(out _hidStream);
        }

        protected override void CloseDev()
        {
            _hidStream?.Close();
            _hidStream = null;
        }

        protected override int VendorReq(byte wIndex, ushort wValue, byte[] answer, int timeOut)
        {
            return HidUsbCtrlFunc.VendorReq(_hidStream, wIndex, wValue, answer, timeOut);
        }

        protected override int BulkWrite(byte[] data, int len, int timeOut)
        {
            return HidUsbCtrlFunc.BulkWrite(_hidStream, data, len, timeOut);
        }

        protected override int BulkRead(byte[] data, int len, int timeOut)
        {
            return HidUsbCtrlFunc.BulkRead(_hidStream, data, len, timeOut);
        }
    }
}

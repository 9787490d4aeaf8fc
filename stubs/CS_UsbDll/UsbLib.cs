// Stand-in for the vendor USB library (CS_UsbDll): device enumeration, open/close, vendor control
// requests and bulk transfers, served by the stand-in printers that the CSUSBDLL_DEVICES setting names.
namespace CS_UsbDll
{
    /// <summary>
    /// USB transport. Handles are positive numbers; -1 means the device could not be opened.
    /// </summary>
    public static class UsbLib
    {
        private static readonly Dictionary<nint, StandInPrinter> _open = new Dictionary<nint, StandInPrinter>();
        private static nint _nextHandle = 1;

        /// <summary>
        /// Paths of the attached devices: the ';'-separated paths of the CSUSBDLL_DEVICES environment variable.
        /// </summary>
        public static List<string> FindDevices()
        {
            return (Environment.GetEnvironmentVariable("CSUSBDLL_DEVICES") ?? "")
                .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        }

        public static nint Open(string path)
        {
            if (string.IsNullOrEmpty(path) || !FindDevices().Contains(path, StringComparer.OrdinalIgnoreCase))
            {
                return -1;
            }
            lock (_open)
            {
                nint handle = _nextHandle++;
                _open[handle] = StandInPrinter.Get(path);
                return handle;
            }
        }

        public static bool Close(nint handle)
        {
            lock (_open)
            {
                return _open.Remove(handle);
            }
        }

        /// <summary>
        /// Vendor control request: sends the 8-byte setup block and reads the reply into data.
        /// Returns the reply length, or -1 when the device stalls or the handle is not open.
        /// </summary>
        public static int ControlTransfer(nint handle, byte[] setup, byte[] data, int timeout)
        {
            byte[] reply = Printer(handle)?.Control(setup);
            if (reply == null)
            {
                return -1;
            }
            int n = Math.Min(reply.Length, data.Length);
            Array.Copy(reply, data, n);
            return n;
        }

        public static int BulkWrite(nint handle, byte[] data, int len, int timeout)
        {
            StandInPrinter printer = Printer(handle);
            return printer != null && printer.Write(data.Take(len).ToArray()) ? len : -1;
        }

        /// <summary>
        /// Reads what the device has to send; -1 on timeout (nothing to send).
        /// </summary>
        public static int BulkRead(nint handle, byte[] data, int len, int timeout)
        {
            StandInPrinter printer = Printer(handle);
            return printer == null ? -1 : printer.Read(data, len);
        }

        private static StandInPrinter Printer(nint handle)
        {
            lock (_open)
            {
                return _open.TryGetValue(handle, out StandInPrinter printer) ? printer : null;
            }
        }
    }
}

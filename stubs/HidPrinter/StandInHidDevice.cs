// Stand-in HID label printer: a HidSharp device whose stream carries 65-byte reports to and from the
// stand-in printer of CS_UsbDll, which acts on them and writes each printed page as a PNG.
using CS_UsbDll;
using HidSharp;

namespace HidPrinter
{
    /// <summary>
    /// A HID printer for the given path (its PID tells the model, as for a real device path).
    /// </summary>
    public class StandInHidDevice : HidDevice
    {
        private readonly string _path;

        public StandInHidDevice(string path)
        {
            _path = path;
        }

        public override string DevicePath => _path;
        public override int VendorID => 0x1820;
        public override int ProductID => 0;
        public override int ReleaseNumberBcd => 0;
        public override int GetMaxInputReportLength() => 65;
        public override int GetMaxOutputReportLength() => 65;
        public override int GetMaxFeatureReportLength() => 0;
        public override string GetFileSystemName() => _path;
        public override string GetFriendlyName() => "Stand-in HID printer";

        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig)
        {
            return new StandInHidStream(this, StandInPrinter.Get(_path));
        }
    }

    /// <summary>
    /// Output reports: a vendor request (payload C0 40 ...) or eight reports that make one 512-byte
    /// data packet; input reports carry the reply from byte 2 on.
    /// </summary>
    public class StandInHidStream : HidStream
    {
        private readonly StandInPrinter _printer;
        private readonly Queue<byte[]> _input = new Queue<byte[]>();
        private readonly List<byte> _packet = new List<byte>();

        internal StandInHidStream(HidDevice device, StandInPrinter printer) : base(device)
        {
            _printer = printer;
            ReadTimeout = 3000;
            WriteTimeout = 3000;
        }

        public override int ReadTimeout { get; set; }
        public override int WriteTimeout { get; set; }

        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] payload = buffer.Skip(offset + 1).Take(count - 1).ToArray();
            lock (_input)
            {
                if (_packet.Count > 0 || payload[0] == 0x01)
                {
                    _packet.AddRange(payload);
                    if (_packet.Count >= 512)
                    {
                        byte[] ack = new byte[4];
                        if (_printer.Write(_packet.Take(512).ToArray()) && _printer.Read(ack, ack.Length) > 0)
                        {
                            Reply(ack);
                        }
                        _packet.Clear();
                    }
                }
                else if (payload[0] == 0xC0 && payload[1] == 0x40 && _printer.Control(payload.Take(8).ToArray()) is byte[] status)
                {
                    Reply(status);
                }
            }
        }

        private void Reply(byte[] data)
        {
            byte[] report = new byte[65];
            Array.Copy(data, 0, report, 2, data.Length);
            _input.Enqueue(report);
            Monitor.PulseAll(_input);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (_input)
            {
                if (_input.Count == 0 && !Monitor.Wait(_input, ReadTimeout))
                {
                    throw new TimeoutException();
                }
                byte[] report = _input.Dequeue();
                int n = Math.Min(count, report.Length);
                Array.Copy(report, 0, buffer, offset, n);
                return n;
            }
        }

        public override void GetFeature(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override void SetFeature(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}

// Stand-in for the label printers behind the vendor USB library: no device is rebuilt, but each
// stand-in acts on what it is sent and writes every printed page as a PNG into the CSUSBDLL_PAGES folder.
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace CS_UsbDll
{
    /// <summary>
    /// One stand-in printer, shared by every handle opened on its path.
    /// </summary>
    public class StandInPrinter
    {
        private static readonly Dictionary<string, StandInPrinter> _printers = new Dictionary<string, StandInPrinter>(StringComparer.OrdinalIgnoreCase);
        private static int _pageNumber;

        /// <summary>LP devices (by PID) take another numbering of five commands.</summary>
        private static readonly string[] LpPids = { "2027", "203A", "203B", "2040", "2041", "2042", "2043", "2045", "2047", "2049", "204B", "2050", "2051", "2052", "2053", "2055", "2058" };

        private readonly string _path;
        private readonly byte _cmdBufFull, _cmdInquiry, _cmdStart, _cmdStop, _cmdCheck;

        private readonly byte[] _chunk = new byte[0x4000];
        private readonly List<byte[]> _columns = new List<byte[]>();
        private readonly Queue<byte[]> _replies = new Queue<byte[]>();
        private bool _printing;

        private StandInPrinter(string path)
        {
            _path = path;
            string upper = path.ToUpperInvariant();
            bool lp = LpPids.Any(pid => upper.Contains("PID_" + pid));
            _cmdBufFull = lp ? (byte)0x10 : (byte)0x16;
            _cmdInquiry = lp ? (byte)0x11 : (byte)0x13;
            _cmdStart = lp ? (byte)0x13 : (byte)0x10;
            _cmdStop = lp ? (byte)0x14 : (byte)0x12;
            _cmdCheck = lp ? (byte)0x12 : (byte)0x18;
        }

        public static StandInPrinter Get(string path)
        {
            lock (_printers)
            {
                if (!_printers.TryGetValue(path, out StandInPrinter printer))
                {
                    printer = new StandInPrinter(path);
                    _printers[path] = printer;
                }
                return printer;
            }
        }

        /// <summary>
        /// Folder the printed pages are written to (CSUSBDLL_PAGES, else the temp folder).
        /// </summary>
        public static string PageFolder => Environment.GetEnvironmentVariable("CSUSBDLL_PAGES") is string dir && dir.Length > 0
            ? dir : Path.Combine(Path.GetTempPath(), "CS_UsbDll");

        /// <summary>
        /// Acts on a vendor request (command in byte 4 of the setup block) and returns the 8-byte
        /// status reply, or null (a stall) for a data chunk that cannot be taken.
        /// </summary>
        public byte[] Control(byte[] setup)
        {
            lock (this)
            {
                byte cmd = setup[4];
                if (cmd == _cmdStart)
                {
                    _printing = true;
                    _columns.Clear();
                }
                else if (cmd == _cmdStop)
                {
                    _printing = false;
                    _columns.Clear();
                }
                else if (cmd == _cmdBufFull && !TakeChunk())
                {
                    return null;
                }
                else if (cmd != _cmdInquiry && cmd != _cmdCheck && cmd != _cmdBufFull)
                {
                    return null;
                }
                return new byte[] { 0, (byte)(_printing ? 1 : 0), 0, 0, 0, 0, 0, 0 };
            }
        }

        /// <summary>
        /// Takes one 512-byte data packet: 0x01, frame id, 16-bit offset, then data for the chunk buffer.
        /// Each packet taken is acknowledged with a 4-byte reply.
        /// </summary>
        public bool Write(byte[] packet)
        {
            lock (this)
            {
                if (packet.Length < 4 || packet[0] != 0x01)
                {
                    return false;
                }
                int offset = packet[2] | packet[3] << 8;
                int n = Math.Min(packet.Length - 4, _chunk.Length - offset);
                if (n > 0)
                {
                    Array.Copy(packet, 4, _chunk, offset, n);
                }
                _replies.Enqueue(new byte[] { 0x01, packet[1], 0, 0 });
                return true;
            }
        }

        /// <summary>
        /// Copies the next pending reply; -1 when there is none.
        /// </summary>
        public int Read(byte[] data, int len)
        {
            lock (this)
            {
                if (_replies.Count == 0)
                {
                    return -1;
                }
                byte[] reply = _replies.Dequeue();
                int n = Math.Min(Math.Min(len, data.Length), reply.Length);
                Array.Copy(reply, data, n);
                return n;
            }
        }

        /// <summary>
        /// Checks the chunk's checksum and gathers its columns; a page that ends is written out.
        /// </summary>
        private bool TakeChunk()
        {
            int count = _chunk[4] | _chunk[5] << 8;
            int bytesPerColumn = _chunk[6];
            int length = (ushort)(count * bytesPerColumn + 14);
            if (!_printing || bytesPerColumn == 0 || length > _chunk.Length)
            {
                return false;
            }

            ushort sum = 0;
            for (int i = 2; i < 14; i++)
            {
                sum += _chunk[i];
            }
            for (int i = 0; i < length / 256; i++)
            {
                sum += _chunk[(i + 1) * 256 - 1];
            }
            if (sum != (ushort)(_chunk[0] | _chunk[1] << 8))
            {
                return false;
            }

            byte pageReg = _chunk[2];
            if ((pageReg & 1) != 0)
            {
                _columns.Clear();
            }
            for (int c = 0; c < count; c++)
            {
                _columns.Add(_chunk.Skip(14 + c * bytesPerColumn).Take(bytesPerColumn).ToArray());
            }
            if ((pageReg & 2) != 0)
            {
                WritePage();
                _columns.Clear();
            }
            if ((pageReg & 4) != 0)
            {
                _printing = false;
            }
            return true;
        }

        /// <summary>
        /// One column of the page per received line, one row per head dot (bit j of a line is dot j).
        /// </summary>
        private void WritePage()
        {
            if (_columns.Count == 0)
            {
                return;
            }
            int dots = _columns[0].Length * 8;
            using var page = new Image<L8>(_columns.Count, dots, new L8(255));
            for (int x = 0; x < _columns.Count; x++)
            {
                for (int y = 0; y < dots; y++)
                {
                    if ((_columns[x][y / 8] >> (y % 8) & 1) != 0)
                    {
                        page[x, y] = new L8(0);
                    }
                }
            }
            Directory.CreateDirectory(PageFolder);
            string name = new string(_path.Split('#', '\\', '/').Last(s => s.Length > 0).Where(char.IsLetterOrDigit).ToArray());
            page.SaveAsPng(Path.Combine(PageFolder, $"{name}_{Interlocked.Increment(ref _pageNumber):D4}.png"));
        }
    }
}

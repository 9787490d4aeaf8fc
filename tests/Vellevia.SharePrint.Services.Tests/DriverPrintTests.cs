using Vellevia.SharePrint.ShareModules.Memory;
using Xunit;

namespace Vellevia.SharePrint.Services.Tests
{
    /// <summary>
    /// Printing through the OS printer driver: the CUPS queue LabelPDF (cups-pdf) that .ci/run adds.
    /// </summary>
    [Collection("service")]
    public class DriverPrintTests
    {
        private static readonly string PdfFolder = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/root", "PDF");
        private readonly ServiceFixture _fixture;

        public DriverPrintTests(ServiceFixture fixture) => _fixture = fixture;

        private static object Job(string deviceName, string devicePath = "") => new
        {
            DeviceName = deviceName,
            DevicePath = devicePath,
            PrintSet = new { DPI = 8, Width = 50, Height = 30, Copy = 1, MaxDotValue = 384 },
            PrintPages = new[]
            {
                new { DrawObjects = new object[]
                {
                    new { Format = "TEXT", Content = "驱动 Label", X = 2, Y = 2, Width = 30, Height = 6, FontSize = "4" },
                    new { Format = "QRCODE", Content = "cups", X = 5, Y = 10, Width = 15, Height = 15 },
                    new { Format = "RECTANGLE", Content = "r", X = 1, Y = 1, Width = 48, Height = 28 }
                } }
            }
        };

        private static string[] Pdfs() => Directory.Exists(PdfFolder) ? Directory.GetFiles(PdfFolder, "*.pdf") : Array.Empty<string>();

        [Fact]
        public async Task LocalPrintersAreListedWithDotsPerMillimetre()
        {
            using var client = new Client(_fixture);
            var reply = await client.Ask("GetLocalDeviceNames");

            var queue = reply["ResultValue"].Single(d => d.Value<string>("DeviceName") == "LabelPDF");
            Assert.Equal(12f, queue.Value<float>("DPI"));
            Assert.Equal(384, queue.Value<int>("MaxDotValue"));
        }

        [Fact]
        public async Task LocalPrintMakesAPdfAndAnUnknownPrinterMakesNone()
        {
            using var client = new Client(_fixture);
            DateTime start = DateTime.UtcNow.AddSeconds(-1);
            string[] Written() => Pdfs().Where(f => File.GetLastWriteTimeUtc(f) >= start).ToArray();

            await client.Send("LocalDoPrint", Job("NoSuchPrinter"));
            await client.Send("LocalDoPrint", Job("LabelPDF"));
            for (int i = 0; i < 120 && Written().Length == 0; i++)
            {
                await Task.Delay(500);
            }
            await Task.Delay(3000);

            string pdf = Assert.Single(Written());
            Assert.StartsWith("%PDF", File.ReadAllText(pdf).Substring(0, 4));
            Assert.Equal(0, (await client.Ask("GetLocalDeviceNames")).Value<int>("ResultCode"));
        }

        [Fact]
        public async Task Dt20JobGoesToTheDriverWhoseErrorIsLogged()
        {
            using var client = new Client(_fixture);
            string log = Path.Combine(ShareMemery.ProgramDataPath, "Log", DateTime.Now.ToString("yyyyMMdd") + ".log");
            long start = File.Exists(log) ? new FileInfo(log).Length : 0;

            await client.Send("DoPrint", Job("", Client.DT20));
            string written = "";
            for (int i = 0; i < 40 && !written.Contains("'DT20 Label Printer'"); i++)
            {
                await Task.Delay(500);
                using var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                stream.Seek(start, SeekOrigin.Begin);
                written = new StreamReader(stream).ReadToEnd();
            }

            Assert.Contains("InvalidPrinterException", written);
            Assert.Contains("'DT20 Label Printer'", written);
            Assert.Equal(-1, (await client.Ask("GetDevicePaths")).Value<int>("ResultCode"));
        }
    }
}

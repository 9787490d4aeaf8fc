using System.Diagnostics;
using System.Net.WebSockets;
using System.Text;
using Newtonsoft.Json;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Vellevia.SharePrint.Services.Model;
using Vellevia.SharePrint.Services.Util;
using Xunit;

namespace Vellevia.SharePrint.Services.Tests
{
    /// <summary>
    /// Printing through the OS printer driver: the cups-pdf queues LabelPDF and "DT20 Label Printer" that .ci/run adds.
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

            await client.Send("LocalDoPrint", Job("NoSuchPrinter"));
            await client.Send("LocalDoPrint", Job("LabelPDF"));

            string pdf = Assert.Single(await WaitPdfs(start, 1));
            Assert.StartsWith("%PDF", File.ReadAllText(pdf).Substring(0, 4));
            Assert.Equal(0, (await client.Ask("GetLocalDeviceNames")).Value<int>("ResultCode"));
        }

        [Fact]
        public async Task DeepnessOnePrintsAGrayOf155AsBlack()
        {
            using var client = new Client(_fixture);
            string gray = Path.Combine(Path.GetTempPath(), "gray-" + Guid.NewGuid().ToString("N") + ".png");
            using (var image = new Image<Rgba32>(100, 100, new Rgba32(155, 155, 155, 255)))
            {
                image.SaveAsPng(gray);
            }
            DateTime start = DateTime.UtcNow.AddSeconds(-1);

            await client.Send("LocalDoPrint", new
            {
                DeviceName = "LabelPDF",
                PrintSet = new { DPI = 8, Width = 50, Height = 30, Copy = 1, Deepness = 1 },
                PrintPages = new[] { new { DrawObjects = new[] { new { Format = "IMAGE", Content = gray, X = 5, Y = 5, Width = 20, Height = 20 } } } }
            });

            // the PDF as a 203 dpi picture, drawn by the ghostscript that cups-pdf uses
            string pdf = Assert.Single(await WaitPdfs(start, 1));
            string png = pdf + ".png";
            Process.Start("gs", $"-q -dNOPAUSE -dBATCH -sDEVICE=pnggray -r203 -sOutputFile={png} {pdf}").WaitForExit();
            using var page = Pictures.Load(png);
            File.Delete(png);
            Assert.True(Pictures.Dark(page, 100, 100, 40, 40) > 1500, "the gray square is printed black");
        }

        [Fact]
        public async Task DriverPrintingReportsAMissingPrinterAndPrintsABitmapList()
        {
            var job = JsonConvert.DeserializeObject<SDKSPParamter>(JsonConvert.SerializeObject(Job("")));
            Assert.False(DriverUtil.DoPrint(job, "NoSuchPrinter"));

            DateTime start = DateTime.UtcNow.AddSeconds(-1);
            var bitmaps = new List<System.Drawing.Bitmap> { new(320, 240), new(320, 240) };
            new DriverUtil().PrintImage(new DrivePrint { Bitmaps = bitmaps, PrinterSettingModel = new PrinterSettingModel { PrinterName = "LabelPDF", Dpi = 100, Copy = 1, Threshold = 175 } });

            string pdf = Assert.Single(await WaitPdfs(start, 1));
            Assert.Contains("/Count 2", File.ReadAllText(pdf));
        }

        [Fact]
        public async Task Dt20JobPrintsOnTheDt20DriverPrinter()
        {
            using var client = new Client(_fixture);
            DateTime start = DateTime.UtcNow.AddSeconds(-1);

            await client.Send("DoPrint", Job("", Client.DT20));

            string pdf = Assert.Single(await WaitPdfs(start, 1));
            Assert.StartsWith("%PDF", File.ReadAllText(pdf).Substring(0, 4));
            Assert.Equal(-1, (await client.Ask("GetDevicePaths")).Value<int>("ResultCode"));
        }

        [Fact]
        public async Task ImageUrlLabelsWithNoUsbPrinterPrintOnTheDt20DriverPrinter()
        {
            // A service of its own, started with no USB printer: the shared one keeps the printers that other tests attached.
            string url = $"http://127.0.0.1:{Random.Shared.Next(20000, 60000)}";
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Vellevia.SharePrint.Services.dll")}\" --urls {url}");
            start.Environment["CSUSBDLL_DEVICES"] = "";
            using var service = Process.Start(start);
            try
            {
                using var listener = Pictures.ServeBlackPng(out string images);
                using var ws = await Connect(new Uri(url.Replace("http", "ws")));
                DateTime written = DateTime.UtcNow.AddSeconds(-1);

                string labels = JsonConvert.SerializeObject(new[]
                {
                    new { ImageUrl = images + "first.png", imageWidth = 40, imageHeight = 30, Copies = 1 },
                    new { ImageUrl = images + "second.png", imageWidth = 40, imageHeight = 30, Copies = 1 }
                });
                await ws.SendAsync(Encoding.UTF8.GetBytes(labels), WebSocketMessageType.Text, true, CancellationToken.None);

                Assert.Equal(2, (await WaitPdfs(written, 2)).Length);
            }
            finally
            {
                service.Kill(true);
            }
        }

        private static async Task<ClientWebSocket> Connect(Uri uri)
        {
            for (int i = 0; ; i++)
            {
                var ws = new ClientWebSocket();
                try
                {
                    await ws.ConnectAsync(uri, CancellationToken.None);
                    return ws;
                }
                catch (WebSocketException) when (i < 120)
                {
                    ws.Dispose();
                    await Task.Delay(500);
                }
            }
        }

        /// <summary>
        /// Waits until count PDFs written since start are there, and a little longer for any further one, then returns them.
        /// </summary>
        private static async Task<string[]> WaitPdfs(DateTime start, int count)
        {
            string[] Written() => Pdfs().Where(f => File.GetLastWriteTimeUtc(f) >= start).ToArray();
            for (int i = 0; i < 120 && Written().Length < count; i++)
            {
                await Task.Delay(500);
            }
            await Task.Delay(3000);
            return Written();
        }
    }
}

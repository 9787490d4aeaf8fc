/*
 * Drives frmHIDPrintCrt directly, without the WebSocket service, on StandInHidDevice objects whose
 * printed pages appear as image files in the folder named by CSUSBDLL_PAGES. Each print test
 * builds a job with Job and derives a print set from it with CommonHelper.GetPrintSetting. It then
 * makes page images with the T5080 or SP helper, passes everything to AddPrintTask, and checks
 * PrintDes and the written pages. The last two tests call HidUsbCtrlFunc's report read and type
 * comparison directly.
 */
using CustomerDefineNamespace;
using HidPrinter;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Vellevia.SharePrint.Services.Helper;
using Vellevia.SharePrint.Services.Model;
using Vellevia.SharePrint.Services.UsbDev;
using Vellevia.SharePrint.ShareModules.Model;
using Xunit;

namespace Vellevia.SharePrint.Services.Tests
{
    /// <summary>
    /// HIDPrintUtil's controller, frmHIDPrintCrt, on a stand-in HID printer.
    /// </summary>
    [Collection("service")]
    public class HidPrintTests
    {
        private const string T50Pro = @"\\?\hid#vid_1820&pid_2073&mi_00#t50pro";
        private const string SP350 = @"\\?\hid#vid_1820&pid_2032&mi_00#sp350";

        /// <summary>
        /// A fresh folder for each test instance, because xUnit builds a new HidPrintTests for
        /// every test, so page counts never include another test's files.
        /// </summary>
        private readonly string _pages = Path.Combine(Path.GetTempPath(), "hid-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Set before any device object is built, since the pages folder is read from this
        /// process-wide variable; test parallelization is off for the assembly, so no other test
        /// changes it meanwhile.
        /// </summary>
        public HidPrintTests() => Environment.SetEnvironmentVariable("CSUSBDLL_PAGES", _pages);

        /// <summary>
        /// Each of the pages pages holds one TEXT object at 2,2 sized 25 by 8, and printSet is
        /// passed through unchanged.
        /// </summary>
        private static SDKSPParamter Job(int pages, SDKPrintSet printSet) => new SDKSPParamter
        {
            PrintSet = printSet,
            PrintPages = Enumerable.Range(1, pages).Select(i => new SDKPrintPage
            {
                DrawObjects = { new SDKPrintPageDrawObject { Format = "TEXT", Content = "HID 标签", FontSize = "4", X = 2, Y = 2, Width = 25, Height = 8 } }
            }).ToList()
        };

        /// <summary>
        /// Returns an empty array until the first page creates the folder, so a count taken before
        /// printing is zero.
        /// </summary>
        private string[] Pages() => Directory.Exists(_pages) ? Directory.GetFiles(_pages).OrderBy(f => f).ToArray() : Array.Empty<string>();

        [Fact]
        public void T50ProJobPrintsBothPages()
        {
            var paramter = Job(2, new SDKPrintSet { Width = 40, Height = 30, DPI = 8 });
            // The print set is derived from the job and device path first, because the image
            // helper and the controller both take it.
            SDKPrintSet set = CommonHelper.GetPrintSetting(paramter, T50Pro);
            CommonHelper.GetPrintImageListForT5080(paramter, set, out var images, T50Pro);
            var crt = new frmHIDPrintCrt(T50Pro, new StandInHidDevice(T50Pro));

            // AddPrintTask returns only when the job has ended, so the result and pages can be
            // checked right after.
            crt.AddPrintTask(images, null, set, paramter);

            Assert.Equal("打印已完成", crt.printResult.PrintDes);
            Assert.Equal(2, Pages().Length);
            using var page = Image.Load<Rgba32>(Pages()[0]);
            // 240 matches the 30 mm Height at DPI 8.
            Assert.Equal((240, 384), (page.Width, page.Height));
            Assert.True(Pictures.Dark(page, 0, 0, 240, 384) > 300, "the text is printed");
        }

        [Fact]
        public void SpJobPrintsPagesAsLongAsTheirTape()
        {
            var paramter = Job(1, new SDKPrintSet { MaterialWidthmm = 30, MaterialHeightmm = 12, DPI = 11.8f, MaxDotValue = 672 });
            SDKPrintSet set = CommonHelper.GetPrintSetting(paramter, SP350);
            // The SP helper also returns the tape lengths, which AddPrintTask takes where the
            // T50Pro job passes null.
            CommonHelper.GetPrintImageListForSP(paramter, set, out var images, out var tapes, SP350);
            var crt = new frmHIDPrintCrt(SP350, new StandInHidDevice(SP350));

            crt.AddPrintTask(images, tapes, set, paramter);

            Assert.Equal("打印已完成", crt.printResult.PrintDes);
            using var page = Image.Load<Rgba32>(Pages().Single());
            // 354 is 30 mm at DPI 11.8, and 672 is the MaxDotValue in the set, so the page is as
            // long as the tape.
            Assert.Equal((354, 672), (page.Width, page.Height));
            Assert.True(Pictures.Dark(page, 0, 0, 354, 672) > 300, "the text is printed");
        }

        [Fact]
        public async Task CancelStopsAHidJobPartWay()
        {
            // Copy = 10 asks for ten pages, so a stop after the first leaves between one and nine.
            var paramter = Job(1, new SDKPrintSet { Width = 40, Height = 30, DPI = 8, Copy = 10 });
            SDKPrintSet set = CommonHelper.GetPrintSetting(paramter, T50Pro);
            CommonHelper.GetPrintImageListForT5080(paramter, set, out var images, T50Pro);
            var crt = new frmHIDPrintCrt(T50Pro, new StandInHidDevice(T50Pro));

            // The job runs on another thread so this one can watch for the first page and set
            // _bCancelled while printing goes on.
            var job = Task.Run(() => crt.AddPrintTask(images, null, set, paramter));
            // Waits up to 30 s; if no page appears, the page count stays at zero and the range
            // check below fails.
            SpinWait.SpinUntil(() => Pages().Length > 0, 30000);
            crt._bCancelled = true;
            await job.WaitAsync(TimeSpan.FromSeconds(30));

            // A stopped job still ends in the Completed state, and only PrintDes tells it apart
            // from a finished one.
            Assert.Equal(DeviceState.Completed, crt.printResult.State);
            Assert.Equal("打印被终止！", crt.printResult.PrintDes);
            Assert.InRange(Pages().Length, 1, 9);
        }

        [Fact]
        public void ReadingTwoReportsFillsTheWholeBuffer()
        {
            using var stream = new StandInHidDevice(@"\\?\hid#vid_1820&pid_2073&mi_00#read").Open();
            var packet = new byte[512];
            packet[0] = 0x01;
            // Byte 1 holds the frame id and is also the loop variable, so exactly two packets are
            // written, with ids 7 and 8.
            for (packet[1] = 7; packet[1] <= 8; packet[1]++)
            {
                HidUsbCtrlFunc.BulkWrite(stream, packet, packet.Length, 0); // each packet is acknowledged with 01, its frame id
            }
            var read = new byte[100];

            // A single 100-byte read returns both acknowledgments, the second starting at index 63
            // right after the first report's bytes.
            Assert.Equal(1, HidUsbCtrlFunc.BulkRead(stream, read, read.Length, 500));
            Assert.Equal(new byte[] { 1, 7, 1, 8 }, new[] { read[0], read[1], read[63], read[64] });
        }

        [Fact]
        public void TypesOfDifferentFamiliesAreNotEqual()
        {
            Assert.False(HidUsbCtrlFunc.IsEquality((int)EN_DevType.MP7640, (int)EN_DevType.TP6541));
            Assert.True(HidUsbCtrlFunc.IsEquality((int)EN_DevType.TP6541, (int)EN_DevType.TP80));
        }
    }
}

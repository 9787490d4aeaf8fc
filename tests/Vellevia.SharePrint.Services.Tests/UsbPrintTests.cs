/*
 * Sends print jobs over the WebSocket as anonymous objects serialized by Client.Send. It then
 * checks the PNG pages the USB printers write into the Client's pages folder and the print result
 * polled with GetPrintResult. Most tests list their printer through the Client constructor, wait
 * for the expected page count, then wait for state 2 with the expected PrintDes. Pictures decodes
 * text areas, barcodes and QR codes from the pages. Other tests cover stopping long jobs, bad
 * messages, saved settings files, two printers at once, unknown device paths, image URLs and
 * ImgConverter's margin search.
 */
using Newtonsoft.Json;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using Vellevia.SharePrint.Services.UsbDev;
using Vellevia.SharePrint.ShareModules.Memory;
using Xunit;

namespace Vellevia.SharePrint.Services.Tests
{
    /// <summary>
    /// Print jobs on the stand-in USB printers (LP, TP2000, MP5056), their result, stop and settings.
    /// </summary>
    [Collection("service")]
    public class UsbPrintTests
    {
        private readonly ServiceFixture _fixture;

        public UsbPrintTests(ServiceFixture fixture) => _fixture = fixture;

        /// <summary>
        /// Page one is printed repeat times and holds text and a Code 128 barcode, and page two is
        /// a single QR code, so a job gives repeat + 1 pages; a null printSet is sent as a null
        /// PrintSet.
        /// </summary>
        private static object LpJob(int repeat, object printSet = null) => new
        {
            DevicePath = Client.LP,
            UserId = "user-1",
            PrintSet = printSet,
            PrintPages = new object[]
            {
                new { Width = 40, Repeat = repeat, DrawObjects = new object[]
                {
                    new { Format = "TEXT", Content = "LP标签 Hello", X = 1, Y = 1, Width = 38, Height = 6, FontSize = "4", FontName = "宋体" },
                    new { Format = "CODE_128", Content = "ABC-12345", X = 1, Y = 9, Width = 38, Height = 10, FontSize = "2" }
                } },
                new { Width = 40, DrawObjects = new object[]
                {
                    new { Format = "QRCODE", Content = "https://example.com/label", X = 10, Y = 1, Width = 18, Height = 18 }
                } }
            }
        };

        /// <summary>
        /// At DPI 8 a 40 mm page is 320 dots wide, and PrintHeightdot fixes its height at 160 dots.
        /// </summary>
        private static readonly object LpSet = new { DPI = 8, PrintHeightdot = 160, Copy = 1 };

        [Fact]
        public async Task LpJobPrintsEachPageAndReportsCompletion()
        {
            using var client = new Client(_fixture, Client.LP);
            await client.Send("DoPrint", LpJob(2, LpSet));

            await client.WaitPages(3); // the printer keeps the last job's result until this one starts
            // The UserId sent with the job comes back in the print result.
            var result = await client.WaitResult(Client.LP, "打印已完成");
            Assert.Equal("user-1", result.Value<string>("UserId"));
            string[] pages = client.PageFiles();
            Assert.Equal(3, pages.Length);
            using var first = Pictures.Load(pages[0]);
            using var copy = Pictures.Load(pages[1]);
            using var qr = Pictures.Load(pages[2]);
            // 320 by 160 follows from Width 40 at DPI 8 and PrintHeightdot 160.
            Assert.Equal((320, 160), (first.Width, first.Height));
            Assert.True(Pictures.Dark(first, 8, 8, 300, 48) > 500, "the text is printed");
            // The barcode starts at Y = 9 mm, which is 72 dots, so a crop from row 64 to the
            // bottom holds it whole with a margin and leaves out the text above.
            Assert.Equal("ABC-12345", Pictures.Decode(first.Clone(x => x.Crop(new Rectangle(0, 64, 320, 96)))));
            // Page two repeats page one, so its dark pixel count must match exactly.
            Assert.Equal(Pictures.Dark(first, 0, 0, 320, 160), Pictures.Dark(copy, 0, 0, 320, 160));
            Assert.Equal("https://example.com/label", Pictures.Decode(qr));
        }

        /// <summary>
        /// Prints one 40 mm page with the given objects on the LP and returns its image, which the
        /// caller disposes.
        /// </summary>
        private async Task<Image<Rgba32>> LpPage(params object[] drawObjects)
        {
            using var client = new Client(_fixture, Client.LP);
            await client.Send("DoPrint", new { DevicePath = Client.LP, PrintSet = LpSet, PrintPages = new[] { new { Width = 40, DrawObjects = drawObjects } } });
            await client.WaitPages(1);
            await client.WaitResult(Client.LP, "打印已完成");
            return Pictures.Load(client.PageFiles().Single());
        }

        [Fact]
        public async Task CentredTextWiderThanItsBoxIsSqueezedIntoIt()
        {
            // X 10 and Width 10 place the box at dots 80 to 160, and the long centred text must
            // fit inside it rather than spill to the left.
            using var page = await LpPage(new { Format = "TEXT", Content = "Centred label text ABCDEFGHIJ", Align = 1, X = 10, Y = 1, Width = 10, Height = 6, FontSize = "4" });

            Assert.True(Pictures.Dark(page, 80, 0, 80, 64) > 100, "the text is printed in its box");
            // Columns 0 to 77 must stay blank, two dots short of the box edge at 80.
            Assert.Equal(0, Pictures.Dark(page, 0, 0, 78, 160));
        }

        [Fact]
        public async Task ColouredPicturePrintsAsDots()
        {
            string picture = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var cyan = new Image<Rgba32>(80, 80, new Rgba32(0, 255, 255, 255)))
            {
                cyan.SaveAsPng(picture);
            }

            // The picture sits at 8,8 and is 80 dots square, which is 10 mm at DPI 8.
            using var page = await LpPage(new { Format = "IMAGE", Content = picture, X = 1, Y = 1, Width = 10, Height = 10 });

            // Cyan sums to 510 and would not count as dark, so more than 5,600 of the 6,400 pixels
            // being dark shows the colour was printed as dots.
            Assert.True(Pictures.Dark(page, 8, 8, 80, 80) > 80 * 70, "the cyan picture is printed");
        }

        [Fact]
        public void MarginRowIsFoundAboveColouredContent()
        {
            using var image = new Image<Rgba32>(40, 40, new Rgba32(255, 255, 255, 255));
            // Rows 0 to 9 stay white and rows from 10 on are cyan, so the last blank row above the
            // content is 9.
            for (int y = 10; y < 40; y++)
            {
                for (int x = 0; x < 40; x++)
                {
                    image[x, y] = new Rgba32(0, 255, 255, 255);
                }
            }
            var converter = new ImgConverter();
            converter.SetImg(image, Client.TP2000);

            Assert.Equal(9, converter.GetMarginPrevIndex());
        }

        [Theory]
        [InlineData(Client.LP, false)]
        [InlineData(Client.MP50, false)]
        [InlineData(Client.LP, true)]
        [InlineData(Client.MP50, true)]
        public async Task StopPrintEndsALongJob(string path, bool listPrintersMeanwhile)
        {
            using var client = new Client(_fixture, path);
            // The LP job repeats its first page 20 times and adds its QR page, and the MP50 job
            // sets Copy 20, so either one runs long enough to be stopped.
            await client.Send("DoPrint", path == Client.LP ? LpJob(20, LpSet) : new
            {
                DevicePath = path,
                PrintSet = new { Width = 40, Height = 30, Copy = 20 },
                PrintPages = new[] { new { DrawObjects = new[] { new { Format = "TEXT", Content = "MP50", X = 1, Y = 1, Width = 30, Height = 8, FontSize = "4" } } } }
            });
            // StopPrint is sent only after a page exists, so the job is known to be running.
            await client.WaitPages(1);
            if (listPrintersMeanwhile)
            {
                // Refreshing the device list mid-job checks that the stop still reaches the
                // running job afterwards.
                await client.Ask("GetDevicePaths");
            }

            await client.Send("StopPrint", new { DevicePath = path });

            var result = await client.WaitResult(path, "打印被终止！");
            Assert.Equal("打印被终止！", result.Value<string>("PrintDes"));
            // At least one page but fewer than the 20 asked for shows the job was cut short.
            Assert.InRange(client.PageFiles().Length, 1, 19);
        }

        [Fact]
        public async Task BadJobsPrintNothingAndTheServiceGoesOn()
        {
            using var client = new Client(_fixture);
            // Content is a string that is not valid JSON, so this job is rejected.
            await client.Send("{\"Action\":\"DoPrint\",\"Content\":\"{not json\"}");
            // This Client listed no device, so the LP path is unknown and this job prints nothing
            // either.
            await client.Send("DoPrint", LpJob(1, LpSet));
            // A fixed wait is used because no page is expected to appear.
            await Task.Delay(6000);

            Assert.Empty(client.PageFiles());
            // The service still answers after both bad jobs, and -1 is the empty device list
            // reply.
            Assert.Equal(-1, (await client.Ask("GetDevicePaths")).Value<int>("ResultCode"));
        }

        [Fact]
        public async Task SavedSettingsAreUsedByAJobWithoutPrintSet()
        {
            using var client = new Client(_fixture, Client.LP);
            // Three test paths: a file that is not .ini, an .ini outside ProgramDataPath, and an
            // .ini with a Chinese name inside it; only the last is expected to be written.
            string notIni = Path.Combine(ShareMemery.ProgramDataPath, "LP.txt");
            string outside = Path.Combine(Path.GetTempPath(), $"LP-{Guid.NewGuid():N}.ini");
            string cjkIni = Path.Combine(ShareMemery.ProgramDataPath, "标签设置.ini");
            var settings = JsonConvert.SerializeObject(new { DPI = 8, PrintHeightdot = 160, Copy = 2 });
            // a message over 4096 bytes whose first Chinese character spans the handler's 4096-byte chunks
            string head = "{\"Action\":\"SaveConfig\",\"Content\":{\"Pad\":\"", path = $"\",\"ConfigFilePath\":\"{ShareMemery.ProgramDataPath}/";
            // head + pad + path comes to 4095 bytes, so the three UTF-8 bytes of the file name's
            // first character are bytes 4096 to 4098, across the first chunk boundary.
            string pad = new string('x', 4095 - System.Text.Encoding.UTF8.GetByteCount(head + path));
            try
            {
                await client.Send("SaveConfig", new { ConfigFilePath = notIni, SDKPrintSet = settings });
                await client.Send("SaveConfig", new { ConfigFilePath = outside, SDKPrintSet = settings });
                // Sent as raw text so that the Pad field sets the byte layout exactly.
                await client.Send(head + pad + path + "标签设置.ini\",\"SDKPrintSet\":" + JsonConvert.ToString(settings) + "}}");
                // Settings saved to the LP's own config file, with Copy 2, are what the DoPrint
                // below uses.
                await client.Send("SaveConfig", new { ConfigFilePath = ShareMemery.ConfigFilePath_LP, SDKPrintSet = settings });
                // No PrintSet is sent, so the DPI and copies must come from the saved file.
                await client.Send("DoPrint", new
                {
                    DevicePath = Client.LP,
                    PrintPages = new[] { new { Width = 30, DrawObjects = new[] { new { Format = "TEXT", Content = "INI", X = 1, Y = 1, Width = 20, Height = 8, FontSize = "5" } } } }
                });

                await client.WaitPages(2);
                await client.WaitResult(Client.LP, "打印已完成");
                Assert.False(File.Exists(notIni));
                Assert.False(File.Exists(outside));
                Assert.True(File.Exists(cjkIni));
                string[] pages = client.PageFiles();
                // Copy 2 gives two pages, and 240 dots is the 30 mm page at the saved DPI 8.
                Assert.Equal(2, pages.Length);
                using var page = Pictures.Load(pages[0]);
                Assert.Equal(240, page.Width);
            }
            finally
            {
                // Runs even when an assert fails, so later LP jobs never read these settings;
                // File.Delete does not throw for a missing file.
                File.Delete(ShareMemery.ConfigFilePath_LP);
                File.Delete(cjkIni);
                File.Delete(outside);
            }
        }

        [Fact]
        public async Task Tp2000AndMp5056JobsPrintTheirLabels()
        {
            using var client = new Client(_fixture, Client.TP2000, Client.MP50);
            // Both jobs are sent one after the other before any wait, so each printer has its own
            // job in progress.
            await client.Send("DoPrint", new
            {
                DevicePath = Client.TP2000,
                PrintSet = new { DPI = 11.8, MaterialWidthmm = 50, MaterialHeightmm = 30, MaxDotValue = 672 },
                PrintPages = new[] { new { DrawObjects = new[] { new { Format = "QRCODE", Content = "TP2000 label", X = 15, Y = 5, Width = 20, Height = 20 } } } }
            });
            await client.Send("DoPrint", new
            {
                DevicePath = Client.MP50,
                PrintSet = new { Width = 40, Height = 30, Direction = 0 },
                PrintPages = new[] { new { DrawObjects = new[] { new { Format = "QRCODE", Content = "MP5056 label", X = 10, Y = 5, Width = 20, Height = 20 } } } }
            });

            string[] pages = await client.WaitPages(2);
            Assert.Equal(2, (await client.WaitResult(Client.MP50, "打印已完成")).Value<int>("State"));
            Assert.Equal(2, pages.Length);
            // Page file names contain the tail of the device path, which tells the two pages
            // apart.
            using var mp = Pictures.Load(pages.Single(p => p.Contains("mp01")));
            using var tp = Pictures.Load(pages.Single(p => p.Contains("tp01")));
            // 672 is the MaxDotValue sent; the MP50 page is 320 wide from 40 mm at DPI 8, and 384
            // is the MP50 dot value in the device list.
            Assert.Equal((354, 672), (tp.Width, tp.Height));
            Assert.Equal("TP2000 label", Pictures.Decode(tp));
            Assert.Equal((320, 384), (mp.Width, mp.Height));
            Assert.Equal("MP5056 label", Pictures.Decode(mp));
        }

        [Fact]
        public async Task AJobForAPrinterNotFoundPrintsOnNoOtherPrinter()
        {
            using var client = new Client(_fixture, Client.TP2000);
            // tp99 was never listed, and its job must not fall back to the listed TP2000.
            foreach (string path in new[] { @"\\?\usb#vid_1820&pid_2038#tp99", Client.TP2000 })
            {
                await client.Send("DoPrint", new
                {
                    DevicePath = path,
                    PrintSet = new { DPI = 11.8, MaterialWidthmm = 50, MaterialHeightmm = 30, MaxDotValue = 672 },
                    PrintPages = new[] { new { DrawObjects = new[] { new { Format = "TEXT", Content = "TP2000", X = 1, Y = 1, Width = 30, Height = 8, FontSize = "4" } } } }
                });
            }

            // Waits up to 15 s for two pages, and only the one from the second job may appear.
            Assert.Single(await client.WaitPages(2, 15));
        }

        [Fact]
        public async Task ImageUrlLabelsPrintAtTheSizeTheClientSent()
        {
            // Serves a black PNG for the label URL, and disposing the listener at the end stops
            // it.
            using var listener = Pictures.ServeBlackPng(out string url);
            using var client = new Client(_fixture, Client.MP50);
            // Removes any earlier copy so the check below only sees a file this job left behind.
            File.Delete("output_image.png");

            // An array of image labels with no Action wrapper; imageWidth 50 gives 400 dots at 8
            // per mm on the MP50.
            await client.Send(JsonConvert.SerializeObject(new[]
            {
                new { ImageUrl = url + "label.png", imageWidth = 50, imageHeight = 30, Copies = 1 }
            }));

            using var page = Pictures.Load((await client.WaitPages(1)).Single());
            Assert.False(File.Exists("output_image.png"), "no copy of the picture is left in the working folder");
            Assert.Equal(400, page.Width);
            // The 240-dot square from 80,72 is 30 mm at DPI 8, and more than 48,000 of its 57,600
            // pixels must be dark.
            Assert.True(Pictures.Dark(page, 80, 72, 240, 240) > 240 * 200, "the image fills the middle of the label");
        }
    }
}

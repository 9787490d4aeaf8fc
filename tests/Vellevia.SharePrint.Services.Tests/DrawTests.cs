using System.Text;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using Vellevia.SharePrint.Services.Helper;
using Vellevia.SharePrint.Services.Model;
using Vellevia.SharePrint.ShareModules.Model;
using Xunit;

namespace Vellevia.SharePrint.Services.Tests
{
    /// <summary>
    /// Label content drawn by CommonHelper's renderers, as the print paths call them.
    /// </summary>
    public class DrawTests
    {
        private static readonly SDKPrintSet Set = new SDKPrintSet { DPI = 8, Width = 80, Height = 60, Copy = 1 };

        private static SDKPrintPageDrawObject Obj(string format, string content, decimal x, decimal y, decimal w, decimal h) =>
            new SDKPrintPageDrawObject { Format = format, Content = content, X = x, Y = y, Width = w, Height = h, FontSize = "2" };

        private static Image<Rgba32> Render(params SDKPrintPageDrawObject[] objects)
        {
            var paramter = new SDKSPParamter { PrintPages = new List<SDKPrintPage> { new SDKPrintPage { DrawObjects = objects.ToList() } } };
            CommonHelper.GetPrintImageListForDriver(paramter, Set, out var images);
            return images.Single();
        }

        /// <summary>
        /// Dark pixels in the object's box; a line's box runs from (X, Y) to (X1, Y1), as thick as its Width.
        /// </summary>
        private static int Dark(Image<Rgba32> page, SDKPrintPageDrawObject o) => o.Format == "LINE"
            ? Pictures.Dark(page, (int)(o.X * 8), (int)((o.Y - o.Width) * 8), (int)((o.X1 - (float)o.X) * 8), (int)(o.Width * 16))
            : Pictures.Dark(page, (int)(o.X * 8), (int)(o.Y * 8), (int)(o.Width * 8), (int)(o.Height * 8));

        [Fact]
        public void EveryFormatDrawsInsideItsBox()
        {
            string picture = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var black = new Image<Rgba32>(40, 40, new Rgba32(0, 0, 0, 255)))
            {
                black.SaveAsPng(picture);
            }
            var objects = new[]
            {
                new SDKPrintPageDrawObject { Format = "TEXT", Content = "硕Label", FontName = "宋体", FontSize = "4", X = 1, Y = 1, Width = 36, Height = 6 },
                Obj("IMAGE", picture, 40, 1, 10, 10),
                Obj("EAN_13", "690123456789", 1, 12, 36, 12),
                Obj("CODE_39", "CODE39", 40, 12, 36, 12),
                Obj("CODE_128", "Code-128", 1, 26, 36, 12),
                Obj("QRCODE", "qr content", 40, 26, 16, 16),
                new SDKPrintPageDrawObject { Format = "LINE", X = 1, Y = 45, X1 = 70, Y1 = 45, Width = 0.5m, Height = 1 },
                Obj("RECTANGLE", "r", 1, 48, 30, 10),
            };

            using var page = Render(objects);

            foreach (var o in objects)
            {
                Assert.True(Dark(page, o) > 20, $"{o.Format} is drawn in its box");
            }
            Assert.Equal("qr content", Pictures.Decode(page.Clone(x => x.Crop(new Rectangle(300, 188, 160, 160)))));
            Assert.Equal("6901234567892", Pictures.Decode(page.Clone(x => x.Crop(new Rectangle(0, 88, 304, 104)))));
        }

        [Fact]
        public void PageWithoutObjectsStaysWhite()
        {
            using var page = Render();
            Assert.Equal((640, 480), (page.Width, page.Height));
            Assert.Equal(0, Pictures.Dark(page, 0, 0, 640, 480));
        }

        [Fact]
        public void Ean13WithLettersLeavesItsBoxBlank()
        {
            var bad = Obj("EAN_13", "69012345678A", 1, 1, 36, 12);
            var text = new SDKPrintPageDrawObject { Format = "TEXT", Content = "OK", FontSize = "4", X = 1, Y = 20, Width = 20, Height = 6 };

            using var page = Render(bad, text);

            Assert.Equal(0, Dark(page, bad));
            Assert.True(Dark(page, text) > 20);
        }

        [Fact]
        public void SpreadsheetRowsBecomePagesOnTheTpPath()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            string csv = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            File.WriteAllText(csv, "Name\nAlpha\nBeta\nGamma\n");
            var paramter = new SDKSPParamter
            {
                PrintPages = new List<SDKPrintPage>
                {
                    new SDKPrintPage { Width = 30, ExcelFilePath = csv, DrawObjects = { new SDKPrintPageDrawObject { Format = "TEXT", Content = "x", ColumnIndex = 0, FontSize = "4", X = 1, Y = 1, Width = 28, Height = 8 } } }
                }
            };

            CommonHelper.GetPrintImageListForTP(paramter, new SDKPrintSet { DPI = 8, PrintHeightdot = 144 }, out var images, out var lengths, @"\\?\hid#vid_1820&pid_202b&mi_00#tp01");

            Assert.Equal(3, images.Count);
            Assert.Equal(new float[] { 30, 30, 30 }, lengths);
            Assert.Equal("Gamma", paramter.PrintPages[0].DrawObjects[0].Content);
        }
    }
}

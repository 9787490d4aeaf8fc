using System.Net;
using System.Net.WebSockets;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Vellevia.SharePrint.Services.Tests
{
    /// <summary>
    /// The real Program, its controllers and WebSocket handler, started once for all tests.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        public WebApplicationFactory<Program> Factory { get; } = new WebApplicationFactory<Program>();

        public void Dispose() => Factory.Dispose();
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }

    /// <summary>
    /// A WebSocket client of the service, and the stand-in USB printers it sees.
    /// </summary>
    public sealed class Client : IDisposable
    {
        public const string LP = @"\\?\usb#vid_1820&pid_2027#lp01";
        public const string TP2000 = @"\\?\usb#vid_1820&pid_2038#tp01";
        public const string MP50 = @"\\?\usb#vid_1820&pid_2064#mp01";
        public const string DT20 = @"\\?\usb#vid_1820&pid_dt20#dt01";

        private readonly WebSocket _ws;
        public string Pages { get; }

        public Client(ServiceFixture fixture, params string[] devices)
        {
            Pages = Path.Combine(Path.GetTempPath(), "pages-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("CSUSBDLL_DEVICES", string.Join(";", devices));
            Environment.SetEnvironmentVariable("CSUSBDLL_PAGES", Pages);
            _ws = fixture.Factory.Server.CreateWebSocketClient().ConnectAsync(new Uri("ws://localhost/"), CancellationToken.None).GetAwaiter().GetResult();
            if (devices.Length > 0)
            {
                // as a client does: list the printers before printing on one
                Ask("GetDevicePaths").GetAwaiter().GetResult();
            }
        }

        public Task Send(string text) => _ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);

        public Task Send(byte[] data) => _ws.SendAsync(data, WebSocketMessageType.Binary, true, CancellationToken.None);

        public Task Send(string action, object content) =>
            Send(new JObject { ["Action"] = action, ["Content"] = content == null ? null : JToken.FromObject(content) }.ToString());

        /// <summary>
        /// Sends an action and reads the reply.
        /// </summary>
        public async Task<JObject> Ask(string action, object content = null)
        {
            await Send(action, content);
            var buffer = new byte[1 << 16];
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20));
            var result = await _ws.ReceiveAsync(buffer, cts.Token);
            return JObject.Parse(Encoding.UTF8.GetString(buffer, 0, result.Count));
        }

        /// <summary>
        /// Waits until the print result of the path shows des, then returns it.
        /// </summary>
        public async Task<JObject> WaitResult(string path, string des, int seconds = 60)
        {
            JObject value = null;
            for (int i = 0; i < seconds * 2; i++)
            {
                value = (JObject)(await Ask("GetPrintResult", new { DevicePath = path }))["ResultValue"];
                if (value?.Value<string>("PrintDes") == des && value.Value<int>("State") == 2)
                {
                    break;
                }
                await Task.Delay(500);
            }
            return value;
        }

        /// <summary>
        /// Waits until the stand-in printers have written count pages, then returns all pages.
        /// </summary>
        public async Task<string[]> WaitPages(int count, int seconds = 60)
        {
            for (int i = 0; i < seconds * 4 && PageFiles().Length < count; i++)
            {
                await Task.Delay(250);
            }
            return PageFiles();
        }

        public string[] PageFiles() => Directory.Exists(Pages) ? Directory.GetFiles(Pages, "*.png").OrderBy(f => f).ToArray() : Array.Empty<string>();

        public void Dispose() => _ws.Dispose();
    }

    public static class Pictures
    {
        /// <summary>
        /// Dark pixels inside a rectangle of the image.
        /// </summary>
        public static int Dark(Image<Rgba32> image, int x, int y, int width, int height)
        {
            int dark = 0;
            for (int i = Math.Max(0, x); i < Math.Min(image.Width, x + width); i++)
            {
                for (int j = Math.Max(0, y); j < Math.Min(image.Height, y + height); j++)
                {
                    Rgba32 p = image[i, j];
                    if (p.R + p.G + p.B < 384)
                    {
                        dark++;
                    }
                }
            }
            return dark;
        }

        /// <summary>
        /// The text of the QR code or barcode in the image (given a white margin), or null.
        /// </summary>
        public static string Decode(Image<Rgba32> picture)
        {
            using var image = new Image<Rgba32>(picture.Width + 80, picture.Height + 80, new Rgba32(255, 255, 255, 255));
            image.Mutate(x => x.DrawImage(picture, new Point(40, 40), 1f));
            var bytes = new byte[image.Width * image.Height * 4];
            image.CopyPixelDataTo(bytes);
            var source = new ZXing.RGBLuminanceSource(bytes, image.Width, image.Height, ZXing.RGBLuminanceSource.BitmapFormat.RGBA32);
            var reader = new ZXing.BarcodeReaderGeneric { Options = { TryHarder = true } };
            return reader.Decode(source)?.Text;
        }

        public static Image<Rgba32> Load(string file) => Image.Load<Rgba32>(file);

        /// <summary>
        /// Serves a black 100x100 PNG at every path under the returned url, on 127.0.0.1.
        /// </summary>
        public static HttpListener ServeBlackPng(out string url)
        {
            var listener = new HttpListener();
            url = $"http://127.0.0.1:{Random.Shared.Next(20000, 60000)}/";
            listener.Prefixes.Add(url);
            listener.Start();
            _ = Task.Run(async () =>
            {
                using var image = new Image<Rgba32>(100, 100, new Rgba32(0, 0, 0, 255));
                using var png = new MemoryStream();
                image.SaveAsPng(png);
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    context.Response.ContentLength64 = png.Length; // the service asks in HTTP/1.0
                    await context.Response.OutputStream.WriteAsync(png.ToArray());
                    context.Response.Close();
                }
            });
            return listener;
        }
    }
}

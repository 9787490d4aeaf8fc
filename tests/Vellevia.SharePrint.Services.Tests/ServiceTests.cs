/*
 * Checks the hosted service from outside through the shared ServiceFixture: the Swagger page, the
 * named CORS policy, the HID and OEM REST device lists, the WebSocket device list with and without
 * printers, and how binary WebSocket messages are stored. Each Client sets the printer paths the
 * service sees through environment variables before it connects. Tests in the "service" collection
 * therefore run one at a time.
 */
using System.Net;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Vellevia.SharePrint.Services.Tests
{
    /// <summary>
    /// Start-up, the two REST calls, the device list and binary messages.
    /// </summary>
    [Collection("service")]
    public class ServiceTests
    {
        private readonly ServiceFixture _fixture;

        public ServiceTests(ServiceFixture fixture) => _fixture = fixture;

        [Fact]
        public async Task ServiceStartsAndServesSwaggerInDevelopment()
        {
            // A 200 here shows Program started with its middleware and serves the Swagger UI.
            var response = await _fixture.Factory.CreateClient().GetAsync("/swagger/index.html");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }

        [Fact]
        public void CorsPolicyWithCredentialsAllowsOnlyPagesOfThisMachine()
        {
            // The named policy is read from the registered CorsOptions, so the rules are checked
            // without sending a preflight request.
            var policy = _fixture.Factory.Services.GetRequiredService<IOptions<CorsOptions>>().Value.GetPolicy("CorsIpAccess");
            Assert.True(policy.IsOriginAllowed("http://localhost:8080"));
            Assert.False(policy.IsOriginAllowed("https://shop.example"));
        }

        [Fact]
        public async Task RestCallsAnswerTheDevicePaths()
        {
            // Creating the Client sets the three USB paths and lists them once over the WebSocket
            // before the REST calls.
            using var client = new Client(_fixture, Client.TP2000, Client.MP50, Client.LP);
            var http = _fixture.Factory.CreateClient();

            var hid = JObject.Parse(await (await http.PostAsync("/api/Device/GetDevicePaths", null)).Content.ReadAsStringAsync());
            Assert.Equal(0, hid.Value<int>("resultCode"));
            // All three paths are USB paths, so the HID list is empty but still reported as
            // success with code 0.
            Assert.Empty(hid["resultValue"]);

            var oem = JObject.Parse(await (await http.PostAsync("/api/OEMDevice/GetDevicePaths", null)).Content.ReadAsStringAsync());
            Assert.Equal(0, oem.Value<int>("resultCode"));
            // The OEM list returns only TP2000 and MP50, in that order, and leaves out the LP
            // path.
            Assert.Equal(new[] { Client.TP2000, Client.MP50 }, oem["resultValue"].Values<string>());
        }

        [Fact]
        public async Task DeviceListGivesNameDpiAndDotsOfEachPrinter()
        {
            const string mp50Pro = @"\\?\usb#vid_1820&pid_2065#mp02";
            // The fourth path is expected to report MP50 Pro values that differ from MP50 in DPI
            // and dot width.
            using var client = new Client(_fixture, Client.LP, Client.TP2000, Client.MP50, mp50Pro);
            var reply = await client.Ask("GetDevicePaths");

            Assert.Equal(0, reply.Value<int>("ResultCode"));
            // ToDictionary throws on a repeated key, so duplicate paths would fail here, and the
            // count check shows none were dropped.
            var devices = reply["ResultValue"].ToDictionary(d => d.Value<string>("DevicePath"));
            Assert.Equal(4, devices.Count);
            // Each tuple is the name, DPI and MaxDotValue that Info reads.
            Assert.Equal(("LP6400", 8f, 160), Info(devices[Client.LP]));
            Assert.Equal(("TP2000", 11.8f, 672), Info(devices[Client.TP2000]));
            Assert.Equal(("MP50", 8f, 384), Info(devices[Client.MP50]));
            Assert.Equal(("MP50 Pro", 11.8f, 576), Info(devices[mp50Pro]));
        }

        [Fact]
        public async Task DeviceListWithNoPrinterIsAnError()
        {
            // With no devices the constructor skips its own GetDevicePaths, so this is the first
            // listing.
            using var client = new Client(_fixture);
            var reply = await client.Ask("GetDevicePaths");
            Assert.Equal(-1, reply.Value<int>("ResultCode"));
            Assert.Equal("设备信息列表为空", reply.Value<string>("ErrorMsg"));
        }

        [Fact]
        public async Task BinaryMessagesAreSavedByTheirType()
        {
            using var client = new Client(_fixture);
            // The four PNG signature bytes start this array, followed by three arbitrary bytes;
            // the second message starts with the PDF header.
            byte[] png = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
            byte[] pdf = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 test");
            // The service writes received files into the current directory, which the test process
            // shares.
            string folder = Directory.GetCurrentDirectory();

            await client.Send(png);
            await client.Send(pdf);

            string pngFile = Path.Combine(folder, "received_file.png"), pdfFile = Path.Combine(folder, "received_file.pdf");
            // Polls up to 50 times at 100 ms for the PDF, the second message, to match; the PNG
            // file is then read without a wait of its own.
            for (int i = 0; i < 50 && !(File.Exists(pdfFile) && File.ReadAllBytes(pdfFile).SequenceEqual(pdf)); i++)
            {
                await Task.Delay(100);
            }
            Assert.Equal(png, File.ReadAllBytes(pngFile));
            Assert.Equal(pdf, File.ReadAllBytes(pdfFile));
        }

        /// <summary>
        /// Reads the three fields that DeviceListGivesNameDpiAndDotsOfEachPrinter compares.
        /// </summary>
        private static (string, float, int) Info(JToken device) =>
            (device.Value<string>("DeviceName"), device.Value<float>("DPI"), device.Value<int>("MaxDotValue"));
    }
}

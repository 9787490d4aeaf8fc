/*
 * Runs one WebSocket connection: it reads frames until the socket leaves the Open state, joins
 * fragments into whole text or binary messages, and hands each finished message to a handler. JSON
 * objects are routed by their Action value to device listing, print, stop, print-result and
 * config-save handlers, which reply with a serialized Result over the same socket. JSON arrays
 * describing page images go to PriviBexHandler, which builds an SDK print job and, if that fails,
 * renders each image and prints it through a driver printer. Both classes keep static print queues
 * guarded by two locks: one lock covers list access, and the other makes one worker thread at a
 * time print the queue head and then pause. Binary messages are written to a file in the working
 * directory.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp;
using Vellevia.SharePrint.Services.Enum;
using Vellevia.SharePrint.Services.Handler.CustomHandler;
using Vellevia.SharePrint.Services.Helper;
using Vellevia.SharePrint.Services.Model.CustomModel;
using Vellevia.SharePrint.Services.Model;
using Vellevia.SharePrint.Services.UsbDev;
using Vellevia.SharePrint.Services.Util;
using Vellevia.SharePrint.Services.Validator;
using Vellevia.SharePrint.ShareModules.Helpers;
using Vellevia.SharePrint.ShareModules.Memory;
using Vellevia.SharePrint.ShareModules.Model;
using Color = SixLabors.ImageSharp.Color;

namespace Vellevia.SharePrint.Services.Handler
{   
    /// <summary>
    /// Each instance serves one socket, but the print queue and its locks are static, so every
    /// connection shares them.
    /// </summary>
    public class WebSocketHandler
    {
        /// <summary>
        /// Set by HandleWebSocketCommunication and read by ResponseMessage to send replies.
        /// </summary>
        private WebSocket _webSocket;
        /// <summary>
        /// Allows one send at a time; replies are fire-and-forget from several handlers, and a
        /// WebSocket permits only one outstanding send.
        /// </summary>
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Held by a worker thread for the whole print and the pause that follows, so jobs from all
        /// instances print one after another.
        /// </summary>
        private static readonly object _lockDoPrint = new object();
        /// <summary>
        /// Guards every add, remove and clear on _printJObjs; it is never held during printing, so
        /// requests can enqueue while a job prints.
        /// </summary>
        private static readonly object _lockPrintJObjs = new object();

        /// <summary>
        /// Shared by DoPrint, LocalDoPrint and StopPrint; worker threads always print element 0 and
        /// then remove it.
        /// </summary>
        private static List<JObject> _printJObjs = new List<JObject>();

        /// <summary>
        /// Pause in milliseconds after each print, taken while _lockDoPrint is held, so the next
        /// queued job starts at least 2000 ms later.
        /// </summary>
        const int PRINTMM = 2000;

        /// <summary>
        /// Key of the request payload, which is itself JSON text describing the job or device.
        /// </summary>
        const string MSG_CONTENT_KEY = "Content";
        /// <summary>
        /// Key whose value selects the handler in TextOption; it is matched case-insensitively.
        /// </summary>
        const string MSG_ACTION_KEY = "Action";

        /// <summary>
        /// Websocket通信操作
        /// </summary>
        /// <param name="webSocket"></param>
        public async Task HandleWebSocketCommunication(WebSocket webSocket)
        {
            // Stored before the state check so that ResponseMessage uses this connection's socket.
            _webSocket = webSocket;

            // A missing or non-open socket ends the call at once without reading.
            if (_webSocket == null || _webSocket.State != WebSocketState.Open)
            {
                return;
            }

            try
            {

                // -1 means a message is still being assembled, 0 means a text message is complete,
                // and 1 means a binary message is complete.
                int msgType = -1;
                // These accumulators live across receive calls because one message can span many
                // 4096-byte reads.
                StringBuilder revTextMsg = new StringBuilder();
                MemoryStream revByteMsg = new MemoryStream();
                // The decoder keeps an incomplete multi-byte UTF-8 sequence from one read until
                // the next read supplies the rest.
                Decoder utf8Decoder = Encoding.UTF8.GetDecoder();

                // Ends once a close handshake or failure moves the socket out of Open.
                while (_webSocket.State == WebSocketState.Open)
                {
                    var buffer = new byte[4096];
                    // No cancellation token is used, so this waits until a frame arrives or the
                    // socket fails.
                    var result = await _webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);


                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        //字符串消息（跨分片的多字节字符由解码器接续）
                        char[] msg = new char[Encoding.UTF8.GetMaxCharCount(result.Count)];
                        // Passing EndOfMessage as flush empties the decoder at the end of each
                        // message. For example, if a 3-byte character has 2 bytes at the end of
                        // one read, no character comes out until the next read brings the third
                        // byte.
                        revTextMsg.Append(msg, 0, utf8Decoder.GetChars(buffer, 0, result.Count, msg, 0, result.EndOfMessage));
                        // Only the final fragment marks the message complete; earlier fragments
                        // just append.
                        if (result.EndOfMessage)
                        {
                            msgType = 0;
                        }
                    }
                    else if (result.MessageType == WebSocketMessageType.Binary)
                    {
                        //byte流消息(图片打印)
                        revByteMsg.Write(buffer, 0, result.Count);
                        if (result.EndOfMessage)
                        {
                            msgType = 1;
                        }
                    }
                    else
                    {
                        // Any other frame type is a close request, which is answered with a normal
                        // closure before returning.
                        await _webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closing", CancellationToken.None);
                        return;
                    }

                    //消息处理
                    if (msgType == 0)
                    {
                        //string消息
                        TextOption(revTextMsg);
                        msgType = -1;
                        // A new builder for the next message; no text from the previous message
                        // carries over.
                        revTextMsg = new StringBuilder();
                    }
                    else if (msgType == 1)
                    {
                        //binary消息
                        BinaryOption(revByteMsg);
                        revByteMsg.Dispose();
                        msgType = -1;
                        revByteMsg = new MemoryStream();
                    }
                }
            }
            catch (Exception ex)
            {
                // A receive failure, such as an abrupt disconnect, ends the loop; the error is
                // logged and the socket is not closed here.
                LogHelper.Error(ex.ToString());
            }

        }

        /// <summary>
        /// TestBuilder消息处理
        /// </summary>
        /// <param name="stringBuilder"></param>
        private void TextOption(StringBuilder stringBuilder)
        {
            try
            {
                // A null or empty message is ignored and gets no reply.
                if (stringBuilder != null && stringBuilder.Length > 0)
                {
                    string message = stringBuilder.ToString();

                    // Logs the message with all whitespace removed, including spaces inside
                    // values; for example "{ \"Action\": \"DoPrint\" }" is logged as
                    // {"Action":"DoPrint"}.
                    LogHelper.Info(Regex.Replace(message, @"\s+", ""));

                    JObject? recvJObject = null;
                    JArray? recvJArray = null;
                    // The object form is tried first; the array form is tried only when the text
                    // is not a JSON object.
                    if (JSONValidator.IsValidJsonForJobj(message, out recvJObject))
                    {
                        //标准消息格式：Json
                        if (recvJObject != null && recvJObject.ContainsKey(MSG_ACTION_KEY))
                        {
                            string? action = recvJObject[MSG_ACTION_KEY]?.ToString();
                            if (!string.IsNullOrWhiteSpace(action))
                            {
                                // Upper-casing makes "doPrint" and "DOPRINT" equivalent. Unknown
                                // actions fall through the switch and get no reply.
                                switch (action.ToUpper())
                                {
                                    case "GETDEVICEPATHS":
                                        //获取设备路径
                                        GetDevicePaths();
                                        break;
                                    case "GETPRINTRESULT":
                                        //获取打印结果
                                        GetPrintResult(recvJObject);
                                        break;
                                    case "STOPPRINT":
                                        //停止打印
                                        StopPrint(recvJObject);
                                        break;
                                    case "DOPRINT":
                                        //打印
                                        DoPrint(recvJObject);
                                        break;
                                    case "SAVECONFIG":
                                        //保存INI文件
                                        SaveConfig(recvJObject);
                                        break;
                                    case "GETLOCALDEVICENAMES":
                                        //获取本地打印机名称
                                        GetLocalDeviceNames();
                                        break;
                                    case "LOCALDOPRINT":
                                        //本地打印
                                        LocalDoPrint(recvJObject);
                                        break;
                                }
                            }
                        }
                    }
                    else if (JSONValidator.IsValidJsonForJarray(message, out recvJArray))
                    {
                        //二维码、条形码打印格式
                        if (recvJArray != null && recvJArray.Count > 0)
                        {
                            // Only the first element is checked for the three image keys, but the
                            // whole message text is passed on. A first element that is not an
                            // object makes this cast throw, which the catch below logs.
                            JObject? recvJobj = (JObject)recvJArray[0];
                            // Key names are case-sensitive here: "imageWidth" and "imageHeight"
                            // must start lower-case.
                            if (recvJobj != null && recvJobj.ContainsKey("ImageUrl") && recvJobj.ContainsKey("imageWidth") && recvJobj.ContainsKey("imageHeight"))
                            {
                                // A new handler is created per message; its queue is static, so
                                // jobs from separate messages still line up together.
                                PriviBexHandler priviBexHandler = new PriviBexHandler();
                                priviBexHandler.PriviBexOption(message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }
        }

        /// <summary>
        /// 保存INI文件
        /// </summary>
        /// <param name="jObj"></param>
        private void SaveConfig(JObject jObj)
        {
            // Requests without Content are dropped silently, and this method never sends a reply.
            if (jObj == null || !jObj.ContainsKey(MSG_CONTENT_KEY))
            {
                return;
            }

            try
            {
                if (jObj != null && jObj[MSG_CONTENT_KEY] != null)
                {
                    // Content may be a JSON string or a nested object; ToString gives JSON text in
                    // both cases, and that text is parsed again below.
                    string? content = jObj[MSG_CONTENT_KEY]?.ToString();
                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        JObject? contentJobj = null;
                        if (JSONValidator.IsValidJsonForJobj(content, out contentJobj))
                        {
                            if (contentJobj != null && contentJobj["SDKPrintSet"] != null && contentJobj["ConfigFilePath"] != null)
                            {
                                string? sdkPringSetJson = contentJobj["SDKPrintSet"]?.ToString();
                                string? configFilePath = contentJobj["ConfigFilePath"]?.ToString();
                                //配置文件只能写在程序数据目录内
                                string configFolder = Path.GetFullPath(ShareMemery.ProgramDataPath) + Path.DirectorySeparatorChar;
                                // The path must be non-blank, end in .ini in any case, and resolve
                                // inside the data folder. GetFullPath resolves ".." segments and
                                // relative paths (against the current directory) before the prefix
                                // check, and the check ignores case only on Windows.
                                if (!string.IsNullOrWhiteSpace(configFilePath) && !string.IsNullOrWhiteSpace(sdkPringSetJson) && configFilePath.ToUpper().EndsWith(".INI")
                                    && Path.GetFullPath(configFilePath).StartsWith(configFolder, OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
                                {
                                    // The SDKPrintSet value is deserialized from its JSON text and
                                    // written into the chosen INI file.
                                    SDKPrintSet? sDKPrintSet = JsonConvert.DeserializeObject<SDKPrintSet>(sdkPringSetJson);
                                    ConfigHelper.WriteConfig(configFilePath, sDKPrintSet, true);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }
        }

        /// <summary>
        /// BinaryMessageHandler
        /// </summary>
        /// <param name="ms"></param>
        private async void BinaryOption(MemoryStream ms)
        {
            // An empty stream is ignored.
            if (ms != null && ms.Length > 0)
            {
                var receivedData = ms.ToArray();
                if (receivedData != null)
                {
                    // The file extension comes from the received bytes, so each binary message
                    // overwrites the previous file that had the same extension.
                    string fileType = FileHelper.GetFileType(receivedData);
                    string filePath = Path.Combine(Directory.GetCurrentDirectory(), $"received_file{fileType}");
                    await File.WriteAllBytesAsync(filePath, receivedData);
                }
            }
        }

        /// <summary>
        /// 响应消息
        /// </summary>
        /// <param name="strMsg"></param>
        private async void ResponseMessage(string strMsg)
        {
            // Blank messages, and replies after the socket has closed, are dropped without an
            // error.
            if (!string.IsNullOrWhiteSpace(strMsg) && _webSocket != null && _webSocket.State == WebSocketState.Open)
            {
                // Handlers call this without awaiting, so several replies may be in flight; the
                // semaphore queues them so sends do not overlap.
                await _sendLock.WaitAsync();
                try
                {
                    var byteMsg = Encoding.UTF8.GetBytes(strMsg);
                    // The whole reply goes as one text frame with EndOfMessage set.
                    await _webSocket.SendAsync(new ArraySegment<byte>(byteMsg), WebSocketMessageType.Text, true, CancellationToken.None);
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex.ToString());
                }
                finally
                {
                    // Released in finally so that a failed send does not block later replies.
                    _sendLock.Release();
                }
            }
        }

        /// <summary>
        /// 获取接入设备路径
        /// </summary>
        private void GetDevicePaths()
        {
            try
            {
                // Replies have one of two shapes: ResultCode 0 with the device list, or ResultCode
                // -1 with an error message and no list.
                Result<List<DeviceInfo>> result = new Result<List<DeviceInfo>>();
                // USB devices are addressed by path; name, DPI and maximum dot value are then
                // queried for each path.
                var devicePaths = WSPrintUtil.GetDevicePaths();
                if (devicePaths.Count > 0)
                {
                    List<DeviceInfo> devInfoList = new List<DeviceInfo>();
                    foreach (var path in devicePaths)
                    {
                        DeviceInfo deviceInfo = new DeviceInfo();
                        deviceInfo.DevicePath = path;
                        deviceInfo.DeviceName = WSPrintUtil.GetDevName(path);
                        deviceInfo.DPI = WSPrintUtil.GetDpi(path);
                        deviceInfo.MaxDotValue = WSPrintUtil.GetMaxDotValue(path);

                        devInfoList.Add(deviceInfo);
                    }

                    result.ResultValue = devInfoList;
                    result.ResultCode = 0;
                }
                else
                {
                    // An empty device list is reported to the client as an error, not as an empty
                    // success.
                    result.ErrorMsg = "设备信息列表为空";
                    result.ResultCode = -1;
                }

                // The client always gets a reply, unless an exception occurs before this line.
                ResponseMessage(JsonConvert.SerializeObject(result));
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }
        }

        /// <summary>
        /// 获取设备的名称
        /// </summary>
        private void GetLocalDeviceNames()
        {
            try
            {
                Result<List<DeviceInfo>> result = new Result<List<DeviceInfo>>();
                // Lists printers by driver name; these entries have no device path because
                // LocalDoPrint addresses them by DeviceName.
                var devicePaths = DriverHelper.GetDriverNames();
                if (devicePaths.Count > 0)
                {
                    List<DeviceInfo> devInfoList = new List<DeviceInfo>();
                    foreach (var name in devicePaths)
                    {
                        DeviceInfo deviceInfo = new DeviceInfo();
                        // An empty path tells the client this entry is a driver printer, not a USB
                        // path.
                        deviceInfo.DevicePath = "";
                        deviceInfo.DeviceName = name;
                        deviceInfo.DPI = DriverHelper.GetDPI(name);
                        deviceInfo.MaxDotValue = DriverHelper.GetMaxDotValue(name);

                        devInfoList.Add(deviceInfo);
                    }

                    result.ResultValue = devInfoList;
                    result.ResultCode = 0;
                }
                else
                {
                    // As in GetDevicePaths, no installed printers yields ResultCode -1.
                    result.ErrorMsg = "设备信息列表为空";
                    result.ResultCode = -1;
                }

                ResponseMessage(JsonConvert.SerializeObject(result));
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }
        }

        /// <summary>
        /// 本地打印
        /// </summary>
        /// <param name="jObj"></param>
        private void LocalDoPrint(JObject jObj)
        {
            // Requests without Content are dropped before queuing, and no reply is sent for any
            // print request.
            if (jObj == null || !jObj.ContainsKey(MSG_CONTENT_KEY))
            {
                return;
            }

            //放到队列里面处理
            if (_printJObjs == null)
            {
                // Recreates the shared queue if it is null, so the Add below always has a list.
                _printJObjs = new List<JObject>();
            }
            lock (_lockPrintJObjs)
            {
                // Enqueued under the list lock; the actual print happens on the thread started
                // below.
                _printJObjs.Add(jObj);
            }
            // One thread is started per request. Each thread prints whatever is at the head when
            // it gets _lockDoPrint, not necessarily its own request. Because each request adds one
            // entry and each thread removes one, N requests give N prints in enqueue order.
            new Thread(() =>
            {
                lock (_lockDoPrint)
                {
                    try
                    {
                        if (_printJObjs != null && _printJObjs.Count > 0)
                        {
                            // Peeks at the head without removing it, so the entry stays visible in
                            // the queue while it prints.
                            JObject? printObj = _printJObjs[0];
                            if (printObj != null && printObj.ContainsKey(MSG_CONTENT_KEY))
                            {
                                string? content = printObj[MSG_CONTENT_KEY]?.ToString();
                                if (!string.IsNullOrWhiteSpace(content))
                                {
                                    // Content is parsed as print parameters that carry the target
                                    // DeviceName, the page set and the pages.
                                    SDKSPParamter? sDKSPParamter = JsonConvert.DeserializeObject<SDKSPParamter>(content);
                                    if (sDKSPParamter != null)
                                    {
                                        DriverUtil.DoPrint(sDKSPParamter, sDKSPParamter.DeviceName);
                                        // The pause happens inside _lockDoPrint, so the next
                                        // thread cannot start its print until it ends.
                                        Thread.Sleep(PRINTMM);
                                    }
                                }
                            }

                            lock (_lockPrintJObjs)
                            {
                                if (printObj != null)
                                {
                                    // Removes the entry that was just printed. If StopPrint
                                    // cleared the queue in the meantime, there is nothing to
                                    // remove.
                                    _printJObjs.Remove(printObj);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure empties the whole queue, so pending jobs are dropped and
                        // later threads find nothing to print.
                        lock (_lockPrintJObjs)
                        {
                            _printJObjs.Clear();
                        }

                        LogHelper.Error(ex.ToString());
                    }
                }
            }).Start();
        }

        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="jObj"></param>
        private void DoPrint(JObject jObj)
        {
            // Same queuing scheme as LocalDoPrint, but the device is chosen by DevicePath.
            if (jObj == null || !jObj.ContainsKey(MSG_CONTENT_KEY))
            {
                return;
            }

            //放到队列里面处理
            if (_printJObjs == null)
            {
                _printJObjs = new List<JObject>();
            }
            lock (_lockPrintJObjs)
            {
                // Shares the queue with LocalDoPrint, so local and USB jobs print one at a time in
                // the order they arrived.
                _printJObjs.Add(jObj);
            }
            // One thread per request prints the current head, as described in LocalDoPrint.
            new Thread(() =>
            {
                lock (_lockDoPrint)
                {
                    try
                    {
                        if (_printJObjs != null && _printJObjs.Count > 0)
                        {
                            JObject? printObj = _printJObjs[0];
                            if (printObj != null && printObj.ContainsKey(MSG_CONTENT_KEY))
                            {
                                string? content = printObj[MSG_CONTENT_KEY]?.ToString();
                                if (!string.IsNullOrWhiteSpace(content))
                                {
                                    SDKSPParamter? sDKSPParamter = JsonConvert.DeserializeObject<SDKSPParamter>(content);
                                    if (sDKSPParamter != null)
                                    {
                                        // The device path decides the route. DT devices are
                                        // printed through the driver under a fixed printer name;
                                        // all other devices go straight to the USB path.
                                        bool isDt = OEMUsbCtrlFunc.IsDT(sDKSPParamter.DevicePath);
                                        if (isDt)
                                        {
                                            DriverUtil.DoPrint(sDKSPParamter, "DT20 Label Printer");
                                            Thread.Sleep(PRINTMM);
                                        }
                                        else
                                        {
                                            // The boolean result of the USB print is ignored here;
                                            // the entry is removed whether or not printing
                                            // succeeded.
                                            WSPrintUtil.DoPrint(sDKSPParamter, sDKSPParamter.DevicePath);
                                            Thread.Sleep(PRINTMM);
                                        }
                                    }
                                }
                            }

                            // Removing the printed head keeps the one-entry-per-thread balance
                            // that later threads depend on.
                            lock (_lockPrintJObjs)
                            {
                                if (printObj != null)
                                {
                                    _printJObjs.Remove(printObj);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        lock (_lockPrintJObjs)
                        {
                            // As in LocalDoPrint, a failure drops every queued job.
                            _printJObjs?.Clear();
                        }

                        LogHelper.Error(ex.ToString());
                    }
                }
            }).Start();
        }

        /// <summary>
        /// 获取打印结果
        /// </summary>
        /// <param name="jObj"></param>
        private void GetPrintResult(JObject jObj)
        {
            try
            {
                // Stays empty when Content is missing, blank or parses to null, and the query
                // below still runs with the empty path.
                string devPath = "";
                if (jObj != null && jObj[MSG_CONTENT_KEY] != null)
                {
                    string? content = jObj[MSG_CONTENT_KEY]?.ToString();
                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        //content为字符串（json）
                        SDKSPParamter? sDKSPParamter = JsonConvert.DeserializeObject<SDKSPParamter>(content);
                        if (sDKSPParamter != null)
                        {
                            devPath = sDKSPParamter.DevicePath;
                        }
                    }
                }

                // A null print result becomes ResultCode -1 with an error message; otherwise
                // ResultCode is 0 with the result.
                Result<PrintResult> result = new Result<PrintResult>();
                var printResult = WSPrintUtil.GetPrintResult(devPath);
                if (printResult != null)
                {

                    result.ResultValue = printResult;
                    result.ResultCode = 0;
                }
                else
                {
                    result.ErrorMsg = "获取打印结果失败";
                    result.ResultCode = -1;
                }

                // Unlike the print requests, this request always gets a reply unless an exception
                // is thrown first.
                ResponseMessage(JsonConvert.SerializeObject(result));
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }
        }

        /// <summary>
        /// 停止打印
        /// </summary>
        /// <param name="jObj"></param>
        private void StopPrint(JObject jObj)
        {
            try
            {
                // Defaults to an empty path when Content does not supply one.
                string devPath = "";
                if (jObj != null && jObj[MSG_CONTENT_KEY] != null)
                {
                    string? content = jObj[MSG_CONTENT_KEY]?.ToString();
                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        //content为字符串（json）
                        SDKSPParamter? sDKSPParamter = JsonConvert.DeserializeObject<SDKSPParamter>(content);
                        if (sDKSPParamter != null)
                        {
                            devPath = sDKSPParamter.DevicePath;
                        }
                    }
                }

                // The device is stopped before the queue is cleared; a job already printing still
                // completes its pause and its removal.
                WSPrintUtil.StopPrint(devPath);

                if (_printJObjs != null)
                {
                    lock (_lockPrintJObjs)
                    {
                        // Clearing the queue leaves threads still waiting for _lockDoPrint with
                        // nothing to print, so pending jobs are cancelled. No reply is sent.
                        _printJObjs.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }
        }
    }
}
namespace Vellevia.SharePrint.Services.Handler.CustomHandler
{
    /// <summary>
    /// Prints arrays of page-image descriptions. It uses its own static queue and locks, separate
    /// from WebSocketHandler's, so its jobs are not serialized against DoPrint or LocalDoPrint
    /// jobs.
    /// </summary>
    public class PriviBexHandler
    {
        /// <summary>
        /// Serializes this class's print threads across all instances.
        /// </summary>
        private static readonly object _lockDoPrint = new object();
        private static readonly object _lockPrintJObjs = new object();

        /// <summary>
        /// Each entry is one whole message: the list of pages printed as one job.
        /// </summary>
        private static List<List<PageImageObject>> _printJObjs = new List<List<PageImageObject>>();
        /// <summary>
        /// Milliseconds of pause after each job, taken while the print lock is held.
        /// </summary>
        private const int PRINTMM = 2000;

        public void PriviBexOption(string strAllMessage)
        {
            if (string.IsNullOrWhiteSpace(strAllMessage))
            {
                return;
            }

            // Malformed JSON throws here; the caller, TextOption, catches and logs it, because
            // this path runs synchronously up to the thread start.
            List<PageImageObject> pageImageObjects = JsonConvert.DeserializeObject<List<PageImageObject>>(strAllMessage);

            // Null or empty arrays are not queued.
            if (pageImageObjects == null || pageImageObjects.Count <= 0)
            {
                return;
            }

            DoPrint(pageImageObjects);
        }

        private void DoPrint(List<PageImageObject> pageImageObjects)
        {
            if (pageImageObjects == null || pageImageObjects.Count <= 0)
            {
                return;
            }

            //放到队列里面处理
            if (_printJObjs == null)
            {
                _printJObjs = new List<List<PageImageObject>>();
            }
            lock (_lockPrintJObjs)
            {
                // The whole page list is queued as a single entry.
                _printJObjs.Add(pageImageObjects);
            }
            // As in WebSocketHandler, each thread prints the current head and then removes it, so
            // jobs print in enqueue order.
            new Thread(() =>
            {
                lock (_lockDoPrint)
                {
                    try
                    {
                        if (_printJObjs != null && _printJObjs.Count > 0)
                        {
                            List<PageImageObject>? printObj = _printJObjs[0];
                            if (printObj != null && printObj.Count > 0)
                            {
                                // Runs inside the print lock, so the driver fallback for one job
                                // finishes before the next job starts.
                                StartPrinting(printObj);
                                Thread.Sleep(PRINTMM);
                            }

                            lock (_lockPrintJObjs)
                            {
                                if (printObj != null)
                                {
                                    _printJObjs.Remove(printObj);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        lock (_lockPrintJObjs)
                        {
                            // Any failure drops every queued page list.
                            _printJObjs.Clear();
                        }

                        LogHelper.Error(ex.ToString());
                    }
                }
            }).Start();
        }

        private void StartPrinting(List<PageImageObject> printJObjs)
        {
            // Nothing is printed for an empty list.
            if (printJObjs == null || printJObjs.Count <= 0)
            {
                return;
            }

            List<SDKPrintPage> sDKPrintPages = new List<SDKPrintPage>();
            SDKPrintSet sDKPrintSet = new SDKPrintSet();
            SDKSPParamter sDKSPParamter = new SDKSPParamter();
            int i = 0;
            foreach (var item in printJObjs)
            {
                // Job-wide settings such as gap, paper type, density, size and rotation come from
                // the first item only; later items affect only their own page.
                if (i == 0)
                {
                    sDKPrintSet.Direction = 0;
                    sDKPrintSet.Speed = 60;
                    sDKPrintSet.Gap = item.Gap;
                    sDKPrintSet.PaperType = item.PaperType;
                    sDKPrintSet.Copy = 1;
                    sDKPrintSet.Deepness = item.Density;
                    // Both DPI and MaxDotValue are fixed here instead of being read from the
                    // items.
                    sDKPrintSet.DPI = 8;
                    sDKPrintSet.Height = item.Height;
                    sDKPrintSet.Width = item.Width;
                    sDKPrintSet.MaxDotValue = 384;
                    sDKPrintSet.OneByOne = false;
                    sDKPrintSet.Rotate = item.Rotate;
                    sDKPrintSet.OffsetH = 0;
                    sDKPrintSet.OffsetV = 0;
                }

                // Each item becomes one page, repeated Copies times.
                SDKPrintPage sDKPrintPage = new SDKPrintPage();
                sDKPrintPage.Rotate = item.Rotate;
                sDKPrintPage.Repeat = item.Copies;
                // Each page holds one image object at the item's horizontal and vertical values,
                // sized to the item, with ImageUrl as its content and centered layout.
                sDKPrintPage.DrawObjects = new List<SDKPrintPageDrawObject>()
                {
                    new SDKPrintPageDrawObject()
                    {
                        AntiColor = false,
                        X = item.HorizontalNum,
                        Y = item.VerticalNum,
                        Width = item.Width,
                        Height = item.Height,
                        Content = item.ImageUrl,
                        FontName = "",
                        FontStyle = 0,
                        Align = 0,
                        FontSize = "0",
                        AutoReturn = false,
                        Format = "Image",
                        ImageLayout = ImageLayout.Center
                    }
                };
                sDKPrintPages.Add(sDKPrintPage);
                i++;
            }

            SDKSPParamter print = new SDKSPParamter();
            print.PrintSet = sDKPrintSet;
            print.PrintPages = sDKPrintPages;
            // The boolean result of the SDK print decides whether the driver fallback below runs.
            bool isSuccess = WSPrintUtil.DoPrint(print, sDKSPParamter.DevicePath);
            // The fallback reprints every item with the driver when the SDK print reports failure.
            if (!isSuccess)
            {
                List<PriviBexPrintModel> draleZaWindowsPrintModels = new List<PriviBexPrintModel>();
                // Scale factor from item size units to canvas pixels.
                int printDpi = 8;

                foreach (var pageImageObject in printJObjs)
                {
                    using Stream? stream = ImageHelper.GetImageStreamByUrl(pageImageObject.ImageUrl);
                    if (stream != null)
                    {
                        //每一个绘制标签范围
                        Image<Rgba32> canvasRgba32 = new Image<Rgba32>(pageImageObject.Width * printDpi, pageImageObject.Height * printDpi);
                        // A white fill ensures the areas that the scaled image leaves uncovered
                        // print as blank.
                        canvasRgba32.Mutate(x => { x.Fill(Color.White); });
                        // The image is scaled to fit the canvas and centered, merged onto it at
                        // the origin, and then disposed.
                        Image<Rgba32>? centeredImage = ImageHelper.CenterScaleImage(stream, pageImageObject.Width * printDpi, pageImageObject.Height * printDpi, 0, 0);
                        if (centeredImage != null)
                        {
                            ImageHelper.MergeImage(centeredImage, canvasRgba32, 0, 0);
                            centeredImage.Dispose();
                        }

                        PrinterSettingModel printerSettingModel = new PrinterSettingModel();
                        printerSettingModel.PrinterName = "DT20 Label Printer";
                        printerSettingModel.PaperWidth = pageImageObject.Width;
                        printerSettingModel.PaperHeight = pageImageObject.Height;
                        printerSettingModel.Dpi = 100;
                        printerSettingModel.Direction = pageImageObject.Rotate;
                        // The casts truncate fractional offsets toward zero; for example, 2.7
                        // becomes 2.
                        printerSettingModel.OffsetX = (int)pageImageObject.HorizontalNum;
                        printerSettingModel.OffsetY = (int)pageImageObject.VerticalNum;
                        printerSettingModel.MaxDotValue = 578;
                        printerSettingModel.Threshold = 200;
                        printerSettingModel.Gap = pageImageObject.Gap;
                        // Copies is applied per page through the printer settings, while the SDK
                        // path uses it as the page Repeat.
                        printerSettingModel.Copy = pageImageObject.Copies;

                        PriviBexPrintModel draleZaWindowsPrintModel = new PriviBexPrintModel();
                        draleZaWindowsPrintModel.Image = canvasRgba32;
                        draleZaWindowsPrintModel.PrinterSettingModel = printerSettingModel;
                        draleZaWindowsPrintModels.Add(draleZaWindowsPrintModel);
                    }
                }

                // Every image is rendered before any is printed, so all canvases stay in memory
                // until their turn.
                if (draleZaWindowsPrintModels != null && draleZaWindowsPrintModels.Count > 0)
                {
                    foreach (var draleZaWindowsPrintModel in draleZaWindowsPrintModels)
                    {
                        DrivePrint drivePrint = new DrivePrint()
                        {
                            PrinterSettingModel = draleZaWindowsPrintModel.PrinterSettingModel,
                            Bitmap = Image32ConvertToBitmap(draleZaWindowsPrintModel.Image)
                        };

                        DriverUtil driverUtil = new DriverUtil();
                        // Prints one page; the bitmap and the canvas are disposed right after, in
                        // that order.
                        driverUtil.PrintImage(drivePrint);
                        drivePrint.Bitmap?.Dispose();
                        draleZaWindowsPrintModel.Image.Dispose(); //释放内存
                    }
                }
            }
        }
 
        /// <summary>
        /// Image32转换为Bitmap
        /// </summary>
        /// <param name="image32"></param>
        /// <returns></returns>
        private Bitmap? Image32ConvertToBitmap(Image<Rgba32> image32)
        {
            // A null image gives a null bitmap, which DrivePrint receives as is.
            if (image32 == null)
            {
                return null;
            }

            Bitmap? bitmap = null;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Encoding to PNG in memory converts the ImageSharp image into a format that
                // System.Drawing can load.
                image32.Save(memoryStream, new PngEncoder());
                // The stream is rewound after writing so that Bitmap reads from the first byte.
                memoryStream.Seek(0, SeekOrigin.Begin);
                //复制一份，使位图不依赖已释放的流
                using (Bitmap streamBitmap = new Bitmap(memoryStream))
                {
                    // The returned bitmap belongs to the caller, which disposes it after printing.
                    bitmap = new Bitmap(streamBitmap);
                }
            }

            return bitmap;
        }
    }
}

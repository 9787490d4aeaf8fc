/*
 * Sends label images to a USB printer through vendor control requests and bulk writes.
 * AddPrintTask expands the caller's images into one cloned image per printed page, in the order
 * set by the copy settings, and then runs DoPrint synchronously. DoPrint opens the device and
 * remaps the command codes for LP devices. It then checks the status flags, starts printing and
 * feeds pages one at a time to PrintImage. PrintImage draws each page onto a fixed-height canvas,
 * polls status every half second and calls Transfer to push the next block of columns whenever the
 * device buffer is free. Every device step goes through SendCmd, which refreshes the shared status
 * in _ptFlag; SetMsg reports progress and errors through the OutputSignalReport event.
 */
using CS_UsbDll;
using Vellevia.SharePrint.Services.Model;
using Vellevia.SharePrint.ShareModules.Model;

using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.Drawing.Processing;

namespace Vellevia.SharePrint.Services.UsbDev
{
    /// <summary>
    /// USB直接打印，不经SDK调用
    /// </summary>
    public class frmUsbPrintCrt
    {
        /// <summary>
        /// Marks hdev as holding no open device; DoPrint compares against it both before closing an
        /// old handle and after opening a new one.
        /// </summary>
        private const int INVALID_HANDLE_VALUE = -1;
        /// <summary>
        /// Size in bytes of _btBuf, the staging buffer that Transfer fills with a 14-byte header
        /// followed by column data for one chunk.
        /// </summary>
        private const int BufLength = 0x4000;

        internal const byte CMDUSB_SET_MAT = 0x1A;

        /// <summary>
        /// Cancel flag read by DoPrint, PrintImage, WaitComOk and WaitDevRun between device steps.
        /// Setting it from another thread makes the running loop call StopPrint and return false at
        /// its next check, rather than aborting the thread.
        /// </summary>
        public bool _bCancelled;
        /// <summary>
        /// True only while Transfer is streaming bulk packets; SendCmd refuses every command except
        /// CMD_BUF_FULL while it is set, so status polls do not interleave with a packet stream.
        /// </summary>
        private bool isTransferdata;

        public delegate void OutputSignalReportHandle(PrintResult outputSignal);
        /// <summary>
        /// Raised by SetMsg, which passes the same printResult instance every time, so handlers see
        /// one object that changes between calls.
        /// </summary>
        public event OutputSignalReportHandle? OutputSignalReport;
        public string DevPath { get; set; } = "";

        /// <summary>
        /// Queue of pages to print, one cloned image per physical page after copies are expanded;
        /// DoPrint prints the head and then removes it, and PageLengths stays index-aligned with
        /// it.
        /// </summary>
        private List<Image<SixLabors.ImageSharp.PixelFormats.Rgba32>>? PrintImages { get; set; } = new List<Image<SixLabors.ImageSharp.PixelFormats.Rgba32>>();
        private List<float>? PageLengths { get; set; } = new List<float>();

        private SDKPrintSet? PrintSetting { get; set; } = new SDKPrintSet();

        /// <summary>
        /// Shared status object; SetMsg overwrites PrintDes and ErrorMsg only with non-empty text,
        /// so an earlier error stays in ErrorMsg until another one replaces it.
        /// </summary>
        public PrintResult printResult = new PrintResult()
        {
            DevPrintedPageCount = 0,
            ErrorMsg = string.Empty,
            PrintDes = string.Empty,
            PrintPageTotalCount = 0,
            State = DeviceState.Waiting
        };

        /// <summary>
        /// Vendor request codes sent through SendCmd. For an LP device, DoPrint overwrites
        /// CMD_BUF_FULL, CMD_INQUIRY_STA, CMD_STATR_PRINT, CMD_STOP_PRINT and CMD_CHECK_DEVICE, and
        /// the new values stay for the life of the object.
        /// </summary>
        public byte CMD_BUF_FULL = 0x16;
        public byte CMD_INQUIRY_STA = 0x13;
        public byte CMD_STATR_PRINT = 0x10;
        public byte CMD_FINISH_PRINT = 0x11;
        public byte CMD_STOP_PRINT = 0x12;
        public byte CMD_CHECK_DEVICE = 0x18;
        public byte CMD_CHECK_RIB = 0x19;
        public byte CMD_RESET_PRINT = 0x14;
        public byte CMD_RD_DEV_NAME = 0x16;
        public byte CMD_STRD_MAT = 0x18;
        public byte CMD_RETURN_MAT = 0x19;
        public byte CMD_RD_DEV_USED = 0x1A;
        public byte CMD_RD_LAB_USED = 0x1C;
        public byte CMD_RD_RIB_USED = 0x1E;
        public byte CMD_RD_LAB_DPI = 0x22;
        public byte CMD_RD_USER_INF = 0x58;
        public byte CMD_CLR_USER_INF = 0x59;
        public byte CMD_RD_TIMESTAMP = 0xB1;
        public byte CMD_SET_TIMESTAMP = 0xB0;
        public byte CMD_MAT_AUTHEN_RESULT = 0xB6;
        public byte CMD_READ_FIRMWARE_REV = 0xC5;
        public byte CMD_NEXTFRM_FIRMWARE_BULK = 0xC6;
        public byte CMD_READ_REV = 0x17;
        public byte CMD_READ_FWVER = 0xC5;

        public byte CMD_Server_AuthenRequst = 0xD5;
        public byte CMD_Server_AuthenACK = 0xD6;
        public byte CMD_RETURN_UUID = 0xD7;

        private string PAUSE = "终止打印";
        /// <summary>
        /// Never reassigned, so every message below takes its zh-CN text.
        /// </summary>
        private string Langage = "zh-CN";
        private string CLOSE = "关闭";
        /// <summary>
        /// Next column of the current page to send; Transfer advances it by each chunk, and
        /// PrintImage treats the page as fully sent once it equals _nColumnTotalCount.
        /// </summary>
        private int _nCurrentColumnIndex = 0;
        /// <summary>
        /// Columns of the current page not yet sent; InitImageData sets it to the total and
        /// Transfer subtracts each chunk.
        /// </summary>
        private int _nColumnLeftCount;
        private int _nColumnTotalCount;
        /// <summary>
        /// Pages the device has taken in this job; DoPrint reports completion only when it equals
        /// _nPrintPageTotalCount.
        /// </summary>
        private int _nDevPrintedPageCount;
        private int _nPrintPageTotalCount;

        private int _nPrintedPageCount;
        private nint hdev = INVALID_HANDLE_VALUE;

        /// <summary>
        /// Parsed status registers MSTA_REG and FSTA_REG; every successful SendCmd refreshes them
        /// from _btAnswer, and all status checks read the values from the most recent reply.
        /// </summary>
        private PRINTER_FLAG _ptFlag = new PRINTER_FLAG();
        private ImgConverter _imgCnvt = new ImgConverter();
        /// <summary>
        /// Receives the 8-byte reply of each vendor request.
        /// </summary>
        private byte[] _btAnswer = new byte[8];
        private byte[] _btBuf = new byte[BufLength];

        /// <summary>
        /// Stores the path only; each DoPrint call opens the device.
        /// </summary>
        public frmUsbPrintCrt(string devicePath)
        {
            DevPath = devicePath;
        }

        /// <summary>
        /// Expands the input into one cloned page per printed copy, disposes the caller's images,
        /// then prints on the calling thread. With OneByOne and Copy 2, images A,B become A,B,A,B,
        /// and the whole pageLengths list is appended once per copy. Otherwise they become A,A,B,B
        /// and pageLengths[i] is taken for image i, so pageLengths must then have at least as many
        /// entries as images. A Copy of 0 leaves nothing to print.
        /// </summary>
        public void AddPrintTask(List<Image<SixLabors.ImageSharp.PixelFormats.Rgba32>>? images,
            List<float>? pageLengths, SDKPrintSet printSetting, SDKSPParamter paramter)
        {
            printResult.UserId = paramter.UserId;

            PrintSetting = printSetting;
            GC.Collect();

            PageLengths?.Clear();

            PrintImages?.ForEach(image => image.Dispose());
            PrintImages?.Clear();

            if (PrintSetting.OneByOne)
            {
                for (int i = 0; i < PrintSetting.Copy; i++)
                {
                    if (images is { Count: > 0 })
                    {
                        foreach (Image<SixLabors.ImageSharp.PixelFormats.Rgba32> image in images)
                        {
                            Image<SixLabors.ImageSharp.PixelFormats.Rgba32> printImage = image.Clone();

                            // Barcode marks in the shared imageExtends list are keyed by
                            // GetHashCode, so a clone gets its own entry whenever its source image
                            // is marked.
                            if (Helper.CommonHelper.imageExtends is { Count: > 0 } &&
                                Helper.CommonHelper.imageExtends.Exists(x => x.ImageHashCode == image.GetHashCode() && x.HasBarCode))
                            {
                                Helper.CommonHelper.imageExtends.Add(new ImageExtend() { HasBarCode = true, ImageHashCode = printImage.GetHashCode() });
                            }

                            PrintImages?.Add(printImage);
                        }
                    }

                    if (pageLengths is { Count: > 0 })
                    {
                        PageLengths?.AddRange(pageLengths);
                    }
                }
            }
            else
            {
                for (int i = 0; i < images?.Count; i++)
                {
                    for (int j = 0; j < PrintSetting.Copy; j++)
                    {
                        if (images is { Count: > 0 })
                        {
                            Image<SixLabors.ImageSharp.PixelFormats.Rgba32> image = images[i];
                            Image<SixLabors.ImageSharp.PixelFormats.Rgba32> printImage = image.Clone();

                            if (Helper.CommonHelper.imageExtends is { Count: > 0 } &&
                            Helper.CommonHelper.imageExtends.Exists(x => x.ImageHashCode == image.GetHashCode() && x.HasBarCode))
                            {
                                Helper.CommonHelper.imageExtends.Add(new ImageExtend() { HasBarCode = true, ImageHashCode = printImage.GetHashCode() });
                            }

                            PrintImages?.Add(printImage);
                        }

                        if (pageLengths is { Count: > 0 })
                        {
                            PageLengths?.Add(pageLengths[i]);
                        }
                    }
                }
            }

            // The caller's images are disposed here after cloning, so the caller must not use them
            // after this call.
            if (images != null && images.Count > 0)
            {
                foreach (Image<SixLabors.ImageSharp.PixelFormats.Rgba32> image in images)
                {
                    image?.Dispose();
                }
            }
            // State moves to CheckDevice before printing and to Completed once DoPrint returns,
            // whatever DoPrint returned.
            printResult.State = DeviceState.CheckDevice;

            DoPrint();
            CloseUsbDev();

            printResult.State = DeviceState.Completed;
        }

        public void ReportOutputSignal(PrintResult result)
        {
            OutputSignalReport?.Invoke(result);
        }

        #region 私有函数

        /// <summary>
        /// Sends one vendor control request with a 500 ms timeout and, on success, parses the
        /// 8-byte reply into _ptFlag. While Transfer is streaming it returns false without touching
        /// the device, unless the code is CMD_BUF_FULL, which Transfer sends itself. A negative
        /// VendorReq result also returns false and leaves _ptFlag holding the previous status.
        /// </summary>
        private bool SendCmd(byte wIndex, ushort wValue)
        {
            if (isTransferdata && wIndex != CMD_BUF_FULL)
            {
                SetMsg(Langage.Equals("zh-CN") ? "设备忙，稍后再试" : "Printer busy again later", string.Empty);
                return false;
            }

            // The request and the parse of _btAnswer happen under one lock; Transfer locks the
            // same object and calls in again, which works because Monitor locks are re-entrant on
            // the same thread.
            lock (this)
            {
                if (UsbCtrlFunc.VendorReq(hdev, wIndex, wValue, _btAnswer, 500) < 0)
                {
                    return false;
                }

                _ptFlag.Refresh(_btAnswer);
            }

            return true;
        }

        private void CloseUsbDev()
        {
            UsbCtrlFunc.CloseDev(ref hdev);
        }

        #endregion

        /// <summary>
        /// Runs the whole job in a fixed order. It reopens the handle, checks the queue, remaps
        /// codes for LP devices, checks the device, waits for the command to finish and stops on
        /// any status error flag. Then it starts printing, waits until the device reports printing
        /// and prints pages from the head of the queue. For a device not identified as LP it
        /// returns true without sending anything.
        /// </summary>
        private bool DoPrint()
        {
            // Any handle left from an earlier job is closed first, so each call works with a fresh
            // handle for DevPath.
            if (hdev != INVALID_HANDLE_VALUE)
            {
                UsbCtrlFunc.CloseDev(ref hdev);
                hdev = INVALID_HANDLE_VALUE;
            }
            // 打开设备
            string path = DevPath;

            hdev = UsbCtrlFunc.OpenByPath(path);

            if (hdev == INVALID_HANDLE_VALUE)
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "无可用设备！" : "No printer available");
                return false;
            }

            if (PrintImages == null || PrintImages.Count == 0)
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "无打印内容！" : "No printer data");
                return false;
            }

            // 更新部分界面状态
            _bCancelled = false;

            // The total is fixed here because the queue shrinks as pages print; for example, 2
            // images with Copy 3 give 6.
            _nPrintPageTotalCount = PrintImages.Count;

            _nDevPrintedPageCount = 0;
            isTransferdata = false;

            // Only LP-type devices take this path, and the five codes are replaced with the LP
            // numbering before any command is sent.
            if (UsbCtrlFunc.IsLP(UsbCtrlFunc.GetDevType(path)))
            {
                CMD_BUF_FULL = 0x10;
                CMD_INQUIRY_STA = 0x11;
                CMD_STATR_PRINT = 0x13;
                CMD_STOP_PRINT = 0x14;
                CMD_CHECK_DEVICE = 0x12;
            }
            else
            {
                return true;
            }

            SetMsg(Langage.Equals("zh-CN") ? "正在检测设备..." : "Detecting the printer...", string.Empty);
            if (!SendCmd(CMD_CHECK_DEVICE, 0))
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "状态查询命令失败" : "Failed to check!");
                return false;
            }
            // Sets the head height in dots for this job; InitImageData uses it as the canvas
            // height and Transfer divides it by 8 for bytes per column, so 160 gives 20.
            PrintSetting.MaxDotValue = 160;

            if (!WaitComOk())
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "设备检测命令超时" : "Detect overtime");
                return false;
            }

            // These flags come from the status reply parsed by the last poll in WaitComOk; the
            // first non-zero flag is reported and the job ends before printing starts.
            if (_ptFlag.MSTA_REG.LabRwErr != 0)
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "贴纸盒读写错误" : "Label read and write error");
                return true;
            }

            if (_ptFlag.MSTA_REG.LabEnd != 0)
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "贴纸余量为0" : "Label remain amount 0");
                return true;
            }

            if (_ptFlag.MSTA_REG.LabXhErr != 0)
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "贴纸盒型号错" : "Wrong ribbon model");
                return true;
            }

            if (_ptFlag.MSTA_REG.ComExeSta != 0)
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "设备忙" : "Printer busy");
                return true;
            }

            if (_ptFlag.MSTA_REG.SysErr != 0)
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "固件出错" : "Firmware error");
                return true;
            }

            if (_ptFlag.FSTA_REG.CoverOpen != 0)
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "上盖未压紧" : "Cover is open");
                return true;
            }

            if (_ptFlag.FSTA_REG.LabEnd != 0)
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "贴纸用完" : "End of label");
                return true;
            }

            if (_ptFlag.FSTA_REG.sDevBusy != 0)
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "设备忙" : "Printer busy");
                return true;
            }

            if (_ptFlag.FSTA_REG.LabFixErr != 0)
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "贴纸未装好" : "The label is not installed");
                return true;
            }

            if (_ptFlag.FSTA_REG.qCutErr != 0)
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "切刀出错" : "Cutter error");
                return true;
            }

            SetMsg(Langage.Equals("zh-CN") ? "启动打印..." : "Start printing...", string.Empty);
            if (!SendCmd(CMD_STATR_PRINT, 0))
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "启动打印失败" : "Failed to start printing");
                return false;
            }

            // 等待指令被处理
            if (!WaitDevRun())
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "启动打印命令超时" : "Start printing overtime");
                StopPrint();
                return false;
            }

            // copy stays 0, so each pass prints the head of the queue and removes it on success;
            // Transfer depends on this, since it marks the last page when at most one entry is
            // left.
            int copy = 0;
            while (PrintImages.Count > 0)
            {
                if (_bCancelled) // 由于网络方式调用，所以不应Abort线程，分开写
                {
                    StopPrint();
                    SetMsg(Langage.Equals("zh-CN") ? "打印被终止！" : "Printing was suspended", string.Empty);
                    return false;
                }

                bool blnTrans = false;
                // Any exception here, including an index past the end of PageLengths, is reported
                // in ErrorMsg and treated as a failed page.
                try
                {
                    blnTrans = PrintImage(PrintImages[copy], (PageLengths?[copy]) ?? 0);
                }
                catch (Exception ex)
                {
                    SetMsg(string.Empty, ex.Message);
                }

                if (!blnTrans)
                {
                    if (_bCancelled) // 由于网络方式调用，所以不应Abort线程，分开写
                    {
                        StopPrint();
                        SetMsg(Langage.Equals("zh-CN") ? "打印被终止！" : "Printing was suspended", string.Empty);
                    }

                    StopPrint();
                    return false;
                }
                else
                {
                    // A page is removed only after PrintImage returns true, so a failed page stays
                    // at the head of the queue when DoPrint returns.
                    PrintImages.RemoveAt(copy);
                    PageLengths?.RemoveAt(copy);
                }
            }
            // Success requires PrintImage to have counted every queued page.
            if (_nDevPrintedPageCount == _nPrintPageTotalCount)
            {
                SetMsg(Langage.Equals("zh-CN") ? "打印已完成" : "Printing completed", string.Empty);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Draws one page into _imgCnvt and then polls every 500 ms. Each poll refreshes status and
        /// returns false on a device error; while columns remain, it sends one chunk through
        /// Transfer whenever BufSta shows the buffer free. Once all columns are sent it counts the
        /// page and returns true. The idle-wait branch that breaks out applies only when the count
        /// already equals the total.
        /// </summary>
        private bool PrintImage(Image<SixLabors.ImageSharp.PixelFormats.Rgba32> printImg, float pageLength)
        {
            // 获取图像数据
            InitImageData(printImg, pageLength);

            SetMsg(Langage.Equals("zh-CN") ? "打印中..." : "Printing...", string.Empty);

            // 循环发送数据
            while (true)
            {
                if (_bCancelled)
                {
                    StopPrint();
                    return false;
                }
                // This sleep sets the polling rate, so consecutive chunks are at least 500 ms
                // apart.
                Thread.Sleep(500);

                if (!SendCmd(CMD_INQUIRY_STA, 0))
                {
                    SetMsg(string.Empty, Langage.Equals("zh-CN") ? "状态查询命令失败!" : "Failed to check!");
                    return false;
                }

                if (DevCheckErrMsg(blnRuning: true))
                {
                    return false;
                }

                if (_nCurrentColumnIndex != _nColumnTotalCount)
                {
                    // A BufSta of 0 is read as the buffer being ready for the next chunk; any
                    // other value makes the loop poll again.
                    if (_ptFlag.MSTA_REG.BufSta == 0)
                    {
                        if (_bCancelled)
                        {
                            StopPrint();
                            return false;
                        }

                        int result = Transfer();
                        if (result != 1)
                        {
                            return false;
                        }
                        else if (_ptFlag.FSTA_REG.PrtSta == 1)
                        {
                            SetMsg(Langage.Equals("zh-CN") ? "打印中..." : "Printing...", string.Empty);
                        }
                    }
                }
                else
                {
                    // 如果发送的页数已经大于了当前页数说明已经打印完成
                    if (_nDevPrintedPageCount < _nPrintPageTotalCount)
                    {
                        _nDevPrintedPageCount += 1;
                        return true;
                    }
                    else
                    {
                        if (_ptFlag.FSTA_REG.sDevBusy == 0 && _ptFlag.MSTA_REG.ComExeSta == 0 && _ptFlag.MSTA_REG.BufSta == 0 && _ptFlag.FSTA_REG.PrtSta == 0)
                        {
                            break;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 传送图片数据
        /// </summary>
        /// <returns></returns>
        private int Transfer()
        {
            // Builds one chunk of the current page in _btBuf and streams it. Bytes 0–1 hold the
            // checksum, 2–3 the page register, 4–5 the column count and 6 the bytes per column;
            // 8–13 hold fixed values and image bytes start at 14. Returns 1 on success and 2 after
            // a write, read or CMD_BUF_FULL failure, clearing isTransferdata before each return.
            lock (this)
            {
                // Each 512-byte packet carries a 4-byte header, leaving 508 bytes of chunk data.
                var TrsCnt = 508;
                var devdotrow = PrintSetting.MaxDotValue / 8;
                _btBuf.Initialize();

                // Columns per chunk; with MaxDotValue 160 this is 16370 / 20 = 818.
                int nChunkColumns = 16370 / devdotrow;
                ushort wDataCnt = 0;

                int nReserved = 14;
                var pageReg = new PAGE_REG_BITS();
                // PageSt is set only on the first chunk of a page, and PageEnd below only on the
                // last.
                if (_nCurrentColumnIndex == 0)
                {
                    pageReg.PageSt = 1;
                }
                pageReg.Nodu = (byte)PrintSetting.Deepness;
                pageReg.FirstCut = 1;

                // CutType values 0, 1 and 2 map to cut bits 00, 01 and 10; any other value leaves
                // Cut at its default.
                if (PrintSetting.CutType == 1)
                {
                    pageReg.Cut = 0b_01;
                }
                else if (PrintSetting.CutType == 0)
                {
                    pageReg.Cut = 0b_00;
                }
                else if (PrintSetting.CutType == 2)
                {
                    pageReg.Cut = 0b_10;
                }

                // For example, a 1000-column page first sends 818 columns and leaves 182, then
                // sends the remaining 182 with PageEnd. A page of exactly 818 columns goes out as
                // one chunk, because the test is strictly greater than.
                if (_nColumnLeftCount > nChunkColumns)
                {
                    _nColumnLeftCount -= nChunkColumns;
                    wDataCnt = (ushort)nChunkColumns;
                    // GetBytes supplies the columns starting at _nCurrentColumnIndex; a null
                    // result sends the header alone, with nReserved staying at 14.
                    var imageData = _imgCnvt.GetBytes(240, _nCurrentColumnIndex, wDataCnt);
                    if (imageData != null)
                    {
                        Array.Copy(imageData, 0, _btBuf, nReserved, imageData.Length);
                        nReserved += imageData.Length;
                    }

                    _nCurrentColumnIndex += wDataCnt;
                }
                else
                {
                    pageReg.PageEnd = 1;

                    // PrtEnd marks the final page of the job, identified by the queue holding only
                    // the page now being sent.
                    if (PrintImages != null && PrintImages.Count <= 1)
                    {
                        pageReg.PrtEnd = 1;
                    }

                    wDataCnt = (ushort)_nColumnLeftCount;

                    var imageData = _imgCnvt.GetBytes(240, _nCurrentColumnIndex, wDataCnt);

                    if (imageData != null)
                    {
                        Array.Copy(imageData, 0, _btBuf, nReserved, imageData.Length);
                        nReserved += imageData.Length;
                    }

                    _nCurrentColumnIndex += wDataCnt;
                }

                // Only the first two bytes of the page register are copied, into bytes 2–3.
                Array.Copy(pageReg.ToBtyeArray(), 0, _btBuf, 2, 2);

                // The column count is stored low byte first in bytes 4–5.
                _btBuf[4] = (byte)wDataCnt;
                _btBuf[5] = (byte)(wDataCnt >> 8);
                _btBuf[6] = (byte)devdotrow;
                _btBuf[8] = 0x01;
                _btBuf[9] = 0;
                _btBuf[10] = 1;
                _btBuf[11] = 0;
                _btBuf[12] = 0;
                _btBuf[13] = 0;

                // wChunkLen is the chunk length in bytes including the header, in 16-bit
                // arithmetic: 182 columns × 20 + 14 = 3654.
                ushort wChunkLen = _btBuf[5];
                wChunkLen = (ushort)(wChunkLen << 8);
                wChunkLen = (ushort)(wChunkLen + _btBuf[4]);
                wChunkLen = (ushort)(wChunkLen * _btBuf[6]);
                wChunkLen = (ushort)(wChunkLen + 14);

                // The checksum is the 16-bit sum of header bytes 2–13 plus the last byte of each
                // full 256-byte block. For 3654 bytes nLoop is 14, which adds bytes 255, 511 and
                // so on up to 3583; the sum is stored low byte first in bytes 0–1.
                ushort nCheckSum = 0;
                //校验和计算
                for (int i = 2; i < 14; i++)
                {
                    nCheckSum = (ushort)(nCheckSum + _btBuf[i]); //状态字加校验和
                }

                ushort nLoop = (ushort)(wChunkLen / 256);
                if (nLoop > 0)
                {
                    for (int i = 0; i < nLoop; i++)
                    {
                        nCheckSum += _btBuf[(i + 1) * 256 - 1];
                    }
                }

                _btBuf[0] = (byte)nCheckSum;
                _btBuf[1] = (byte)(nCheckSum >> 8);

                //发送数据
                int nPacks = (nReserved + TrsCnt - 1) / TrsCnt;
                ushort wValue = 0;
                var packetBuf = new byte[512];
                var btRdBuf = new byte[4];

                // Each packet holds 0x01, a frame id that counts 0 to 63 and wraps, the 16-bit
                // offset of its data within _btBuf, and then 508 data bytes. The packet count
                // rounds up: nReserved 1014 gives 2 packets, and the second carries 506 bytes
                // padded with zeros.
                packetBuf[0] = 0x01;

                // From here until CMD_BUF_FULL has been sent, SendCmd rejects every other command.
                isTransferdata = true;
                // Each packet is written and a 4-byte reply is read before the next packet, both
                // with 500 ms timeouts; a negative result from either call ends the chunk with 2.
                for (int i = 0; i < nPacks; i++)
                {
                    packetBuf[1] = (byte)(i % 64);   //每64个帧，帧ID重新从0开始

                    wValue = (ushort)(TrsCnt * i); //为该帧偏移量
                    packetBuf[2] = (byte)wValue;
                    packetBuf[3] = (byte)(wValue >> 8);

                    if ((i + 1) * TrsCnt < nReserved) //如果是完整帧
                    {
                        Array.Copy(_btBuf, TrsCnt * i, packetBuf, 4, TrsCnt);
                    }
                    else
                    {
                        int k = nReserved - i * TrsCnt;

                        Array.Copy(_btBuf, TrsCnt * i, packetBuf, 4, k);

                        k += 4;    //以下语句其实没必要，因为每次都发512个字节的帧，其实没必须补足

                        for (; k < 512; k++)
                        {
                            packetBuf[k] = 0;
                        }
                    }

                    // 发送图片数据
                    if (UsbCtrlFunc.BulkWrite(hdev, packetBuf, 512, 500) < 0)
                    {
                        isTransferdata = false;
                        SetMsg(string.Empty, Langage.Equals("zh-CN") ? "写错误!" : "Write error!");
                        return 2;
                    }

                    // 接收返回数据
                    if (UsbCtrlFunc.BulkRead(hdev, btRdBuf, 4, 500) < 0)
                    {
                        isTransferdata = false;
                        SetMsg(string.Empty, Langage.Equals("zh-CN") ? "读错误!" : "Read error!");
                        return 2;
                    }
                }

                //用控制传输器发送数据包接收完成的命令
                if (!SendCmd(CMD_BUF_FULL, 0))
                {
                    isTransferdata = false;
                    SetMsg(string.Empty, Langage.Equals("zh-CN") ? "传输数据错误" : "Data transfering error");
                    return 2;
                }

                // The flag is cleared only after CMD_BUF_FULL goes out, since SendCmd lets only
                // that code through while it is set.
                isTransferdata = false;
                Thread.Sleep(10);

                return 1;
            }
        }

        /// <summary>
        /// Sizes the page from its length and lays the image on a white canvas MaxDotValue dots
        /// tall, centred and then shifted by OffsetH and OffsetV. It hands the canvas to _imgCnvt
        /// for Transfer to read. It also resets the column counters, so it must run before the
        /// first Transfer of each page.
        /// </summary>
        private void InitImageData(Image<SixLabors.ImageSharp.PixelFormats.Rgba32> bmpPrint, float pageLength)
        {
            GC.Collect();
            // 改变标签缓冲区的大小。注意列数是很容易改变的，但行数改变较困难
            SetMsg("正在收集图像数据... ...", string.Empty);

            // Rounds to the nearest column: pageLength 50 with DPI 8 gives 400.5, which truncates
            // to 400.
            _nColumnTotalCount = (int)(pageLength * PrintSetting.DPI + 0.5f); //长度(mm)便换成了列数
            _nColumnLeftCount = _nColumnTotalCount; //剩余列数
            _nCurrentColumnIndex = 0;

            using (var bmpCanvas = new Image<SixLabors.ImageSharp.PixelFormats.Rgba32>(_nColumnTotalCount, PrintSetting.MaxDotValue))
            {
                bmpCanvas.Mutate(x =>
                {
                    x.Fill(SixLabors.ImageSharp.Color.White);
                });

                // With canvas width 400, image width 300 and OffsetH 0 this gives 50.5, truncated
                // to 50; an image taller than the canvas gives a negative vertical offset.
                var offsetH = (int)((bmpCanvas.Width - bmpPrint.Width) / 2f + 0.5f + PrintSetting.OffsetH);

                var offsetV = (int)((bmpCanvas.Height - bmpPrint.Height) / 2f + 0.5f + PrintSetting.OffsetV);

                Helper.ImageHelper.MergeImage(bmpPrint, bmpCanvas, offsetH, offsetV);

                _imgCnvt.SetImg(bmpCanvas, DevPath);
                // This disposes the queue entry itself; DoPrint removes it from PrintImages only
                // after PrintImage returns true.
                bmpPrint?.Dispose();
            }
            GC.Collect(0);
        }

        #region 给客户端报告输出状态信号

        /// <summary>
        /// An empty string leaves its field unchanged, so callers pass des for progress and error
        /// for failures. The event fires on every call, and exceptions from handlers are discarded
        /// so reporting does not interrupt printing.
        /// </summary>
        private void SetMsg(string des, string error)
        {
            try
            {
                if (!string.IsNullOrEmpty(des))
                {
                    printResult.PrintDes = des;
                }

                if (!string.IsNullOrEmpty(error))
                {
                    printResult.ErrorMsg = error;
                }

                ReportOutputSignal(printResult);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Reports the first error flag found in the latest status reply and returns true; false
        /// means no flag is set. It checks the same flags as DoPrint's pre-start check except
        /// ComExeSta and sDevBusy, so a busy device during a job does not count as an error.
        /// </summary>
        private bool DevCheckErrMsg(bool blnRuning)
        {
            if (_ptFlag.MSTA_REG.LabRwErr != 0)
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "贴纸盒读写错误" : "Label read and write error");
                return true;
            }

            if (_ptFlag.MSTA_REG.LabEnd != 0)
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "贴纸余量为0" : "Label remain amount 0");
                return true;
            }

            if (_ptFlag.MSTA_REG.LabXhErr != 0)
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "贴纸盒型号错" : "Wrong ribbon model");
                return true;
            }

            if (_ptFlag.MSTA_REG.SysErr != 0)
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "固件出错" : "Firmware error");
                return true;
            }

            if (_ptFlag.FSTA_REG.CoverOpen != 0)
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "上盖未压紧" : "Cover is open");
                return true;
            }

            if (_ptFlag.FSTA_REG.LabEnd != 0)
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "贴纸用完" : "End of label");
                return true;
            }

            if (_ptFlag.FSTA_REG.LabFixErr != 0)
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "贴纸未装好" : "The label is not installed");
                return true;
            }

            if (_ptFlag.FSTA_REG.qCutErr != 0)
            {
                SetMsg(string.Empty, Langage.Equals("zh-CN") ? "切刀出错" : "Cutter error");
                return true;
            }
            return false;
        }

        #endregion

        #region 打印用函数

        /// <summary>
        /// Polls status every 500 ms, up to 20 times (about 10 s), and returns true once ComExeSta
        /// is 0; cancellation is checked only after a poll shows the command still running.
        /// </summary>
        private bool WaitComOk()
        {
            for (int i = 20; i > 0; i--)
            {
                Thread.Sleep(500);
                if (!SendCmd(CMD_INQUIRY_STA, 0))
                {
                    return false;
                }

                if (_ptFlag.MSTA_REG.ComExeSta == 0)
                {
                    return true;
                }

                if (_bCancelled)
                {
                    StopPrint();
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same 20 × 500 ms polling and waits for PrtSta to reach 1; a device error or
        /// cancellation ends the wait with false, and DevCheckErrMsg has already reported the error
        /// text.
        /// </summary>
        private bool WaitDevRun()
        {
            for (int i = 20; i > 0; i--)
            {
                Thread.Sleep(500);
                if (!SendCmd(CMD_INQUIRY_STA, 0))
                {
                    return false;
                }

                if (_ptFlag.FSTA_REG.PrtSta == 1)
                {
                    return true;
                }

                if (DevCheckErrMsg(true))
                {
                    return false;
                }

                if (_bCancelled)
                {
                    StopPrint();
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Queries status and, only if the device reports printing, sends the stop code and polls
        /// every 120 ms up to 50 times (about 6 s) for PrtSta 0. Returns true when printing stops
        /// or an error flag appears. Returns false when a request fails, when the device was not
        /// printing, or after the last poll.
        /// </summary>
        private bool StopPrint()
        {
            if (!SendCmd(CMD_INQUIRY_STA, 0))
            {
                return false;
            }

            if (_ptFlag.FSTA_REG.PrtSta == 1)
            {
                if (!SendCmd(CMD_STOP_PRINT, 0))
                {
                    return false;
                }

                for (int i = 0; i < 50; i++)
                {
                    Thread.Sleep(120);
                    if (!SendCmd(CMD_INQUIRY_STA, 0))
                    {
                        return false;
                    }

                    if (DevCheckErrMsg(true))
                    {
                        return true;
                    }

                    if (_ptFlag.FSTA_REG.PrtSta == 0)
                    {
                        SetMsg(Langage.Equals("zh-CN") ? "打印被终止！" : "Printing was suspended", string.Empty);
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion
    }
}

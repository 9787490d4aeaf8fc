/*
 * The print steps that frmOEMPrintCrt and frmHIDPrintCrt share, in frmUsbPrintCrt's order: expand
 * copies, open the device, check status, start, send each page in chunks of 512-byte packets,
 * wait on BufSta between chunks, count pages and report through printResult. A subclass supplies
 * the transport (open, close, vendor request, bulk write and read). The command codes are
 * frmUsbPrintCrt's defaults and the head width is the settings' MaxDotValue.
 */
using Vellevia.SharePrint.Services.Model;
using Vellevia.SharePrint.ShareModules.Model;
using CS_UsbDll;

using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.Drawing.Processing;

namespace Vellevia.SharePrint.Services.UsbDev
{
    /// <summary>
    /// USB/HID 直接打印的公共流程
    /// </summary>
    public abstract class PrintCrtBase
    {
        /// <summary>
        /// Staging buffer for one chunk: the 14-byte header plus column data. Transfer caps the
        /// column data at 16370 bytes, so a full chunk fits in 0x4000 = 16384 bytes.
        /// </summary>
        private const int BufLength = 0x4000;

        /// <summary>
        /// 取消标志，打印循环在每个设备步骤之间检查
        /// </summary>
        public bool _bCancelled;
        /// <summary>
        /// Set while Transfer streams packets. During that time SendCmd refuses every command
        /// except CMD_BUF_FULL, so status queries cannot interleave with the bulk data.
        /// </summary>
        private bool isTransferdata;

        public delegate void OutputSignalReportHandle(PrintResult outputSignal);
        /// <summary>
        /// Raised by SetMsg with the shared printResult object after each status change. Handler
        /// exceptions are swallowed there.
        /// </summary>
        public event OutputSignalReportHandle? OutputSignalReport;
        public string DevPath { get; set; } = "";

        /// <summary>
        /// Pages queued after copy expansion. DoPrint consumes them from the front.
        /// </summary>
        private List<Image<Rgba32>> PrintImages { get; set; } = new List<Image<Rgba32>>();
        /// <summary>
        /// 每页长度（毫米），为空时页长取图片本身
        /// </summary>
        private List<float> PageLengths { get; set; } = new List<float>();
        private SDKPrintSet PrintSetting { get; set; } = new SDKPrintSet();

        /// <summary>
        /// A single result object is reused across jobs and passed to every handler. ErrorMsg and
        /// PrintDes are only ever replaced by non-empty text, so an earlier message stays until a
        /// newer one is set.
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
        /// Vendor request codes sent as wIndex through VendorReq. They are public fields, so a
        /// caller or subclass can change them.
        /// </summary>
        public byte CMD_BUF_FULL = 0x16;
        public byte CMD_INQUIRY_STA = 0x13;
        public byte CMD_STATR_PRINT = 0x10;
        public byte CMD_STOP_PRINT = 0x12;
        public byte CMD_CHECK_DEVICE = 0x18;

        /// <summary>
        /// These three fields track the current page in columns along its length. InitImageData
        /// sets the total and the remaining count, Transfer advances the index and lowers the
        /// remaining count, and PrintImage ends the page when the index reaches the total.
        /// </summary>
        private int _nCurrentColumnIndex;
        private int _nColumnLeftCount;
        private int _nColumnTotalCount;
        /// <summary>
        /// Pages finished versus pages queued for this job. The success message is only set when
        /// the two are equal.
        /// </summary>
        private int _nDevPrintedPageCount;
        private int _nPrintPageTotalCount;

        /// <summary>
        /// Device status decoded from the last successful vendor request. Every status check in
        /// this class reads it after SendCmd refreshes it.
        /// </summary>
        private PRINTER_FLAG _ptFlag = new PRINTER_FLAG();
        /// <summary>
        /// Holds the current page's converted canvas between InitImageData and the Transfer calls
        /// that read its columns.
        /// </summary>
        private ImgConverter _imgCnvt = new ImgConverter();
        /// <summary>
        /// Eight-byte answer buffer for vendor requests. SendCmd parses it into _ptFlag.
        /// </summary>
        private byte[] _btAnswer = new byte[8];
        private byte[] _btBuf = new byte[BufLength];

        protected PrintCrtBase(string devicePath)
        {
            DevPath = devicePath;
        }

        #region 传输
        /// <summary>
        /// 打开设备，失败返回 false
        /// </summary>
        protected abstract bool OpenDev();
        protected abstract void CloseDev();
        /// <summary>
        /// 厂商请求，负数表示失败
        /// </summary>
        protected abstract int VendorReq(byte wIndex, ushort wValue, byte[] answer, int timeOut);
        /// <summary>
        /// Used by Transfer for each 512-byte packet and its 4-byte reply. A negative return counts
        /// as failure.
        /// </summary>
        protected abstract int BulkWrite(byte[] data, int len, int timeOut);
        protected abstract int BulkRead(byte[] data, int len, int timeOut);
        #endregion

        /// <summary>
        /// 按份数展开页面后立即打印（同 frmUsbPrintCrt.AddPrintTask）；pageLengths 可为空
        /// </summary>
        public void AddPrintTask(List<Image<Rgba32>>? images, List<float>? pageLengths, SDKPrintSet printSetting, SDKSPParamter paramter)
        {
            // UserId is copied onto the shared result so every report for this job names its
            // requester.
            printResult.UserId = paramter.UserId;
            PrintSetting = printSetting;
            PageLengths.Clear();
            // Pages left from a previous job are disposed before the queue is cleared.
            PrintImages.ForEach(image => image.Dispose());
            PrintImages.Clear();

            if (images is { Count: > 0 })
            {
                // OneByOne repeats the whole page sequence for each copy, giving 1,2,3,1,2,3 for
                // three pages and two copies. Otherwise each page is repeated in place, giving
                // 1,1,2,2,3,3.
                if (PrintSetting.OneByOne)
                {
                    for (int i = 0; i < PrintSetting.Copy; i++)
                    {
                        images.ForEach(AddPage);
                        // When pageLengths is given, it must match images entry for entry. In the
                        // per-page branch below, a shorter list throws on pageLengths[i].
                        if (pageLengths is { Count: > 0 })
                        {
                            PageLengths.AddRange(pageLengths);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < images.Count; i++)
                    {
                        for (int j = 0; j < PrintSetting.Copy; j++)
                        {
                            AddPage(images[i]);
                            if (pageLengths is { Count: > 0 })
                            {
                                PageLengths.Add(pageLengths[i]);
                            }
                        }
                    }
                }
                // AddPage stored clones, so the caller's images are disposed here. The caller must
                // not use them after this call.
                images.ForEach(image => image?.Dispose());
            }

            // State is set to Completed whenever DoPrint returns, whether it returned true or
            // false. Its return value is discarded, so the outcome is read from ErrorMsg and
            // PrintDes.
            printResult.State = DeviceState.CheckDevice;
            try
            {
                DoPrint();
            }
            finally
            {
                // The device is closed even if DoPrint throws.
                CloseDev();
            }
            printResult.State = DeviceState.Completed;
        }

        /// <summary>
        /// 克隆一页，条码标记随克隆传递
        /// </summary>
        private void AddPage(Image<Rgba32> image)
        {
            // Barcode tags in CommonHelper.imageExtends are looked up by hash code, so the clone
            // needs its own entry to carry the tag.
            Image<Rgba32> printImage = image.Clone();
            if (Helper.CommonHelper.imageExtends.Exists(x => x.ImageHashCode == image.GetHashCode() && x.HasBarCode))
            {
                Helper.CommonHelper.imageExtends.Add(new ImageExtend() { HasBarCode = true, ImageHashCode = printImage.GetHashCode() });
            }
            PrintImages.Add(printImage);
        }

        private bool SendCmd(byte wIndex, ushort wValue)
        {
            // While a chunk is streaming, only CMD_BUF_FULL may go out. Any other command reports
            // busy and fails without reaching the device.
            if (isTransferdata && wIndex != CMD_BUF_FULL)
            {
                SetMsg("设备忙，稍后再试", string.Empty);
                return false;
            }

            // Transfer takes the same lock and calls SendCmd inside it. The lock is reentrant, so
            // this does not deadlock, and _btAnswer and _ptFlag are never updated by two requests
            // at once.
            lock (this)
            {
                // A failed request leaves _ptFlag holding the previous status.
                if (VendorReq(wIndex, wValue, _btAnswer, 500) < 0)
                {
                    return false;
                }
                _ptFlag.Refresh(_btAnswer);
            }
            return true;
        }

        private bool DoPrint()
        {
            // Any handle still open is closed before a fresh one is opened.
            CloseDev();
            if (!OpenDev())
            {
                SetMsg(string.Empty, "无可用设备！");
                return false;
            }

            // The device is opened before this check, so an empty job still opens it.
            // AddPrintTask's finally block closes it.
            if (PrintImages.Count == 0)
            {
                SetMsg(string.Empty, "无打印内容！");
                return false;
            }

            // Per-job counters and flags are reset here, so a cancel requested before this point
            // is discarded.
            _bCancelled = false;
            _nPrintPageTotalCount = PrintImages.Count;
            _nDevPrintedPageCount = 0;
            isTransferdata = false;

            SetMsg("正在检测设备...", string.Empty);
            if (!SendCmd(CMD_CHECK_DEVICE, 0))
            {
                SetMsg(string.Empty, "状态查询命令失败");
                return false;
            }

            if (!WaitComOk())
            {
                SetMsg(string.Empty, "设备检测命令超时");
                return false;
            }

            // A busy device ends the job with an error message but returns true, as a device error
            // below does.
            if (_ptFlag.MSTA_REG.ComExeSta != 0 || _ptFlag.FSTA_REG.sDevBusy != 0)
            {
                SetMsg(string.Empty, "设备忙");
                return true;
            }

            if (DevCheckErrMsg())
            {
                return true;
            }

            SetMsg("启动打印...", string.Empty);
            if (!SendCmd(CMD_STATR_PRINT, 0))
            {
                SetMsg(string.Empty, "启动打印失败");
                return false;
            }

            if (!WaitDevRun())
            {
                SetMsg(string.Empty, "启动打印命令超时");
                StopPrint();
                return false;
            }

            // A page is removed only after PrintImage succeeds. The first failure stops the device
            // and abandons the rest of the queue.
            while (PrintImages.Count > 0)
            {
                if (_bCancelled)
                {
                    StopPrint();
                    SetMsg("打印被终止！", string.Empty);
                    return false;
                }

                bool blnTrans = false;
                try
                {
                    // A length of zero tells InitImageData to use the image's own length.
                    blnTrans = PrintImage(PrintImages[0], PageLengths.Count > 0 ? PageLengths[0] : 0);
                }
                catch (Exception ex)
                {
                    // An exception while printing is reported as the error and handled like a
                    // failed page.
                    SetMsg(string.Empty, ex.Message);
                }

                if (!blnTrans)
                {
                    if (_bCancelled)
                    {
                        SetMsg("打印被终止！", string.Empty);
                    }
                    StopPrint();
                    return false;
                }

                PrintImages.RemoveAt(0);
                // PageLengths is drained in step with PrintImages, so index 0 of each always
                // refers to the same page.
                if (PageLengths.Count > 0)
                {
                    PageLengths.RemoveAt(0);
                }
            }

            if (_nDevPrintedPageCount == _nPrintPageTotalCount)
            {
                SetMsg("打印已完成", string.Empty);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 发送一页：有数据剩余且 BufSta 为 0 时传送下一块，全部送出后计页
        /// </summary>
        private bool PrintImage(Image<Rgba32> printImg, float pageLength)
        {
            InitImageData(printImg, pageLength);
            SetMsg("打印中...", string.Empty);

            while (true)
            {
                if (_bCancelled)
                {
                    StopPrint();
                    return false;
                }
                // Status is polled every 500ms, so each page costs at least one wait per chunk
                // plus one final poll.
                Thread.Sleep(500);

                if (!SendCmd(CMD_INQUIRY_STA, 0))
                {
                    SetMsg(string.Empty, "状态查询命令失败!");
                    return false;
                }

                if (DevCheckErrMsg())
                {
                    return false;
                }

                // The page counts as printed once all its columns are sent. This is checked only
                // after a fresh status poll and error check.
                if (_nCurrentColumnIndex == _nColumnTotalCount)
                {
                    _nDevPrintedPageCount += 1;
                    return true;
                }

                // BufSta 0 is taken as room in the device buffer. While it is non-zero, the loop
                // just polls again. Transfer returns 1 on success and 2 on any I/O failure.
                if (_ptFlag.MSTA_REG.BufSta == 0 && Transfer() != 1)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 传送一块数据：14 字节头（校验和、页寄存器、列数、每列字节数）后接列数据，按 512 字节分包
        /// </summary>
        private int Transfer()
        {
            lock (this)
            {
                // Each 512-byte packet carries a 4-byte header and 508 bytes of the staged chunk.
                const int TrsCnt = 508;
                // Bytes per column: a 384-dot head gives 48 bytes, so one chunk holds up to 16370
                // / 48 = 341 columns.
                int devdotrow = PrintSetting.MaxDotValue / 8;
                int nChunkColumns = 16370 / devdotrow;
                int nReserved = 14;
                var pageReg = new PAGE_REG_BITS();
                // PageSt marks a page's first chunk. PageEnd marks its last chunk, and PrtEnd also
                // marks the last chunk of the last queued page, since the current page is still in
                // the queue.
                if (_nCurrentColumnIndex == 0)
                {
                    pageReg.PageSt = 1;
                }
                pageReg.Nodu = (byte)PrintSetting.Deepness;
                pageReg.FirstCut = 1;
                // A CutType outside 0 to 2 leaves Cut at its default.
                if (PrintSetting.CutType is >= 0 and <= 2)
                {
                    pageReg.Cut = (byte)PrintSetting.CutType;
                }

                ushort wDataCnt;
                // For example, a page of 800 columns at 341 per chunk goes out as 341, 341 and 118
                // columns, and only the last chunk sets PageEnd.
                if (_nColumnLeftCount > nChunkColumns)
                {
                    wDataCnt = (ushort)nChunkColumns;
                }
                else
                {
                    wDataCnt = (ushort)_nColumnLeftCount;
                    pageReg.PageEnd = 1;
                    if (PrintImages.Count <= 1)
                    {
                        pageReg.PrtEnd = 1;
                    }
                }
                _nColumnLeftCount -= wDataCnt;

                var imageData = _imgCnvt.GetBytes(240, _nCurrentColumnIndex, wDataCnt);
                if (imageData != null)
                {
                    // The column bytes follow the 14-byte header, and nReserved ends as the total
                    // length of the chunk.
                    Array.Copy(imageData, 0, _btBuf, nReserved, imageData.Length);
                    nReserved += imageData.Length;
                }
                _nCurrentColumnIndex += wDataCnt;

                // Header layout: bytes 0-1 hold the checksum, 2-3 the page register, 4-5 the
                // column count in little-endian order, and 6 the bytes per column. Byte 7 is never
                // written and stays zero. Bytes 8-13 are fixed values.
                Array.Copy(pageReg.ToBtyeArray(), 0, _btBuf, 2, 2);
                _btBuf[4] = (byte)wDataCnt;
                _btBuf[5] = (byte)(wDataCnt >> 8);
                _btBuf[6] = (byte)devdotrow;
                _btBuf[8] = 0x01;
                _btBuf[9] = 0;
                _btBuf[10] = 1;
                _btBuf[11] = 0;
                _btBuf[12] = 0;
                _btBuf[13] = 0;

                //校验和：头部 2-13 字节加每个完整 256 字节块的最后一个字节
                ushort wChunkLen = (ushort)(wDataCnt * devdotrow + 14);
                ushort nCheckSum = 0;
                for (int i = 2; i < 14; i++)
                {
                    nCheckSum += _btBuf[i];
                }
                // With 341 columns of 48 bytes the chunk is 16382 bytes, so 63 whole blocks add
                // their last bytes at 255, 511, …, 16127. The ushort sum wraps modulo 65536.
                for (int i = 0; i < wChunkLen / 256; i++)
                {
                    nCheckSum += _btBuf[(i + 1) * 256 - 1];
                }
                _btBuf[0] = (byte)nCheckSum;
                _btBuf[1] = (byte)(nCheckSum >> 8);

                // Rounds up: 16382 bytes at 508 per packet gives 33 packets, the last carrying 126
                // bytes plus zero padding.
                int nPacks = (nReserved + TrsCnt - 1) / TrsCnt;
                var packetBuf = new byte[512];
                var btRdBuf = new byte[4];
                packetBuf[0] = 0x01;
                isTransferdata = true;
                for (int i = 0; i < nPacks; i++)
                {
                    // The packet header is 0x01, a sequence number wrapping at 64, and this
                    // payload's byte offset within the chunk in little-endian order.
                    packetBuf[1] = (byte)(i % 64);
                    ushort wValue = (ushort)(TrsCnt * i);
                    packetBuf[2] = (byte)wValue;
                    packetBuf[3] = (byte)(wValue >> 8);
                    int k = Math.Min(TrsCnt, nReserved - i * TrsCnt);
                    Array.Copy(_btBuf, TrsCnt * i, packetBuf, 4, k);
                    // Zeroing the tail keeps bytes from the previous packet out of a short final
                    // packet.
                    Array.Clear(packetBuf, 4 + k, TrsCnt - k);

                    if (BulkWrite(packetBuf, 512, 500) < 0)
                    {
                        isTransferdata = false;
                        SetMsg(string.Empty, "写错误!");
                        return 2;
                    }
                    // Each write waits for a 4-byte reply before the next packet. The reply's
                    // content is not checked.
                    if (BulkRead(btRdBuf, 4, 500) < 0)
                    {
                        isTransferdata = false;
                        SetMsg(string.Empty, "读错误!");
                        return 2;
                    }
                }

                // The chunk closes with CMD_BUF_FULL, the one command SendCmd permits while
                // isTransferdata is still set.
                if (!SendCmd(CMD_BUF_FULL, 0))
                {
                    isTransferdata = false;
                    SetMsg(string.Empty, "传输数据错误");
                    return 2;
                }
                isTransferdata = false;
                Thread.Sleep(10);
                return 1;
            }
        }

        /// <summary>
        /// 把页面放到打印头宽（MaxDotValue）的白色画布上，按 ImgConverter.SetImg 对该机型的转向排布：
        /// 转 90° 的机型画布宽为页长、高为头宽，其余机型宽为头宽、高为页长。
        /// </summary>
        private void InitImageData(Image<Rgba32> bmpPrint, float pageLength)
        {
            int devType = HidUsbCtrlFunc.GetDevType(DevPath);
            // T50 Pro, T80S and TP2000 take the page with its length as height. Every other model
            // gets a canvas turned so the length runs along the width.
            bool turned = !(HidUsbCtrlFunc.IsT50PRO(devType) || HidUsbCtrlFunc.IsT80S(devType) || HidUsbCtrlFunc.IsTP2000(devType));
            int imageLength = turned ? bmpPrint.Width : bmpPrint.Height;
            // A 30 mm page at 8 dots per mm gives (int)(240 + 0.5) = 240 columns. Without a
            // length, the image's own extent in the feed direction is used.
            _nColumnTotalCount = pageLength > 0 ? (int)(pageLength * PrintSetting.DPI + 0.5f) : imageLength;
            _nColumnLeftCount = _nColumnTotalCount;
            _nCurrentColumnIndex = 0;

            using (var bmpCanvas = turned
                ? new Image<Rgba32>(_nColumnTotalCount, PrintSetting.MaxDotValue)
                : new Image<Rgba32>(PrintSetting.MaxDotValue, _nColumnTotalCount))
            {
                bmpCanvas.Mutate(x => x.Fill(Color.White));
                // Centres the page on the canvas, rounding half up, then shifts it by the offsets.
                // A 300-dot-wide image on a 384-dot canvas starts at (int)(42 + 0.5) = 42. An
                // image wider than the canvas gets a negative offset.
                var offsetH = (int)((bmpCanvas.Width - bmpPrint.Width) / 2f + 0.5f + PrintSetting.OffsetH);
                var offsetV = (int)((bmpCanvas.Height - bmpPrint.Height) / 2f + 0.5f + PrintSetting.OffsetV);
                Helper.ImageHelper.MergeImage(bmpPrint, bmpCanvas, offsetH, offsetV);
                _imgCnvt.SetImg(bmpCanvas, DevPath);
                // The source page is disposed here, so its queue entry must not be drawn again.
                bmpPrint.Dispose();
            }
        }

        private void SetMsg(string des, string error)
        {
            try
            {
                // Empty strings leave the previous text in place, so a call can update just the
                // description or just the error before reporting.
                if (!string.IsNullOrEmpty(des))
                {
                    printResult.PrintDes = des;
                }
                if (!string.IsNullOrEmpty(error))
                {
                    printResult.ErrorMsg = error;
                }
                // Handler exceptions are swallowed so a faulty listener cannot stop printing.
                OutputSignalReport?.Invoke(printResult);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// 报告最近一次状态中的第一个错误标志
        /// </summary>
        private bool DevCheckErrMsg()
        {
            // Flags are checked in a fixed order, MSTA_REG before FSTA_REG, and only the first set
            // flag is reported. It reads whatever status the last SendCmd stored.
            string error =
                _ptFlag.MSTA_REG.LabRwErr != 0 ? "贴纸盒读写错误" :
                _ptFlag.MSTA_REG.LabEnd != 0 ? "贴纸余量为0" :
                _ptFlag.MSTA_REG.LabXhErr != 0 ? "贴纸盒型号错" :
                _ptFlag.MSTA_REG.SysErr != 0 ? "固件出错" :
                _ptFlag.FSTA_REG.CoverOpen != 0 ? "上盖未压紧" :
                _ptFlag.FSTA_REG.LabEnd != 0 ? "贴纸用完" :
                _ptFlag.FSTA_REG.LabFixErr != 0 ? "贴纸未装好" :
                _ptFlag.FSTA_REG.qCutErr != 0 ? "切刀出错" : null;
            if (error == null)
            {
                return false;
            }
            SetMsg(string.Empty, error);
            return true;
        }

        /// <summary>
        /// 每 500ms 查询一次，最多 20 次，等待命令执行完成
        /// </summary>
        private bool WaitComOk()
        {
            // The wait is bounded at about 10 seconds. Cancel is checked only after a poll that
            // still shows the command running, and cancelling stops the device before returning
            // false.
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
        /// 等待设备进入打印状态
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
                // PrtSta 1 is taken as printing. A device error or a cancel ends the roughly
                // 10-second wait early.
                if (_ptFlag.FSTA_REG.PrtSta == 1)
                {
                    return true;
                }
                if (DevCheckErrMsg())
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
        /// 设备在打印时发送停止命令，并等待其停止
        /// </summary>
        private bool StopPrint()
        {
            if (!SendCmd(CMD_INQUIRY_STA, 0))
            {
                return false;
            }

            // A stop is sent only while PrtSta shows printing. If the device is already idle, the
            // method returns false without sending anything.
            if (_ptFlag.FSTA_REG.PrtSta == 1)
            {
                if (!SendCmd(CMD_STOP_PRINT, 0))
                {
                    return false;
                }
                // Polls up to 50 times at 120ms, about 6 seconds, for PrtSta to drop to 0 or an
                // error to appear. Either outcome counts as stopped.
                for (int i = 0; i < 50; i++)
                {
                    Thread.Sleep(120);
                    if (!SendCmd(CMD_INQUIRY_STA, 0))
                    {
                        return false;
                    }
                    if (DevCheckErrMsg())
                    {
                        return true;
                    }
                    if (_ptFlag.FSTA_REG.PrtSta == 0)
                    {
                        SetMsg("打印被终止！", string.Empty);
                        return true;
                    }
                }
            }
            return false;
        }
    }
}

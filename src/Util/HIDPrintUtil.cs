/*
 * Keeps a single shared controller for one attached HID label printer and sends print, cancel and
 * result calls to it. Enumeration probes SP-type devices with a short write and read, drops the
 * first one that fails, and records every remaining device by path in a shared dictionary. The
 * first remaining device becomes the current controller. DoPrint either rescans (no path given) or
 * swaps the controller to the requested path, then renders the pages with the renderer that
 * matches the model and queues them. StopPrint only sets a cancel flag and GetPrintResult reads
 * the result the controller holds, so both rely on an earlier scan or print having created that
 * controller.
 */
using HidSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using Vellevia.SharePrint.ShareModules.Model;
using Vellevia.SharePrint.Services.Helper;
using Vellevia.SharePrint.Services.Model;
using Vellevia.SharePrint.Services.UsbDev;
using Vellevia.SharePrint.ShareModules.Helpers;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.Formats;

namespace Vellevia.SharePrint.Services.Util
{
    public class HIDPrintUtil
    {
        #region 变量区
        /// <summary>
        /// Holds the current print controller. Every add in this class follows a Clear or a new
        /// list, so it has zero or one entry, and every operation uses index 0.
        /// </summary>
        private static List<frmHIDPrintCrt> frmHIDPrintCrts = new List<frmHIDPrintCrt>();
        /// <summary>
        /// Maps each device path to its HidSharp device from the last scan, and DoPrint and
        /// StopPrint only switch to a path found here. GetDevicePaths and GetDevices replace it
        /// with a new instance each time, so it never mixes devices from different scans.
        /// </summary>
        private static Dictionary<string, HidDevice> hidDeviceDic = new Dictionary<string, HidDevice>();
        #endregion //变量区
        #region 功能函数

        #region 打印

        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="paramter"></param>
        /// <param name="devicePath"></param>
        /// <returns></returns>
        public static bool DoPrint(Model.SDKSPParamter paramter, string devicePath = "")
        {
            // Stays false unless a non-empty rendered image list was queued. A missing controller,
            // a controller for another path, no pages, an unmatched model, an empty render or any
            // exception all return false.
            bool bRst = false;
            try
            {
                //如果传入的选中设备路径为空时，走原来的逻辑，即使用第一个设备进行打印操作
                //如果传入的选中设备路径不为空并且初始化控制类不为空时，使用选中设备，即修改当前操作设备路径
                //如果传入的选中设备路径不为空并且初始化控制类为空时，先获取枚举到的设备路径，然后再进行设备路径的修改
                if (string.IsNullOrWhiteSpace(devicePath))
                {
                    // With no path given, a rescan puts the first device found at index 0. With a
                    // path given, the scan is skipped and the dictionary from the last scan is
                    // used.
                    GetDevicePaths();
                }
                // A path that differs from the current controller replaces it only when the last
                // scan found that path. For example, with current A and a requested C that is not
                // in the dictionary, A's controller stays and the job is refused below.
                if (!string.IsNullOrWhiteSpace(devicePath) && frmHIDPrintCrts != null && frmHIDPrintCrts.Count > 0 && frmHIDPrintCrts[0].DevPath != devicePath)
                {
                    if (hidDeviceDic != null && hidDeviceDic.Count > 0 && hidDeviceDic.ContainsKey(devicePath))
                    {
                        // Clearing first keeps the list at one controller, so index 0 is the
                        // device just switched to.
                        frmHIDPrintCrts.Clear();
                        // The new controller gets the chosen path and its HidSharp device from the
                        // dictionary. The previous controller leaves the list, so GetPrintResult
                        // afterwards reads the new controller's result.
                        frmHIDPrintCrt frmHIDPrintCrt = new frmHIDPrintCrt(devicePath, hidDeviceDic[devicePath]);

                        frmHIDPrintCrts.Add(frmHIDPrintCrt);
                    }
                }
                if (!string.IsNullOrWhiteSpace(devicePath))
                {
                    // Covers a path given before any controller exists: scan first, then build a
                    // controller only if the scan found that path. Otherwise the controller the
                    // scan made for its first device, if any, stays at index 0.
                    if (frmHIDPrintCrts == null || frmHIDPrintCrts.Count <= 0)
                    {
                        GetDevicePaths();
                        if (hidDeviceDic != null && hidDeviceDic.Count > 0 && hidDeviceDic.ContainsKey(devicePath))
                        {
                            // A fresh list replaces the one the scan just filled, so the requested
                            // path ends up at index 0 instead of the first device found.
                            frmHIDPrintCrts = new List<frmHIDPrintCrt>();
                            frmHIDPrintCrt frmHIDPrintCrt = new frmHIDPrintCrt(devicePath, hidDeviceDic[devicePath]);

                            frmHIDPrintCrts.Add(frmHIDPrintCrt);
                        }
                    }
                }
                // Printing needs a controller and at least one page; without both nothing is
                // rendered and false is returned.
                if (frmHIDPrintCrts != null && frmHIDPrintCrts.Count > 0 && paramter != null && paramter.PrintPages != null && paramter.PrintPages.Count > 0)
                {
                    // Resets the helper's shared image list before this job's pages are rendered.
                    CommonHelper.imageExtends=new List<ImageExtend>();
                    frmHIDPrintCrt frmHIDPrintCrt = frmHIDPrintCrts[0];
                    if(frmHIDPrintCrt!=null && (string.IsNullOrWhiteSpace(devicePath) || frmHIDPrintCrt.DevPath == devicePath))
                    {
                        // Clears a cancel that StopPrint may have set on this controller, so it
                        // does not carry into the new job.
                        frmHIDPrintCrt._bCancelled = false;
                        if (string.IsNullOrWhiteSpace(devicePath))//如果打印设备路径为空，则设置为处理请求的USB接口的路径
                        {
                            // With no path passed in, the model checks below read the controller's
                            // own path.
                            devicePath = frmHIDPrintCrt.DevPath;
                        }
                        //T50Pro打印
                        if (HidUsbCtrlFunc.IsT50PRO(HidUsbCtrlFunc.GetDevType(devicePath)) || HidUsbCtrlFunc.IsT80S(HidUsbCtrlFunc.GetDevType(devicePath)))
                        {
                            // T50Pro and T80S share one renderer and pass null tape widths. The
                            // model is read from devicePath, and the settings and images use the
                            // controller's DevPath, which is the same path.
                            List<Image<Rgba32>> lstWhiteAndFillImageList;
                            SDKPrintSet sdkPrintSet = CommonHelper.GetPrintSetting(paramter, frmHIDPrintCrt.DevPath);
                            CommonHelper.GetPrintImageListForT5080(paramter, sdkPrintSet, out lstWhiteAndFillImageList, frmHIDPrintCrt.DevPath);
                            if (lstWhiteAndFillImageList != null && lstWhiteAndFillImageList.Count > 0 && frmHIDPrintCrt != null)
                            {
                                // True here means the images were queued with their settings and
                                // parameters; the outcome is read later through GetPrintResult.
                                frmHIDPrintCrt.AddPrintTask(lstWhiteAndFillImageList, null, sdkPrintSet, paramter);
                                bRst = true;
                            }
                        }
                        //sp打印
                        else if (HidUsbCtrlFunc.IsSP(HidUsbCtrlFunc.GetDevType(devicePath)))
                        {
                            // SP models also get the tape widths the renderer outputs, and these
                            // go into the task with the images.
                            List<Image<Rgba32>> lstWhiteAndFillImageList;

                            List<float> tapeWidth;
                            SDKPrintSet sdkPrintSet = CommonHelper.GetPrintSetting(paramter, frmHIDPrintCrt.DevPath);
                            CommonHelper.GetPrintImageListForSP(paramter, sdkPrintSet, out lstWhiteAndFillImageList, out tapeWidth, frmHIDPrintCrt.DevPath);
                            if (lstWhiteAndFillImageList != null && lstWhiteAndFillImageList.Count > 0 && frmHIDPrintCrt != null)
                            {
                                frmHIDPrintCrt.AddPrintTask(lstWhiteAndFillImageList, tapeWidth, sdkPrintSet, paramter);
                                bRst = true;
                            }
                        }
                        //T20pro打印
                        else if (HidUsbCtrlFunc.IsTP(HidUsbCtrlFunc.GetDevType(devicePath)))
                        {
                            // TP models take the same steps as SP with their own renderer, also
                            // passing tape widths.
                            List<Image<Rgba32>> lstWhiteAndFillImageList;

                            List<float> tapeWidth;
                            SDKPrintSet sdkPrintSet = CommonHelper.GetPrintSetting(paramter, frmHIDPrintCrt.DevPath);
                            CommonHelper.GetPrintImageListForTP(paramter, sdkPrintSet, out lstWhiteAndFillImageList, out tapeWidth, frmHIDPrintCrt.DevPath);
                            if (lstWhiteAndFillImageList != null && lstWhiteAndFillImageList.Count > 0 && frmHIDPrintCrt != null)
                            {
                                frmHIDPrintCrt.AddPrintTask(lstWhiteAndFillImageList, tapeWidth, sdkPrintSet, paramter);
                                bRst = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so callers only see false.
                LogHelper.Error(ex.ToString());
            }
            return bRst;
        }

        #endregion //打印

        #region 取消打印

        /// <summary>
        /// 取消打印操作
        /// </summary>
        public static void StopPrint(string devicePath="")
        {
            // Cancelling only sets the controller's flag and returns at once; it never waits for
            // the job to stop.
            try
            {
                //如果传入的选中设备路径不为空并且初始化控制类不为空时，使用选中设备，即修改当前操作设备路径
                //如果传入的选中设备路径不为空并且初始化控制类为空时，先获取枚举到的设备路径，然后再进行设备路径的修改
                if (!string.IsNullOrWhiteSpace(devicePath) && frmHIDPrintCrts != null && frmHIDPrintCrts.Count > 0 && frmHIDPrintCrts[0].DevPath != devicePath)
                {
                    // Switching works as in DoPrint: a known path other than the current one gets
                    // a newly built controller, and the flag is set on that one rather than on the
                    // controller that was at index 0.
                    if (hidDeviceDic != null && hidDeviceDic.Count > 0 && hidDeviceDic.ContainsKey(devicePath))
                    {
                        frmHIDPrintCrts.Clear();
                        frmHIDPrintCrt frmHIDPrintCrt = new frmHIDPrintCrt(devicePath, hidDeviceDic[devicePath]);

                        frmHIDPrintCrts.Add(frmHIDPrintCrt);
                    }
                }
                // No scan happens here, so with no controller yet the call does nothing.
                if (frmHIDPrintCrts != null && frmHIDPrintCrts.Count > 0)
                {
                    frmHIDPrintCrt frmHIDPrintCrt = frmHIDPrintCrts[0];
                    // The list never holds more than one controller, so this search cannot find
                    // another match, and the flag is set on the controller at index 0.
                    if (!string.IsNullOrWhiteSpace(devicePath) && frmHIDPrintCrt.DevPath != devicePath)
                    {
                        foreach (frmHIDPrintCrt item in frmHIDPrintCrts)
                        {
                            if (item.DevPath == devicePath)
                            {
                                frmHIDPrintCrt = item;
                                break;
                            }
                        }
                    }
                    if (frmHIDPrintCrt != null)
                    {
                        frmHIDPrintCrt._bCancelled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; the method has no return value to report them.
                LogHelper.Error(ex.ToString());
            }
        }

        #endregion //取消打印

        #region 获取打印结果

        /// <summary>
        /// 获取当前连接的打印机打印结果
        /// </summary>
        /// <returns></returns>
        public static PrintResult GetPrintResult(string devicePath="")
        {
            // devicePath is not read, and the result always comes from the controller at index 0.
            // With an empty list the index throws, the error is logged, and null is returned.
            try
            {
                frmHIDPrintCrt frmHIDPrintCrt = frmHIDPrintCrts[0];
                if (frmHIDPrintCrt != null)
                {
                    return frmHIDPrintCrt.printResult;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }
            return null;
        }

        #endregion //获取打印结果

        #region 获取当前连接HID设备状态

        /// <summary>
        /// 获取当前可连接的HID设备的路径
        /// </summary>
        /// <returns></returns>
        public static List<string> GetDevicePaths()
        {
            //获取后台预留的字体文件
            FontHelper.InitCustomFont();
            List<string> lstDevPath = new List<string>();
            // The dictionary is replaced, not cleared, so a dictionary returned earlier by
            // GetDevices keeps its old contents.
            hidDeviceDic = new Dictionary<string, HidDevice>();
            try
            {
                // Only SP devices are probed. The loop breaks after the first SP device that
                // opens, whether or not it answers, so later SP devices are not tested.
                List<HidSharp.HidDevice> devList = HidUsbCtrlFunc.GetHidDevices();//枚举HID设备
                if (devList != null && devList.Count > 0)
                {
                    foreach (HidSharp.HidDevice item in devList)
                    {
                        if (HidUsbCtrlFunc.IsSP(HidUsbCtrlFunc.GetDevType(item.DevicePath)))
                        {
                            Console.WriteLine(item.DevicePath);

                            HidStream hidStream = null;
                            // When hidStream stays null, the device remains in the list untested
                            // and the loop goes on to the next device.
                            item.TryOpen(out hidStream);
                            if (hidStream != null)
                            {
                                try
                                {
                                    int cmd = 18;
                                    int value = 0;
                                    // Builds an 8-byte request. The high and low bytes of value go
                                    // to indices 2 and 3 (both 0 here, since value is 0), cmd goes
                                    // to index 4 as 18, and index 6 holds 8.
                                    byte[] dataenv = new byte[8];
                                    dataenv[0] = 192;
                                    dataenv[1] = 64;
                                    dataenv[2] = (byte)(value >> 8);
                                    dataenv[3] = (byte)value;
                                    dataenv[4] = (byte)cmd;
                                    dataenv[5] = 0;
                                    dataenv[6] = 8;
                                    dataenv[7] = 0;
                                    // A result above 0 from BulkWrite and then from BulkRead
                                    // counts as a working device; 0 or less at either step counts
                                    // as a failure.
                                    int iwt = HidUsbCtrlFunc.BulkWrite(hidStream, dataenv, dataenv.Length, 0);

                                    if (iwt > 0)
                                    {
                                        byte[] read = new byte[8];
                                        iwt = HidUsbCtrlFunc.BulkRead(hidStream, read, read.Length, 500);
                                        if (iwt>0)
                                        {
                                            // A device that answers has its stream closed and
                                            // stays in the list, and break ends the probing there.
                                            hidStream.Close();
                                            break;
                                        }
                                        else
                                        {
                                            Console.WriteLine("当前sp设备读写失败，更换设备");
                                            hidStream.Close();
                                            // Removing the failed device and breaking at once
                                            // matters, because continuing the foreach after Remove
                                            // would throw on the changed list. Only this one
                                            // device is dropped.
                                            devList.Remove(item);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        Console.WriteLine("当前sp设备读写失败，更换设备");
                                        hidStream.Close();
                                        devList.Remove(item);
                                        break;
                                    }
                                }
                                catch
                                {
                                    // An exception during the probe drops the device the same way
                                    // a failed write or read does.
                                    Console.WriteLine("当前sp设备读写失败，更换设备");
                                    hidStream.Close();
                                    devList.Remove(item);
                                    break;
                                }
                            }
                        }
                    }
                }
                // For example, with devices A (SP, failing) and B, A is removed, B sits at index
                // 0, becomes the controller and is the only path returned.
                if (devList != null && devList.Count > 0)
                {
                    // The controller is rebuilt only when the first device changed, so an
                    // unchanged first device keeps the same controller object along with its
                    // result and cancel flag.
                    if (frmHIDPrintCrts == null || frmHIDPrintCrts.Count<=0 || frmHIDPrintCrts[0].DevPath != devList[0].DevicePath)
                    {
                        frmHIDPrintCrts.Clear();
                        frmHIDPrintCrt frmHIDPrintCrt = new frmHIDPrintCrt(devList[0].DevicePath, devList[0]);

                        frmHIDPrintCrts.Add(frmHIDPrintCrt);
                    }
                    foreach (HidSharp.HidDevice item in devList)
                    {
                        // A repeated path keeps its first device in the dictionary but still
                        // appears twice in the returned list.
                        if(!hidDeviceDic.ContainsKey(item.DevicePath))
                        {
                            hidDeviceDic.Add(item.DevicePath, item);
                        }
                        lstDevPath.Add(item.DevicePath);
                    }
                }
                else
                {
                    // With nothing found the controller is dropped, so later StopPrint and
                    // GetPrintResult calls find no controller.
                    if (frmHIDPrintCrts != null)
                        frmHIDPrintCrts.Clear();
                }
            }
            catch (System.Exception ex)
            {
                // A failure part way through leaves the dictionary as far as it was filled and
                // returns the paths gathered so far.
                LogHelper.Error(ex.ToString());
            }
            return lstDevPath;
        }

        /// <summary>
        /// 获取当前可连接的HID设备
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, HidDevice> GetDevices()
        {
            // Runs the same probe and filter as GetDevicePaths but leaves the controller list
            // alone and loads no fonts. It returns the shared dictionary itself, the same object
            // DoPrint and StopPrint look paths up in until the next scan replaces it.
            hidDeviceDic = new Dictionary<string, HidDevice>();
            try
            {
                List<HidSharp.HidDevice> devList = HidUsbCtrlFunc.GetHidDevices();//枚举HID设备
                if (devList != null && devList.Count > 0)
                {
                    foreach (HidSharp.HidDevice item in devList)
                    {
                        if (HidUsbCtrlFunc.IsSP(HidUsbCtrlFunc.GetDevType(item.DevicePath)))
                        {
                            Console.WriteLine(item.DevicePath);

                            HidStream hidStream = null;
                            item.TryOpen(out hidStream);
                            if (hidStream != null)
                            {
                                try
                                {
                                    int cmd = 18;
                                    int value = 0;
                                    byte[] dataenv = new byte[8];
                                    dataenv[0] = 192;
                                    dataenv[1] = 64;
                                    dataenv[2] = (byte)(value >> 8);
                                    dataenv[3] = (byte)value;
                                    dataenv[4] = (byte)cmd;
                                    dataenv[5] = 0;
                                    dataenv[6] = 8;
                                    dataenv[7] = 0;
                                    int iwt = HidUsbCtrlFunc.BulkWrite(hidStream, dataenv, dataenv.Length, 0);

                                    if (iwt > 0)
                                    {
                                        byte[] read = new byte[8];
                                        iwt = HidUsbCtrlFunc.BulkRead(hidStream, read, read.Length, 500);
                                        if (iwt>0)
                                        {
                                            hidStream.Close();
                                            break;
                                        }
                                        else
                                        {
                                            Console.WriteLine("当前sp设备读写失败，更换设备");
                                            hidStream.Close();
                                            devList.Remove(item);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        Console.WriteLine("当前sp设备读写失败，更换设备");
                                        hidStream.Close();
                                        devList.Remove(item);
                                        break;
                                    }
                                }
                                catch
                                {
                                    Console.WriteLine("当前sp设备读写失败，更换设备");
                                    hidStream.Close();
                                    devList.Remove(item);
                                    break;
                                }
                            }
                        }
                    }
                }
                if (devList != null && devList.Count > 0)
                {
                    foreach (HidSharp.HidDevice item in devList)
                    {
                        if (!hidDeviceDic.ContainsKey(item.DevicePath))
                        {
                            hidDeviceDic.Add(item.DevicePath, item);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }
            return hidDeviceDic;
        }
        #endregion //获取当前连接HID设备状态
        #endregion //功能函数
    }
}

/*
 * Keeps one shared controller for an attached USB label printer that UsbCtrlFunc.IsLP accepts, and
 * sends print, cancel and result calls to it. Enumeration takes the paths UsbCtrlFunc reports,
 * records them in a dictionary that only grows, and leaves a controller for the last path found.
 * DoPrint rescans when no path is given or switches to a requested known path, renders the pages
 * with the LP renderer (which also yields tape widths) and queues them. StopPrint sets a cancel
 * flag on the controller and GetPrintResult reads its result.
 */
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
    public class PrintUtil
    {
        #region 变量区
        /// <summary>
        /// Zero or one controller at a time, since each add follows a Clear or a new list;
        /// operations use index 0.
        /// </summary>
        private static List<frmUsbPrintCrt> frmLPPrintCrts = new List<frmUsbPrintCrt>();//打印窗体类
        /// <summary>
        /// Each path maps to itself, and entries are never removed, so any path from an earlier
        /// scan still counts as known when switching.
        /// </summary>
        private static Dictionary<string, string> usbDeviceDic = new Dictionary<string, string>();//usb设备字典信息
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
            bool bRst = false;
            try
            {
                //如果传入的选中设备路径为空时，走原来的逻辑，即使用第一个设备进行打印操作
                //如果传入的选中设备路径不为空并且初始化控制类不为空时，使用选中设备，即修改当前操作设备路径
                //如果传入的选中设备路径不为空并且初始化控制类为空时，先获取枚举到的设备路径，然后再进行设备路径的修改
                if (string.IsNullOrWhiteSpace(devicePath))
                {
                    // With no path given, the scan leaves the controller for the last reported
                    // path at index 0.
                    GetDevicePaths();
                }
                // A known different path replaces the controller; an unknown one leaves the
                // current controller in place, and the job is then refused below.
                if (!string.IsNullOrWhiteSpace(devicePath) && frmLPPrintCrts != null && frmLPPrintCrts.Count > 0 && frmLPPrintCrts[0].DevPath != devicePath)
                {
                    if (usbDeviceDic != null && usbDeviceDic.Count > 0 && usbDeviceDic.ContainsKey(devicePath))
                    {
                        frmLPPrintCrts.Clear();
                        frmUsbPrintCrt frmUsbPrintCrt = new frmUsbPrintCrt(devicePath);

                        frmLPPrintCrts.Add(frmUsbPrintCrt);
                    }
                }
                if (!string.IsNullOrWhiteSpace(devicePath))
                {
                    // Path given with no controller: scan, then build one only if the path is
                    // known. Otherwise the scan's controller stays.
                    if (frmLPPrintCrts == null || frmLPPrintCrts.Count <= 0)
                    {
                        GetDevicePaths();
                        if (usbDeviceDic != null && usbDeviceDic.Count > 0 && usbDeviceDic.ContainsKey(devicePath))
                        {
                            frmLPPrintCrts = new List<frmUsbPrintCrt>();
                            frmUsbPrintCrt frmUsbPrintCrt = new frmUsbPrintCrt(devicePath);

                            frmLPPrintCrts.Add(frmUsbPrintCrt);
                        }
                    }
                }
                // Needs a controller and at least one page, otherwise false is returned.
                if (frmLPPrintCrts != null && frmLPPrintCrts.Count > 0 && paramter != null && paramter.PrintPages != null && paramter.PrintPages.Count > 0)
                {
                    CommonHelper.imageExtends = new List<ImageExtend>();
                    frmUsbPrintCrt frmUsbPrintCrt = frmLPPrintCrts[0];
                    if (frmUsbPrintCrt != null && (string.IsNullOrWhiteSpace(devicePath) || frmUsbPrintCrt.DevPath == devicePath))
                    {
                        // Clears a cancel StopPrint may have left so it does not carry into this
                        // job.
                        frmUsbPrintCrt._bCancelled = false;
                        if (string.IsNullOrWhiteSpace(devicePath))//如果打印设备路径为空，则设置为处理请求的USB接口的路径
                        {
                            devicePath = frmUsbPrintCrt.DevPath;
                        }
                        //E10，E11以及GT5S打印
                        if (UsbCtrlFunc.IsLP(UsbCtrlFunc.GetDevType(devicePath)))
                        {
                            // Only devices IsLP accepts are printed, and any other type falls
                            // through with false. The tape widths from rendering go into the task
                            // with the images.
                            List<Image<Rgba32>> lstWhiteAndFillImageList;
                            List<float> tapeWidth;
                            SDKPrintSet sdkPrintSet = CommonHelper.GetPrintSetting(paramter, frmUsbPrintCrt.DevPath);
                            CommonHelper.GetPrintImageListForLP(paramter, sdkPrintSet, out lstWhiteAndFillImageList, out tapeWidth, frmUsbPrintCrt.DevPath);
                            if (lstWhiteAndFillImageList != null && lstWhiteAndFillImageList.Count > 0 && frmUsbPrintCrt != null)
                            {
                                frmUsbPrintCrt.AddPrintTask(lstWhiteAndFillImageList, tapeWidth, sdkPrintSet, paramter);
                                bRst = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and reported only as false.
                LogHelper.Error(ex.ToString());
            }
            return bRst;
        }


        #endregion //打印

        #region 获取打印结果

        /// <summary>
        /// 获取当前连接的打印机打印结果
        /// </summary>
        /// <returns></returns>
        public static PrintResult GetPrintResult(string devicePath = "")
        {
            try
            {
                // devicePath is not used. An empty list throws here, the error is logged, and null
                // is returned.
                frmUsbPrintCrt frmUsbPrintCrt = frmLPPrintCrts[0];
                if (frmUsbPrintCrt != null)
                {
                    return frmUsbPrintCrt.printResult;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }
            return null;
        }

        #endregion //获取打印结果

        #region 获取当前连接USB设备状态

        /// <summary>
        /// 获取设备信息
        /// </summary>
        public static List<string> GetDevicePaths()
        {
            //获取后台预留的字体文件
            FontHelper.InitCustomFont();
            List<string> lstDevPath = new List<string>();
            List<string> backDevPaths = UsbCtrlFunc.GetDevPaths();
            // With no paths returned, the previous controller and dictionary stay as they were.
            if (backDevPaths != null && backDevPaths.Count > 0)
            {
                foreach (string item in backDevPaths)
                {
                    // Clearing on every pass leaves only the last path's controller; for example,
                    // paths A and B end with B's controller. A controller already made for the last
                    // path is kept, so a job it is printing can still be stopped and read.
                    if (frmLPPrintCrts.Count <= 0 || frmLPPrintCrts[0].DevPath != backDevPaths[backDevPaths.Count - 1])
                    {
                        frmLPPrintCrts.Clear();
                        frmUsbPrintCrt frmUsbPrintCrt = new frmUsbPrintCrt(item);
                        frmLPPrintCrts.Add(frmUsbPrintCrt);
                    }
                    // Repeated paths are kept out of the dictionary but still added to the
                    // returned list.
                    if (!usbDeviceDic.ContainsKey(item))
                    {
                        usbDeviceDic.Add(item, item);
                    }

                    lstDevPath.Add(item);
                }
            }
            return lstDevPath;
        }

        #endregion //获取当前连接USB设备状态

        #region 取消打印

        /// <summary>
        /// 取消打印操作
        /// </summary>
        public static void StopPrint(string devicePath = "")
        {
            try
            {
                //如果传入的选中设备路径不为空并且初始化控制类不为空时，使用选中设备，即修改当前操作设备路径
                //如果传入的选中设备路径不为空并且初始化控制类为空时，先获取枚举到的设备路径，然后再进行设备路径的修改
                if (!string.IsNullOrWhiteSpace(devicePath) && frmLPPrintCrts != null && frmLPPrintCrts.Count > 0 && frmLPPrintCrts[0].DevPath != devicePath)
                {
                    if (usbDeviceDic != null && usbDeviceDic.Count > 0 && usbDeviceDic.ContainsKey(devicePath))
                    {
                        frmLPPrintCrts.Clear();
                        frmUsbPrintCrt frmUsbPrintCrt = new frmUsbPrintCrt(devicePath);
                        frmLPPrintCrts.Add(frmUsbPrintCrt);
                    }
                }
                if (frmLPPrintCrts != null && frmLPPrintCrts.Count > 0)
                {
                    frmUsbPrintCrt frmUsbPrintCrt = frmLPPrintCrts[0];
                    // With at most one controller in the list, a different path finds no match, so
                    // the flag is set on the controller at index 0.
                    if (!string.IsNullOrWhiteSpace(devicePath) && frmUsbPrintCrt.DevPath != devicePath)
                    {
                        foreach (frmUsbPrintCrt item in frmLPPrintCrts)
                        {
                            if (item.DevPath == devicePath)
                            {
                                frmUsbPrintCrt = item;
                                break;
                            }
                        }
                    }
                    if (frmUsbPrintCrt != null)
                    {
                        frmUsbPrintCrt._bCancelled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged.
                LogHelper.Error(ex.ToString());
            }
        }

        #endregion //取消打印
        #endregion //功能函数
    }
}

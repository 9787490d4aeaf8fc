/*
 * Keeps one shared controller for an attached OEM USB label printer and sends print, cancel and
 * result calls to it. Enumeration takes the paths OEMUsbCtrlFunc reports and records them in a
 * dictionary that only grows. It leaves a controller for the last path found. DoPrint rescans when
 * no path is given or switches to a requested known path, then renders the pages for TP2000 or
 * MP5056 and queues them. StopPrint sets a cancel flag and GetPrintResult reads the controller's
 * result.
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
    public class OEMPrintUtil
    {
        #region 变量区
        /// <summary>
        /// Every add follows a Clear or a new list, so this holds zero or one controller, always
        /// read at index 0.
        /// </summary>
        private static List<frmOEMPrintCrt> frmOEMPrintCrts = new List<frmOEMPrintCrt>();//打印窗体类
        /// <summary>
        /// Each path maps to itself, so this serves only as a set of paths seen. Entries are added
        /// and never removed, so a path from any earlier scan still counts as known.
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
                    // path at index 0, not the first.
                    GetDevicePaths();
                }
                // A known path other than the current one replaces the controller; an unknown path
                // keeps the current one, and the job is then refused below.
                if (!string.IsNullOrWhiteSpace(devicePath) && frmOEMPrintCrts != null && frmOEMPrintCrts.Count > 0 && frmOEMPrintCrts[0].DevPath != devicePath)
                {
                    if (usbDeviceDic != null && usbDeviceDic.Count > 0 && usbDeviceDic.ContainsKey(devicePath))
                    {
                        frmOEMPrintCrts.Clear();
                        frmOEMPrintCrt frmOEMPrintCrt = new frmOEMPrintCrt(devicePath);

                        frmOEMPrintCrts.Add(frmOEMPrintCrt);
                    }
                }
                if (!string.IsNullOrWhiteSpace(devicePath))
                {
                    // Path given but no controller yet: scan, then build one only for a path in
                    // the dictionary. Otherwise the scan's controller for the last path stays.
                    if (frmOEMPrintCrts == null || frmOEMPrintCrts.Count <= 0)
                    {
                        GetDevicePaths();
                        if (usbDeviceDic != null && usbDeviceDic.Count > 0 && usbDeviceDic.ContainsKey(devicePath))
                        {
                            frmOEMPrintCrts = new List<frmOEMPrintCrt>();
                            frmOEMPrintCrt frmOEMPrintCrt = new frmOEMPrintCrt(devicePath);

                            frmOEMPrintCrts.Add(frmOEMPrintCrt);
                        }
                    }
                }
                // Needs a controller and at least one page, else false is returned.
                if (frmOEMPrintCrts != null && frmOEMPrintCrts.Count > 0 && paramter != null && paramter.PrintPages != null && paramter.PrintPages.Count > 0)
                {
                    CommonHelper.imageExtends = new List<ImageExtend>();
                    frmOEMPrintCrt frmOEMPrintCrt = frmOEMPrintCrts[0];
                    if (frmOEMPrintCrt != null && (string.IsNullOrWhiteSpace(devicePath) || frmOEMPrintCrt.DevPath == devicePath))
                    {
                        // Clears a cancel left by StopPrint so it does not carry into this job.
                        frmOEMPrintCrt._bCancelled = false;
                        if (string.IsNullOrWhiteSpace(devicePath))//如果打印设备路径为空，则设置为处理请求的USB接口的路径
                        {
                            devicePath = frmOEMPrintCrt.DevPath;
                        }
                        //TP2000打印
                        if (OEMUsbCtrlFunc.IsTP2000(OEMUsbCtrlFunc.GetDevType(devicePath)))
                        {
                            // TP2000 and MP5056 both queue images with null tape widths. Settings
                            // and images come from the controller's DevPath, which is devicePath.
                            List<Image<Rgba32>> lstWhiteAndFillImageList;
                            SDKPrintSet sdkPrintSet = CommonHelper.GetPrintSetting(paramter, frmOEMPrintCrt.DevPath);
                            CommonHelper.GetPrintImageListForTP2000(paramter, sdkPrintSet, out lstWhiteAndFillImageList, frmOEMPrintCrt.DevPath);
                            if (lstWhiteAndFillImageList != null && lstWhiteAndFillImageList.Count > 0 && frmOEMPrintCrt != null)
                            {
                                // True means the images were queued; the outcome is read later
                                // through GetPrintResult.
                                frmOEMPrintCrt.AddPrintTask(lstWhiteAndFillImageList, null, sdkPrintSet, paramter);
                                bRst = true;
                            }
                        }
                        //MP5056打印
                        else if (OEMUsbCtrlFunc.IsMP5056(OEMUsbCtrlFunc.GetDevType(devicePath)))
                        {
                            List<Image<Rgba32>> lstWhiteAndFillImageList;
                            SDKPrintSet sdkPrintSet = CommonHelper.GetPrintSetting(paramter, frmOEMPrintCrt.DevPath);
                            CommonHelper.GetPrintImageListForMP5056(paramter, sdkPrintSet, out lstWhiteAndFillImageList, frmOEMPrintCrt.DevPath);
                            if (lstWhiteAndFillImageList != null && lstWhiteAndFillImageList.Count > 0 && frmOEMPrintCrt != null)
                            {
                                frmOEMPrintCrt.AddPrintTask(lstWhiteAndFillImageList, null, sdkPrintSet, paramter);
                                bRst = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and the caller only sees false.
                LogHelper.Error(ex.ToString());
            }
            return bRst;
        }


        #endregion //打印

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
                if (!string.IsNullOrWhiteSpace(devicePath) && frmOEMPrintCrts != null && frmOEMPrintCrts.Count > 0 && frmOEMPrintCrts[0].DevPath != devicePath)
                {
                    if (usbDeviceDic != null && usbDeviceDic.Count > 0 && usbDeviceDic.ContainsKey(devicePath))
                    {
                        frmOEMPrintCrts.Clear();
                        frmOEMPrintCrt frmOEMPrintCrt = new frmOEMPrintCrt(devicePath);
                        frmOEMPrintCrts.Add(frmOEMPrintCrt);
                    }
                }
                if (frmOEMPrintCrts != null && frmOEMPrintCrts.Count > 0)
                {
                    frmOEMPrintCrt frmOEMPrintCrt = frmOEMPrintCrts[0];
                    // The list has at most one controller, so a different path finds no match here
                    // and the flag goes on the controller at index 0.
                    if (!string.IsNullOrWhiteSpace(devicePath) && frmOEMPrintCrt.DevPath != devicePath)
                    {
                        foreach (frmOEMPrintCrt item in frmOEMPrintCrts)
                        {
                            if (item.DevPath == devicePath)
                            {
                                frmOEMPrintCrt = item;
                                break;
                            }
                        }
                    }
                    if (frmOEMPrintCrt != null)
                    {
                        frmOEMPrintCrt._bCancelled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }
        }

        #endregion //取消打印

        #region 获取打印结果

        /// <summary>
        /// 获取当前连接的打印机打印结果
        /// </summary>
        /// <returns></returns>
        public static PrintResult GetPrintResult(string devicePath = "")
        {
            try
            {
                // devicePath is ignored. An empty list makes the index throw, which is logged, and
                // null is returned.
                frmOEMPrintCrt frmOEMPrintCrt = frmOEMPrintCrts[0];
                if (frmOEMPrintCrt != null)
                {
                    return frmOEMPrintCrt.printResult;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }
            return null;
        }

        #endregion //获取打印结果

        #region 获取当前连接OEM设备状态

        /// <summary>
        /// 获取设备信息
        /// </summary>
        public static List<string> GetDevicePaths()
        {
            //获取后台预留的字体文件
            FontHelper.InitCustomFont();
            List<string> lstDevPath = new List<string>();
            List<string> backDevPaths = OEMUsbCtrlFunc.GetDevPaths();
            // Nothing is cleared when no paths come back, so the previous controller and
            // dictionary entries remain.
            if (backDevPaths != null && backDevPaths.Count > 0)
            {
                foreach (string item in backDevPaths)
                {
                    // Each pass clears the list before adding, so only the last path keeps a
                    // controller. For paths A and B the list ends holding B's controller, while
                    // both paths go into the dictionary and the returned list. A controller already
                    // made for the last path is kept, so a job it is printing can still be stopped
                    // and read.
                    if (frmOEMPrintCrts.Count <= 0 || frmOEMPrintCrts[0].DevPath != backDevPaths[backDevPaths.Count - 1])
                    {
                        frmOEMPrintCrts.Clear();
                        frmOEMPrintCrt frmOEMPrintCrt = new frmOEMPrintCrt(item);
                        frmOEMPrintCrts.Add(frmOEMPrintCrt);
                    }
                    // The check stops a repeated path from throwing on Add, but the path is still
                    // added to the returned list each time.
                    if (!usbDeviceDic.ContainsKey(item))
                    {
                        usbDeviceDic.Add(item, item);
                    }

                    lstDevPath.Add(item);
                }
            }
            return lstDevPath;
        }

        #endregion //获取当前连接OEM设备状态
        #endregion //功能函数
    }
}

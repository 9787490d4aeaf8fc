/*
 * Prints label images through a Windows printer driver using System.Drawing. DoPrint gets print
 * settings and ImageSharp images for the request from CommonHelper, converts each image to a GDI+
 * Bitmap through a PNG round-trip, and sends each one as a separate print job through a new
 * DriverUtil. PrintImage sizes a PrintDocument to the bitmap and hooks a page handler. That
 * handler reads the job from instance fields, sharpens the image, thresholds it to black and white
 * and draws it at the configured offset. Failures are logged and reported as false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Vellevia.SharePrint.Services.Helper;
using Vellevia.SharePrint.Services.Model;
using System.Drawing.Imaging;
using Vellevia.SharePrint.ShareModules.Helpers;
using Vellevia.SharePrint.ShareModules.Model;
using Vellevia.SharePrint.Services.Model.CustomModel;
using System.Drawing.Printing;

namespace Vellevia.SharePrint.Services.Util
{
    public class DriverUtil
    {
        /// <summary>
        /// PrintImage sets this job state so that the PrintPage handlers, which receive only event
        /// args, can reach the settings and images; because the state is per instance, DoPrint
        /// creates a new DriverUtil for each job.
        /// </summary>
        private PrinterSettingModel _printerSettingModel;
        private Bitmap _prntBitmap;
        /// <summary>
        /// Pages for a multi-page job; the multi-page handler removes each page from this list,
        /// which is the caller's own list, as it prints it.
        /// </summary>
        private List<Bitmap> _prntBitmaps;

        /// <summary>
        /// Returns true only when at least one image was produced and every PrintImage call
        /// succeeded. A null request, a blank device name, no images, or an exception before the
        /// loop all give false; an exception inside the loop returns whatever the flag held at that
        /// point.
        /// </summary>
        public static bool DoPrint(SDKSPParamter paramter, string deviceName = "")
        {
            bool bln = false;
            try
            {
                if (paramter == null || string.IsNullOrWhiteSpace(deviceName))
                {
                    return bln;
                }
                //打印
                List<SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32>> prints;
                SDKPrintSet printSet = CommonHelper.GetPrintSetting(paramter, "");  //获取打印参数
                //根据参数创建打印图像
                CommonHelper.GetPrintImageListForDriver(paramter, printSet, out prints);
                if (prints != null && prints.Count > 0)
                {
                    PrinterSettingModel printerSettingModel = new PrinterSettingModel();
                    printerSettingModel.PrinterName = deviceName;
                    printerSettingModel.PaperWidth = printSet.Width;
                    printerSettingModel.PaperHeight = printSet.Height;
                    printerSettingModel.Dpi = 100;
                    printerSettingModel.Direction = printSet.Direction;
                    printerSettingModel.OffsetX = printSet.OffsetH;
                    printerSettingModel.OffsetY = printSet.OffsetV;
                    printerSettingModel.MaxDotValue = printSet.MaxDotValue;
                    printerSettingModel.Threshold = GetThreshold(printSet.Deepness);
                    printerSettingModel.Gap = printSet.Gap;
                    printerSettingModel.Copy = printSet.Copy;
                    bln = true;
                    // Each image becomes its own print job, and &= keeps the result false once any
                    // job fails; the image and its Bitmap are disposed right after printing.
                    foreach (var item in prints)
                    {
                        DrivePrint drivePrint = new DrivePrint() {PrinterSettingModel = printerSettingModel, Bitmap = Image32ConvertToBitmap(item) };
                        DriverUtil driverUtil = new DriverUtil();
                        bln &= driverUtil.PrintImage(drivePrint);
                        item.Dispose();
                        drivePrint.Bitmap?.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }
            return bln;
        }

        /// <summary>
        /// 获取打印阈值
        /// </summary>
        /// <returns></returns>
        private static int GetThreshold(int deepness)
        {
            int threshold = 175;
            if (deepness == 0)
            {
                threshold = 150;
            }
            else if (deepness == 1)
            {
                threshold = 160;
            }
            else if (deepness == 2)
            {
                threshold = 170;
            }
            else if (deepness == 3)
            {
                threshold = 180;
            }
            else if (deepness == 4)
            {
                threshold = 190;
            }
            else if (deepness == 5)
            {
                threshold = 200;
            }
            else if (deepness == 6)
            {
                threshold = 210;
            }
            else if (deepness == 7)
            {
                threshold = 220;
            }
            else if (deepness > 7)
            {
                threshold = 230;
            }
            return threshold;
        }

        /// <summary>
        /// Converts every image with Image32ConvertToBitmap into a new list, which is empty for
        /// null or empty input; the caller owns the bitmaps and must dispose them.
        /// </summary>
        private static List<Bitmap> GetBitmaps(List<SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32>> images)
        {
           List<Bitmap> bitmaps = new List<Bitmap>(); 
            if (images == null || images.Count == 0)
            {
                return bitmaps;
            }
            foreach (var item in images)
            {
                bitmaps.Add(Image32ConvertToBitmap(item));
            }
            return bitmaps;
        }

        /// <summary>
        /// 驱动打印，返回是否打印成功
        /// </summary>
        public bool PrintImage(DrivePrint drivePrint)
        {
            if (drivePrint == null || (drivePrint.Bitmap == null && drivePrint.Bitmaps == null) || drivePrint.PrinterSettingModel == null)
            {
                return false;
            }
            _printerSettingModel = drivePrint.PrinterSettingModel;
            _prntBitmap = drivePrint.Bitmap;
            _prntBitmaps = drivePrint.Bitmaps;
            var pd = new PrintDocument();
            var pageMargins = new Margins(0, 0, 0, 0);
            pd.PrinterSettings.Copies = (short)_printerSettingModel.Copy;
            pd.PrinterSettings.PrinterName = _printerSettingModel.PrinterName;
            pd.DefaultPageSettings.Margins = pageMargins;
            pd.OriginAtMargins = true;  //启用页面可打印区域作为原点
            Bitmap pageBitmap = _prntBitmap ?? _prntBitmaps[0];   //多页时按第一页设置纸张
            // The pixel width is integer-divided by 8, then scaled by Dpi/25.4 and truncated: an
            // 800-pixel-wide bitmap gives 800 / 8 = 100, and 100 × 100 / 25.4 ≈ 393.7, so the
            // width is 393.
            pd.DefaultPageSettings.PaperSize = new PaperSize("custom", (int)(pageBitmap.Width / 8 * (_printerSettingModel.Dpi / 25.4f)),
                (int)(pageBitmap.Height / 8 * (_printerSettingModel.Dpi / 25.4f)));
            if (_prntBitmaps != null && _prntBitmaps.Count > 0)
            {
                pd.PrintPage += new PrintPageEventHandler(PrintDocument_PrintPages);
            }
            else
            {
                pd.PrintPage += new PrintPageEventHandler(PrintDocument_PrintPage);
            }
            try
            {
                // Print raises the PrintPage handlers before it returns; because they rethrow, a
                // failure while rendering a page lands in the catch below and is reported as
                // false.
                pd.Print();
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
                return false;
            }
            finally
            {
                pd.Dispose();
            }
        }

        /// <summary>
        /// 打印一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void PrintDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            try
            {
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                e.Graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.Default;
                Bitmap _bitmap = _prntBitmap;
                int newWidth = e.PageSettings.PaperSize.Width;
                int newHeight = e.PageSettings.PaperSize.Height;
                //设置偏移量
                int offsetX = (int)(_printerSettingModel.OffsetX * (_printerSettingModel.Dpi / 25.4f));
                int offsetY = (int)(_printerSettingModel.OffsetY * (_printerSettingModel.Dpi / 25.4f));
                Rectangle destRect = new Rectangle(offsetX, offsetY, newWidth, newHeight);

                //定义一个锐化核心
                float[,] _sharpenKernel = new float[,] { { 0, -1, 0 }, { -1, 5, -1 }, { 0, -1, 0 } };
                using Bitmap _sharpened = ApplyConvolutionFilter(_bitmap, _sharpenKernel);
                using Bitmap _image = ConvertToBlackAndWhite(_sharpened, _printerSettingModel.Threshold);
                e.Graphics.DrawImage(_image, destRect, 0, 0, _image.Width, _image.Height, GraphicsUnit.Pixel);

                e.HasMorePages = false;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
                // Rethrown so that pd.Print fails and PrintImage returns false instead of
                // reporting success.
                throw;
            }
        }

        /// <summary>
        /// 打印多页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void PrintDocument_PrintPages(object sender, PrintPageEventArgs e)
        {
            try
            {
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                e.Graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.Default;
                Bitmap _bitmap = null;
                if (_prntBitmaps != null && _prntBitmaps.Count > 0)
                {
                    _bitmap = _prntBitmaps[0];
                }
                if (_bitmap == null)
                {
                    return;
                }
                int newWidth = e.PageSettings.PaperSize.Width;
                int newHeight = e.PageSettings.PaperSize.Height;
                int offsetX = (int)(_printerSettingModel.OffsetX * (_printerSettingModel.Dpi / 25.4f));
                int offsetY = (int)(_printerSettingModel.OffsetY * (_printerSettingModel.Dpi / 25.4f));
                Rectangle destRect = new Rectangle(offsetX, offsetY, newWidth, newHeight);
                //定义一个锐化核心
                float[,] _sharpenKernel = new float[,] { { 0, -1, 0 }, { -1, 5, -1 }, { 0, -1, 0 } };
                using Bitmap _sharpened = ApplyConvolutionFilter(_bitmap, _sharpenKernel);
                using Bitmap _image = ConvertToBlackAndWhite(_sharpened, _printerSettingModel.Threshold);
                e.Graphics.DrawImage(_image, destRect, 0, 0, _image.Width, _image.Height, GraphicsUnit.Pixel);
                if (_prntBitmaps != null && _prntBitmaps.Count > 0)
                {
                    if (_prntBitmaps.Contains(_bitmap))
                    {
                        _prntBitmaps.Remove(_bitmap);
                    }
                }
                if (_prntBitmaps != null && _prntBitmaps.Count > 0)
                {
                    e.HasMorePages = true;
                }
                else
                {
                    e.HasMorePages = false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// 通过卷积实现锐化
        /// </summary>
        /// <param name="sourceImage"></param>
        /// <param name="kernel"></param>
        /// <returns></returns>
        public Bitmap ApplyConvolutionFilter(Bitmap sourceImage, float[,] kernel)
        {
            int width = sourceImage.Width;
            int height = sourceImage.Height;

            // Both images are locked as Format32bppArgb, so each pixel takes four bytes in B, G,
            // R, A order, and the loop can index them directly.
            BitmapData sourceData = sourceImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            Bitmap resultImage = new Bitmap(width, height);
            BitmapData resultData = resultImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            int bytesPerPixel = 4;
            int sourceStride = sourceData.Stride;
            IntPtr sourceScan0 = sourceData.Scan0;
            IntPtr resultScan0 = resultData.Scan0;

            int kernelWidth = kernel.GetLength(1);
            // Only the kernel width is read and used for both axes, so the kernel is taken as
            // square and odd-sized; a 3×3 kernel gives an offset of 1.
            int kernelOffset = kernelWidth / 2;

            unsafe
            {
                byte* sourcePtr = (byte*)sourceScan0.ToPointer();
                byte* resultPtr = (byte*)resultScan0.ToPointer();

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        float r = 0, g = 0, b = 0;

                        for (int kernelY = -kernelOffset; kernelY <= kernelOffset; kernelY++)
                        {
                            for (int kernelX = -kernelOffset; kernelX <= kernelOffset; kernelX++)
                            {
                                int offsetX = x + kernelX;
                                int offsetY = y + kernelY;

                                if (offsetX < 0) offsetX = 0;
                                if (offsetX >= width) offsetX = width - 1;
                                if (offsetY < 0) offsetY = 0;
                                if (offsetY >= height) offsetY = height - 1;

                                int sourceIndex = (offsetY * sourceStride) + (offsetX * bytesPerPixel);
                                b += sourcePtr[sourceIndex] * kernel[kernelY + kernelOffset, kernelX + kernelOffset];
                                g += sourcePtr[sourceIndex + 1] * kernel[kernelY + kernelOffset, kernelX + kernelOffset];
                                r += sourcePtr[sourceIndex + 2] * kernel[kernelY + kernelOffset, kernelX + kernelOffset];
                            }
                        }

                        int resultIndex = (y * resultData.Stride) + (x * bytesPerPixel);
                        // Each sum is clamped to 0..255 before the cast to byte, so negative sums
                        // become 0 and overshoot becomes 255.
                        resultPtr[resultIndex] = (byte)Math.Min(Math.Max(b, 0), 255);
                        resultPtr[resultIndex + 1] = (byte)Math.Min(Math.Max(g, 0), 255);
                        resultPtr[resultIndex + 2] = (byte)Math.Min(Math.Max(r, 0), 255);
                        resultPtr[resultIndex + 3] = sourcePtr[resultIndex + 3];
                    }
                }
            }

            sourceImage.UnlockBits(sourceData);
            resultImage.UnlockBits(resultData);

            return resultImage;
        }

        /// <summary>
        /// 通过阈值二值化图像
        /// </summary>
        /// <param name="original"></param>
        /// <param name="threshold"></param>
        /// <returns></returns>
        static Bitmap ConvertToBlackAndWhite(Bitmap original, int threshold)
        {
            Bitmap bwImage = new Bitmap(original.Width, original.Height);
            for (int x = 0; x < original.Width; x++)
            {
                for (int y = 0; y < original.Height; y++)
                {
                    Color pixel = original.GetPixel(x, y);
                    int gray = (int)(0.3 * pixel.R + 0.59 * pixel.G + 0.11 * pixel.B);
                    if (gray < threshold)
                    {
                        bwImage.SetPixel(x, y, Color.Black);
                    }
                    else
                    {
                        bwImage.SetPixel(x, y, Color.White);
                    }
                }
            }
            return bwImage;
        }

        /// <summary>
        /// Encodes the ImageSharp image to PNG in memory and decodes it with GDI+; null input
        /// returns null, which PrintImage then rejects.
        /// </summary>
        private static Bitmap Image32ConvertToBitmap(SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32> image32)
        {
            if (image32 == null)
            {
                return null;
            }
            Bitmap bm = null;
            using (MemoryStream ms = new MemoryStream())
            {
                image32.Save(ms, new SixLabors.ImageSharp.Formats.Png.PngEncoder());
                ms.Seek(0, SeekOrigin.Begin);
                using (Bitmap decoded = new Bitmap(ms))
                {
                    bm = new Bitmap(decoded);   //复制一份，不依赖已释放的流
                }
            }
            return bm;
        }

    }
}

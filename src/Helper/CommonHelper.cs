/*
 * Renders print jobs into lists of ImageSharp page images, with one entry point per printer
 * family, and picks the SDKPrintSet those entry points need. Each GetPrintImageListFor… method
 * walks paramter.PrintPages and creates a white bitmap sized from the settings or from the page.
 * It then sends every draw object, by its upper-cased Format, to the DrawBarCode, DrawQrCode,
 * DrawImage, DrawText, DrawLine or DrawRectangle helpers, rotates the page and, on most paths,
 * adds Repeat copies. The TP and LP paths can size a page from its text through HandleReturnStr
 * and GetTextOptions, and can print one page per spreadsheet row read by ReadFromExcelStream.
 * Every renderer scales coordinates by printSetting.DPI, so settings normally come from
 * GetPrintSetting first. The SP, TP2000 and MP5056 paths also append barcode markers to the shared
 * static imageExtends list.
 */
using ExcelDataReader;
using Vellevia.SharePrint.Services.Draw;
using Vellevia.SharePrint.Services.Model;
using Vellevia.SharePrint.Services.UsbDev;
using Vellevia.SharePrint.ShareModules;
using Vellevia.SharePrint.ShareModules.Helpers;
using Vellevia.SharePrint.ShareModules.Memory;
using Vellevia.SharePrint.ShareModules.Model;
using SixLabors.Fonts;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Vellevia.SharePrint.Services.Helper
{
    /// <summary>
    /// Apart from the static imageExtends list this class keeps no state between calls, and each
    /// renderer hands back freshly built images through its out parameters.
    /// </summary>
    public static class CommonHelper
    {
        /// <param name="paramter"></param>
        /// <param name="printSetting"></param>
        /// <param name="devicePath"></param>
        public static void GetPrintImageListForT5080(SDKSPParamter paramter, SDKPrintSet printSetting, out List<Image<Rgba32>> images, string devicePath = "")
        {

            // Renders one image per page at a fixed size of printSetting.Width by
            // printSetting.Height times DPI. For example, 50 by 30 at DPI 8 gives a 400 by 240
            // pixel page. After each page it adds Repeat−1 clones of that page.
            images = new List<Image<Rgba32>>();

            foreach (SDKPrintPage template in paramter.PrintPages)
            {
                // The cast truncates, so a Width of 50.9 at DPI 8 gives 407 pixels rather than
                // 407.2.
                int imageWidth = (int)(printSetting.Width * printSetting.DPI);
                int imageHeight = (int)(printSetting.Height * printSetting.DPI);
                Image<Rgba32> bitmap = new Image<Rgba32>(imageWidth, imageHeight);
                // A new Image<Rgba32> starts with every pixel at zero, which is transparent, so
                // the page is filled white before anything is drawn on it.
                bitmap.Mutate(x => x.Fill(Color.White));
                foreach (SDKPrintPageDrawObject drawObj in template.DrawObjects)
                {
                    // A LINE is drawn from its geometry alone, so it is the only format kept when
                    // Content is null or empty; every other object without content is skipped.
                    if (string.IsNullOrEmpty(drawObj.Content) && drawObj.Format.ToUpper() != "LINE")
                    {

                        continue;
                    }

                    // Each value is scaled by DPI and truncated on its own, so X 2.5 at DPI 8
                    // lands at pixel 20 and a Width of 0.1 becomes 0 pixels.
                    int startX = (int)((float)drawObj.X * printSetting.DPI);
                    int startY = (int)((float)drawObj.Y * printSetting.DPI);
                    int width = (int)((float)drawObj.Width * printSetting.DPI);
                    int height = (int)((float)drawObj.Height * printSetting.DPI);
                    RectangleF rect = new RectangleF(startX, startY, width, height);

                    // Barcode and QR images are rendered into their own canvas the size of the
                    // object, starting at 0,0, and are then merged into the page at rect.X,
                    // rect.Y.
                    RectangleF fillRect = new RectangleF(0, 0, rect.Width, rect.Height);
                    // Format is compared after ToUpper, so "ean_13" and "EAN_13" select the same
                    // branch; a format that matches none of the branches draws nothing.
                    if (drawObj.Format.ToUpper() == "EAN_13")
                    {
                        // FontSize must parse as a float in the current culture, otherwise
                        // float.Parse throws and the exception leaves this method; the parsed
                        // value is scaled by DPI like the geometry.
                        float size = float.Parse(drawObj.FontSize) * printSetting.DPI;
                        var img = DrawBarCode.DrawEAN13Image(drawObj.Content, size, fillRect);

                        // A null result from the barcode helper leaves that area blank instead of
                        // failing the page.
                        if (img != null)
                        {
                            ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                        }
                    }
                    else if (drawObj.Format.ToUpper() == "CODE_39")
                    {
                        float size = float.Parse(drawObj.FontSize) * printSetting.DPI;
                        var img = DrawBarCode.DrawEAN39Image(drawObj.Content, size, fillRect);
                        if (img != null)
                        {
                            ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                        }
                    }
                    else if (drawObj.Format.ToUpper() == "CODE_128")
                    {
                        float size = float.Parse(drawObj.FontSize) * printSetting.DPI;
                        var img = DrawBarCode.DrawEAN128Image(drawObj.Content, size, fillRect);
                        if (img != null)
                        {
                            ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                        }
                    }
                    else if (drawObj.Format.ToUpper() == "QRCODE")
                    {
                        // QR codes take no font size; only the target rectangle decides how big
                        // they are drawn.
                        var img = DrawQrCode.DrawQrCodeImage(drawObj.Content, fillRect);
                        if (img != null)
                        {
                            ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                        }
                    }
                    else if (drawObj.Format.ToUpper() == "IMAGE")
                    {

                        // Images, text, lines and rectangles are drawn straight onto the page and
                        // receive printSetting, unlike the barcode branches, which merge a
                        // separately built image.
                        DrawImage.DrawImageImage(bitmap, printSetting, drawObj, rect);
                    }
                    else if (drawObj.Format.ToUpper() == "TEXT")
                    {
                        DrawText.DrawTextImage(bitmap, printSetting, drawObj, rect);
                    }
                    else if (drawObj.Format.ToUpper() == "LINE")
                    {

                        DrawLine.DrawLineImage(bitmap, printSetting, drawObj, rect);
                    }
                    else if (drawObj.Format.ToUpper() == "RECTANGLE")
                    {
                        DrawRectangle.DrawRectangleImage(bitmap, printSetting, drawObj, rect);
                    }
                }

                // Device orientation is applied first and the page's own Rotate second, so the two
                // add up: Direction 2 (270) followed by Rotate 1 (90) leaves the page as drawn,
                // and any single quarter turn swaps the bitmap's width and height.
                if (printSetting.Direction == 1)//180°倒置
                {

                    bitmap.Mutate(x => x.Rotate(180));
                }
                else if (printSetting.Direction == 2)//打印机逆时针横向
                {
                    bitmap.Mutate(x => x.Rotate(270));
                }
                else if (printSetting.Direction == 3)//正方向横向
                {
                    bitmap.Mutate(x => x.Rotate(90));
                }


                // Rotate values 1, 2 and 3 turn the page by 90, 180 and 270 degrees; 0 or any
                // other value leaves it as drawn.
                if (template.Rotate == 1)
                {
                    bitmap.Mutate(x => x.Rotate(90));
                }
                else if (template.Rotate == 2)
                {
                    bitmap.Mutate(x => x.Rotate(180));
                }
                else if (template.Rotate == 3)
                {
                    bitmap.Mutate(x => x.Rotate(270));
                }

                // A copy of the finished page is written under ProgramDataPath with the name
                // "original" before the page joins the list.
                ImageHelper.SaveBMP(ShareMemery.ProgramDataPath, "original", bitmap);
                images.Add(bitmap);
                // Repeat 3 gives the page plus two clones, three images in all; Repeat 0 or 1
                // gives only the page. Each clone is a separate image with its own pixels.
                if (template.Repeat > 1)
                {
                    for (int i = 1; i < template.Repeat; i++)
                    {
                        var newImg = bitmap.Clone();
                        images.Add(newImg);
                    }
                }
            }
        }
        /// <summary>
        /// 文本标签打印
        /// </summary>
        /// <param name="paramter"></param>
        /// <param name="printSetting"></param>
        /// <param name="images"></param>
        /// <param name="devicePath"></param>
        public static void GetPrintImageListForSP(SDKSPParamter paramter, SDKPrintSet printSetting, out List<Image<Rgba32>> images, out List<float> pageLengths, string devicePath = "")
        {
            // Renders one image per page sized MaterialWidthmm by MaterialHeightmm times DPI and
            // records MaterialWidthmm as the length of every page, so images and pageLengths grow
            // together and stay index-aligned. This path draws no lines or rectangles and makes no
            // Repeat copies. Only Rotate 3 turns a page.
            images = new List<Image<Rgba32>>();
            pageLengths = new List<float>();

            foreach (SDKPrintPage template in paramter.PrintPages)
            {
                Image<Rgba32> bitmap = new Image<Rgba32>((int)(printSetting.MaterialWidthmm * printSetting.DPI), (int)(printSetting.MaterialHeightmm * printSetting.DPI));
                bitmap.Mutate(x => x.Fill(Color.White));
                // Set when a barcode or QR code is placed, so that after drawing the page can be
                // recorded in imageExtends.
                bool isBarCode = false;
                foreach (SDKPrintPageDrawObject drawObj in template.DrawObjects)
                {
                    // Every object with empty content is skipped here, LINE included, since this
                    // path has no LINE branch.
                    if (string.IsNullOrEmpty(drawObj.Content))
                    {

                        continue;
                    }
                    // An object at 0 on an axis is moved one unit inward before scaling. With DPI
                    // 8, X 0 becomes pixel 8, and X 1 also becomes pixel 8, so the two land on the
                    // same spot.
                    int addx = 0;
                    int addy = 0;
                    if (drawObj.X == 0)
                    {
                        addx = 1;
                    }
                    if (drawObj.Y == 0)
                    {
                        addy = 1;
                    }
                    // Coordinates stay as floats here and are truncated only when a barcode image
                    // is merged at (int)rect.X and (int)rect.Y.
                    RectangleF rect = new RectangleF((float)(drawObj.X + addx) * printSetting.DPI, (float)(drawObj.Y + addy) * printSetting.DPI, (float)drawObj.Width * printSetting.DPI, (float)drawObj.Height * printSetting.DPI);
                    RectangleF fillRect = new RectangleF(0, 0, rect.Width, rect.Height);
                    if (drawObj.Format.ToUpper() == "EAN_13")
                    {
                        float size = float.Parse(drawObj.FontSize) * printSetting.DPI;
                        var img = DrawBarCode.DrawEAN13Image(drawObj.Content, size, fillRect);

                        if (img != null)
                        {
                            ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                        }
                        isBarCode = true;
                    }

                    else if (drawObj.Format.ToUpper() == "CODE_39")
                    {
                        float size = float.Parse(drawObj.FontSize) * printSetting.DPI;
                        var img = DrawBarCode.DrawEAN39Image(drawObj.Content, size, fillRect);
                        if (img != null)
                        {
                            ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                        }
                        isBarCode = true;
                    }
                    else if (drawObj.Format.ToUpper() == "CODE_128")
                    {
                        float size = float.Parse(drawObj.FontSize) * printSetting.DPI;
                        var img = DrawBarCode.DrawEAN128Image(drawObj.Content, size, fillRect);
                        if (img != null)
                        {
                            ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                        }
                        isBarCode = true;
                    }
                    else if (drawObj.Format.ToUpper() == "QRCODE")
                    {
                        var img = DrawQrCode.DrawQrCodeImage(drawObj.Content, fillRect);
                        if (img != null)
                        {
                            ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                        }
                        isBarCode = true;
                    }
                    else if (drawObj.Format.ToUpper() == "IMAGE")
                    {

                        DrawImage.DrawImageImage(bitmap, printSetting, drawObj, rect);
                    }
                    else if (drawObj.Format.ToUpper() == "TEXT")
                    {
                        DrawText.DrawTextImage(bitmap, printSetting, drawObj, rect);
                    }
                }
                // Only Rotate 3 is honoured on this path, as a half turn; Direction and the other
                // Rotate values are not applied.
                if (template.Rotate == 3)//180°倒置
                {

                    bitmap.Mutate(x => x.Rotate(180));
                }
                ImageHelper.SaveBMP(ShareMemery.ProgramDataPath, "original", bitmap);
                
                // The marker goes into the static imageExtends list and is tied to this page by
                // bitmap.GetHashCode(). The list grows across calls, because nothing in this class
                // removes entries.
                if (isBarCode)
                {
                    var imgExt = new ImageExtend();
                    imgExt.HasBarCode = isBarCode;
                    imgExt.ImageHashCode = bitmap.GetHashCode();
                    imageExtends.Add(imgExt);
                }

                images.Add(bitmap);
                // The material width, not a measured length, is recorded for every page on this
                // path.
                pageLengths.Add(printSetting.MaterialWidthmm);
            }
        }
        /// <summary>
        /// tp打印
        /// </summary>
        /// <param name="paramter"></param>
        /// <param name="printSetting"></param>
        /// <param name="images"></param>
        /// <param name="pageLengths"></param>
        /// <param name="devicePath"></param>
        public static void GetPrintImageListForTP(SDKSPParamter paramter, SDKPrintSet printSetting, out List<Image<Rgba32>> images, out List<float> pageLengths, string devicePath = "")
        {
            // Builds TP pages whose width comes from the page itself and whose height is the fixed
            // printSetting.PrintHeightdot in pixels. When template.Width is 0, the width is
            // measured from the page's text. A page can expand into one image per spreadsheet row,
            // each followed by Repeat−1 clones. pageLengths gets template.Width for every image
            // added. The template and its draw objects are changed in place: the computed width,
            // the default FontSize and the spreadsheet cell values are written back to them.
            images = new List<Image<Rgba32>>();
            pageLengths = new List<float>();
            // copies multiplies the measured text width in the auto-width formula below.
            float copies = 1;
            float scale = 1;
            // Barcode and text sizing on this path multiplies FontSize by this fixed factor rather
            // than by printSetting.DPI.
            float xScale = 11.8f;
            // With no device path the method returns both lists empty.
            if (string.IsNullOrEmpty(devicePath))
            {
                return;
            }
            // Null parameters or an empty page list also leave both lists empty.
            if (paramter != null && printSetting != null && paramter.PrintPages !=null && paramter.PrintPages.Count > 0)
            {
                foreach (SDKPrintPage template in paramter.PrintPages)
                {
                    // scale is reset for each page so the previous page's value is not carried
                    // over.
                    scale = 1;
                    //根据内容计算打印设置的宽度及倍数
                    if (template.Width == 0)
                    {
                        // Auto width is computed only for a page that holds exactly one TEXT
                        // object; any other page with width 0 is skipped and produces no image.
                        if (template.DrawObjects.Count != 1 || template.DrawObjects[0].Format.ToUpper() != "TEXT")
                        {
                            continue;
                        }

                        if (template.Width == 0)
                        {
                            // A FontSize below about 1.36 gives a size under 16, and the page is
                            // skipped.
                            float size = float.Parse(template.DrawObjects[0].FontSize) * xScale;
                            if (size < 16)
                            {

                                continue;
                            }
                            // Lines are padded for their alignment before measuring, so the
                            // measured width includes the added spaces.
                            string content = HandleReturnStr(template.DrawObjects[0].Content, template.DrawObjects[0].Align);

                            TextOptions textOptions = GetTextOptions(template, size);
                            // The measurement runs at the printer's DPI so that both bounds below
                            // are in the same units.
                            textOptions.Dpi = printSetting.DPI;
                            var rect = TextMeasurer.MeasureBounds(content, textOptions);
                            // One glyph is measured as a unit; the ratio of the content width to
                            // it counts how many such glyphs the text spans.
                            var singleRect = TextMeasurer.MeasureBounds("硕", textOptions);
                            //倍宽设为copies
                            int printWidth = (int)(size * copies * rect.Width / singleRect.Width);
                            // Worked example: FontSize 5 gives size 59, and text four glyphs wide
                            // gives printWidth (int)(59 × 1 × 4) = 236. At DPI 8 with X 2 the
                            // width is then (int)(29.5 + 4 + 2) = 35. The X margin is counted on
                            // both sides, plus 2 more units.
                            template.Width = (int)(printWidth / printSetting.DPI + (float)template.DrawObjects[0].X * 2 + 2);

                        }

                    }//导入收集的文字时触发
                    else
                    {

                        // An explicit page width is copied into the first object when that object
                        // has none; this branch expects the page to hold at least one draw object.
                        if (template.DrawObjects[0].Width == 0)
                        {
                            template.DrawObjects[0].Width = template.Width;
                        }

                        // A FontSize of 0 is replaced by "5" on the object itself, so the drawing
                        // below uses that size.
                        if (float.Parse(template.DrawObjects[0].FontSize) == 0)
                        {

                            template.DrawObjects[0].FontSize = "5";

                            float size = float.Parse(template.DrawObjects[0].FontSize) * xScale;

                            string content = HandleReturnStr(template.DrawObjects[0].Content, template.DrawObjects[0].Align);

                            TextOptions textOptions = GetTextOptions(template, size);

                            var rect = TextMeasurer.MeasureBounds(content, textOptions);
                            // scale is the largest factor, capped at 1, that fits the measured
                            // text into the object's box. For a box 40 by 10 at DPI 8 (320 by 80
                            // pixels) and text 400 by 60 pixels, width gives 0.8, height gives
                            // 1.33, and the result is 0.8.
                            scale = (float)template.DrawObjects[0].Width * printSetting.DPI / rect.Width;
                            scale = Math.Min((float)template.DrawObjects[0].Height * printSetting.DPI / rect.Height, scale);
                            scale = Math.Min(scale, 1);

                        }

                    }
                    // rows stays 1 unless a spreadsheet is read, so a page without data prints
                    // once.
                    int rows = 1;
                    string _filePath = template.ExcelFilePath;
                    DataTable dataTable = null;
                    if (!string.IsNullOrEmpty(_filePath))
                    {
                        if (System.IO.File.Exists(_filePath))
                        {
                            // The spreadsheet is opened only when some draw object is bound to a
                            // column through a ColumnIndex above -1.
                            if (template.DrawObjects.Exists(o => o.ColumnIndex > -1))
                            {
                                // FileShare.ReadWrite lets the file be read while another program
                                // still has it open for writing.
                                using var stream = System.IO.File.Open(_filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                                IExcelDataReader excelReader = null;
                                var type = System.IO.Path.GetExtension(_filePath);
                                // The reader is chosen by file extension, compared in lower case.
                                // Any other extension leaves excelReader null; ReadFromExcelStream
                                // then returns an empty DataSet, and rows stays 1.
                                switch (type.ToLower())
                                {
                                    case ".xls":
                                        excelReader = ExcelReaderFactory.CreateBinaryReader(stream);
                                        break;
                                    case ".xlsm":
                                    case ".xlsx":
                                        excelReader = ExcelReaderFactory.CreateOpenXmlReader(stream);
                                        break;
                                    case ".et":
                                        excelReader = ExcelReaderFactory.CreateReader(stream);
                                        break;
                                    case ".csv":
                                    case ".txt":
                                        excelReader = ExcelReaderFactory.CreateCsvReader(stream);
                                        break;
                                    default:
                                        break;
                                }

                                var ds = ReadFromExcelStream(excelReader);
                                excelReader?.Dispose();
                                if (ds != null && ds.Tables.Count > 0)
                                {
                                    dataTable = ds.Tables[0];
                                    // Only the first table is used, and a table with no data rows
                                    // still yields one page.
                                    rows = Math.Max(1, dataTable.Rows.Count);
                                }
                            }
                        }
                    }
                    for (int i = 0; i < rows; i++)
                    {
                        // Width is the page's own Width times DPI, while PrintHeightdot is used as
                        // a pixel count without scaling.
                        Image<Rgba32> bitmap = new Image<Rgba32>((int)(template.Width * printSetting.DPI), printSetting.PrintHeightdot);
                        bitmap.Mutate(x => x.Fill(Color.White));

                        foreach (SDKPrintPageDrawObject drawObj in template.DrawObjects)
                        {
                            string content = drawObj.Content;
                            if (dataTable != null)
                            {
                                // Table row i supplies the content of the bound objects on page i.
                                // The header row is not part of the table, so page 0 uses the
                                // first data row.
                                if (dataTable.Rows.Count > i && dataTable.Columns.Count > drawObj.ColumnIndex && drawObj.ColumnIndex > -1)
                                {
                                    content = dataTable.Rows[i][drawObj.ColumnIndex].ToString();
                                    // The cell value is written back to the draw object, so after
                                    // the method returns the object holds the value from the last
                                    // row drawn.
                                    drawObj.Content = content;
                                }
                            }
                            // An empty cell or empty content skips the object for this row only.
                            if (string.IsNullOrEmpty(drawObj.Content))
                            {
                                continue;
                            }
                            int addx = 0;
                            int addy = 0;
                            if (drawObj.X == 0)
                            {
                                addx = 1;
                            }
                            if (drawObj.Y == 0)
                            {
                                addy = 1;
                            }
                            RectangleF rect = new RectangleF((float)(drawObj.X + addx) * printSetting.DPI, (float)(drawObj.Y + addy) * printSetting.DPI, (float)drawObj.Width * printSetting.DPI, (float)drawObj.Height * printSetting.DPI);
                            RectangleF fillRect = new RectangleF(0, 0, rect.Width, rect.Height);
                            if (drawObj.Format.ToUpper() == "EAN_13")
                            {
                                // Because the size uses the fixed xScale factor, the same FontSize
                                // gives the same barcode size whatever DPI is set.
                                float size = float.Parse(drawObj.FontSize) * xScale;
                                var img = DrawBarCode.DrawEAN13Image(drawObj.Content, size, fillRect);

                                if (img != null)
                                {
                                    ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                                }
                            }

                            else if (drawObj.Format.ToUpper() == "CODE_39")
                            {
                                float size = float.Parse(drawObj.FontSize) * xScale;
                                var img = DrawBarCode.DrawEAN39Image(drawObj.Content, size, fillRect);
                                if (img != null)
                                {
                                    ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                                }
                            }
                            else if (drawObj.Format.ToUpper() == "CODE_128")
                            {
                                float size = float.Parse(drawObj.FontSize) * xScale;
                                var img = DrawBarCode.DrawEAN128Image(drawObj.Content, size, fillRect);
                                if (img != null)
                                {
                                    ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                                }
                            }
                            else if (drawObj.Format.ToUpper() == "QRCODE")
                            {
                                var img = DrawQrCode.DrawQrCodeImage(drawObj.Content, fillRect);
                                if (img != null)
                                {
                                    ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                                }
                            }
                            else if (drawObj.Format.ToUpper() == "IMAGE")
                            {

                                DrawImage.DrawImageImage(bitmap, printSetting, drawObj, rect);
                            }
                            else if (drawObj.Format.ToUpper() == "TEXT")
                            {
                                // TP text is drawn through DrawTextImageForTp rather than
                                // DrawTextImage.
                                DrawText.DrawTextImageForTp(bitmap, printSetting, drawObj, rect);
                            }


                        }

                        // As on the SP path, only Rotate 3 turns the page, here as a half turn.
                        if (template.Rotate == 3)//180°倒置
                        {

                            bitmap.Mutate(x => x.Rotate(180));
                        }

                        ImageHelper.SaveBMP(ShareMemery.ProgramDataPath, "original", bitmap);
                        images.Add(bitmap);
                        // Every image added, clones included, gets the page width as its length,
                        // which keeps pageLengths index-aligned with images.
                        pageLengths.Add(template.Width);
                        if (template.Repeat > 1)
                        {
                            for (int j = 1; j < template.Repeat; j++)
                            {
                                var newImg = bitmap.Clone();
                                images.Add(newImg);
                                pageLengths.Add(template.Width);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// tp2000打印
        /// </summary>
        /// <param name="paramter"></param>
        /// <param name="printSetting"></param>
        /// <param name="images"></param>
        /// <param name="devicePath"></param>
        public static void GetPrintImageListForTP2000(SDKSPParamter paramter, SDKPrintSet printSetting, out List<Image<Rgba32>> images,  string devicePath = "")
        {

            // Renders TP2000 pages with the same steps as the SP path: size MaterialWidthmm by
            // MaterialHeightmm times DPI, the same one-unit inset at 0, only Rotate 3 turning the
            // page, and the same barcode markers. It returns no page lengths and makes no Repeat
            // copies.
            images = new List<Image<Rgba32>>();


            foreach (SDKPrintPage template in paramter.PrintPages)
            {
                Image<Rgba32> bitmap = new Image<Rgba32>((int)(printSetting.MaterialWidthmm * printSetting.DPI), (int)(printSetting.MaterialHeightmm * printSetting.DPI));
                bitmap.Mutate(x => x.Fill(Color.White));
                bool isBarCode = false;
                foreach (SDKPrintPageDrawObject drawObj in template.DrawObjects)
                {
                    if (string.IsNullOrEmpty(drawObj.Content))
                    {

                        continue;
                    }

                    // An object at 0 is moved one unit inward, exactly as on the SP path.
                    int addx = 0;
                    int addy = 0;
                    if (drawObj.X == 0)
                    {
                        addx = 1;
                    }
                    if (drawObj.Y == 0)
                    {
                        addy = 1;
                    }
                    RectangleF rect = new RectangleF((float)(drawObj.X + addx) * printSetting.DPI, (float)(drawObj.Y + addy) * printSetting.DPI, (float)drawObj.Width * printSetting.DPI, (float)drawObj.Height * printSetting.DPI);
                    RectangleF fillRect = new RectangleF(0, 0, rect.Width, rect.Height);
                    if (drawObj.Format.ToUpper() == "EAN_13")
                    {
                        // The barcode font size is scaled by DPI here, not by the fixed factor the
                        // TP and LP paths use.
                        float size = float.Parse(drawObj.FontSize) * printSetting.DPI;
                        var img = DrawBarCode.DrawEAN13Image(drawObj.Content, size, fillRect);

                        if (img != null)
                        {
                            ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                        }
                        isBarCode = true;
                    }
                    else if (drawObj.Format.ToUpper() == "CODE_39")
                    {
                        float size = float.Parse(drawObj.FontSize) * printSetting.DPI;
                        var img = DrawBarCode.DrawEAN39Image(drawObj.Content, size, fillRect);
                        if (img != null)
                        {
                            ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                        }

                        isBarCode = true;
                    }
                    else if (drawObj.Format.ToUpper() == "CODE_128")
                    {
                        float size = float.Parse(drawObj.FontSize) * printSetting.DPI;
                        var img = DrawBarCode.DrawEAN128Image(drawObj.Content, size, fillRect);
                        if (img != null)
                        {
                            ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                        }
                        isBarCode = true;
                    }
                    else if (drawObj.Format.ToUpper() == "QRCODE")
                    {
                        var img = DrawQrCode.DrawQrCodeImage(drawObj.Content, fillRect);
                        if (img != null)
                        {
                            ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                        }
                        isBarCode = true;
                    }
                    else if (drawObj.Format.ToUpper() == "IMAGE")
                    {

                        DrawImage.DrawImageImage(bitmap, printSetting, drawObj, rect);
                    }
                    else if (drawObj.Format.ToUpper() == "TEXT")
                    {
                        DrawText.DrawTextImage(bitmap, printSetting, drawObj, rect);
                    }

                }
                // Only Rotate 3 is applied; Direction is not read on this path.
                if (template.Rotate == 3)//180°倒置
                {

                    bitmap.Mutate(x => x.Rotate(180));
                }
                ImageHelper.SaveBMP(ShareMemery.ProgramDataPath, "original", bitmap);
                
                // Pages holding a barcode or QR code are recorded in the shared imageExtends list
                // through their hash code.
                if (isBarCode)
                {
                    var imgExt = new ImageExtend();
                    imgExt.HasBarCode = isBarCode;
                    imgExt.ImageHashCode = bitmap.GetHashCode();
                    imageExtends.Add(imgExt);
                }

                images.Add(bitmap);

            }
        }
        /// <summary>
        /// 获取打印设置
        /// </summary>
        /// <param name="paramter"></param>
        /// <param name="devicePath"></param>
        /// <returns></returns>
        public static SDKPrintSet GetPrintSetting(SDKSPParamter paramter, string devicePath = "")
        {
            // Settings sent with the job are used as they are. Only when they are missing is a
            // config file read, chosen by the device type reported for devicePath.
            SDKPrintSet? printSetting = paramter.PrintSet;

            if (printSetting == null)
            {
                // T50PRO and T80S share the T50 configuration file and differ only in the
                // MaxDotValue set after reading it.
                if (HidUsbCtrlFunc.IsT50PRO(HidUsbCtrlFunc.GetDevType(devicePath)) || HidUsbCtrlFunc.IsT80S(HidUsbCtrlFunc.GetDevType(devicePath)))
                {
                    ConfigHelper.ReadConfig<SDKPrintSet>(ShareMemery.ConfigFilePath_T50, out printSetting);//从T50配置文件读取
                    if (HidUsbCtrlFunc.IsT50PRO(HidUsbCtrlFunc.GetDevType(devicePath)))
                    {
                        printSetting.MaxDotValue = 384;//RT和T50pro 最大打印范围384
                    }
                    else if (HidUsbCtrlFunc.IsT80S(HidUsbCtrlFunc.GetDevType(devicePath)))
                    {
                        printSetting.MaxDotValue = 576;//T80s 最大打印范围576
                    }
                }
                else if (HidUsbCtrlFunc.IsSP(HidUsbCtrlFunc.GetDevType(devicePath)))
                {
                    ConfigHelper.ReadConfig<SDKPrintSet>(ShareMemery.ConfigFilePath_SP, out printSetting);//从SP配置文件读取
                }
                else if (HidUsbCtrlFunc.IsTP(HidUsbCtrlFunc.GetDevType(devicePath)) || OEMUsbCtrlFunc.IsTP2000(OEMUsbCtrlFunc.GetDevType(devicePath)))
                {
                }
                else if (HidUsbCtrlFunc.IsLP(HidUsbCtrlFunc.GetDevType(devicePath)))
                {
                    ConfigHelper.ReadConfig<SDKPrintSet>(ShareMemery.ConfigFilePath_LP, out printSetting);//从LP配置文件读取
                }
                else if (OEMUsbCtrlFunc.IsMP5056(OEMUsbCtrlFunc.GetDevType(devicePath)))
                {

                }
            }


            // TP, TP2000, MP5056 and unrecognised devices read no file, so they fall back to a
            // default SDKPrintSet here.
            if (printSetting == null)
            {
                printSetting = new SDKPrintSet();
            }

            // These overrides run whatever the source of the settings. MaxDotValue for T50PRO and
            // T80S, and both MaxDotValue and DPI for MP5056, replace any values sent with the job.
            if (HidUsbCtrlFunc.IsT50PRO(HidUsbCtrlFunc.GetDevType(devicePath)) || HidUsbCtrlFunc.IsT80S(HidUsbCtrlFunc.GetDevType(devicePath)))
            {
                if (HidUsbCtrlFunc.IsT50PRO(HidUsbCtrlFunc.GetDevType(devicePath)))
                {
                    printSetting.MaxDotValue = 384;//RT和T50pro 最大打印范围384
                }
                else if (HidUsbCtrlFunc.IsT80S(HidUsbCtrlFunc.GetDevType(devicePath)))
                {
                    printSetting.MaxDotValue = 576;//T80s 最大打印范围576
                }
            }
            else if (OEMUsbCtrlFunc.IsMP5056(OEMUsbCtrlFunc.GetDevType(devicePath)))
            {
                // Every MP5056 variant except IsMP50_DPI_300 gets MaxDotValue 384 and DPI 8; the
                // DPI_300 variant gets 576 and 11.8.
                if (OEMUsbCtrlFunc.IsMP50_DPI_200(OEMUsbCtrlFunc.GetDevType(devicePath)))
                {
                    printSetting.MaxDotValue = 384;
                    printSetting.DPI = 8;
                }
                else if (OEMUsbCtrlFunc.IsMP50_DPI_300(OEMUsbCtrlFunc.GetDevType(devicePath)))
                {
                    printSetting.MaxDotValue = 576;
                    printSetting.DPI=11.8f;
                }
                else
                {
                    printSetting.MaxDotValue = 384;
                    printSetting.DPI = 8;
                }
            }

            // The result is never null, because a default object is created when neither the job
            // nor a config file supplied one.
            return printSetting;
        }
        /// <summary>
        /// 打印多行文字换行手动处理内容左右居中补齐空格
        /// </summary>
        /// <param name="str"></param>
        /// <param name="align">0:左 1:中 2:右</param>
        /// <returns></returns>
        public static string HandleReturnStr(string str, int align = 1)
        {
            // Pads each line of multi-line text with leading spaces so the lines line up centred
            // or right-aligned when drawn as one block. Single-line text and align 0 come back
            // unchanged, and no trailing spaces are ever added.
            if (!str.Contains('\n') || align == 0)
            {
                return str;
            }
            // CRLF is folded to LF first so that a carriage return is neither counted in a line's
            // width nor left at the end of a line.
            str = str.Replace("\r\n", "\n");
            string[] strs = str.Split('\n');


            // Widths are byte counts in code page 936, where a double-byte character counts as
            // wide as two ASCII characters.
            int max = strs.Max(x => System.Text.Encoding.GetEncoding(936).GetByteCount(x));
            for (int i = 0; i < strs.Length; i++)
            {
                int currentCount = System.Text.Encoding.GetEncoding(936).GetByteCount(strs[i]);
                if (max > currentCount)
                {
                    string space = System.Text.Encoding.GetEncoding(936).GetString(new byte[] { 32 });
                    //居中
                    if (align == 1)
                    {
                        // Centring adds half the gap, rounded up. For the lines "abcdef" and "ab"
                        // the gap is 4, and "ab" gets (4 + 1) / 2 = 2 spaces; a gap of 3 also
                        // gives 2.
                        int startCount = (max - currentCount + 1) / 2;
                        for (int j = 0; j < startCount; j++)
                        {
                            strs[i] = space + strs[i];
                        }
                    }
                    else if (align == 2)//右对齐
                    {

                        // Right alignment adds the whole gap, 4 spaces in that example. An align
                        // value other than 0, 1 or 2 leaves the lines unpadded but still rejoins
                        // them with LF.
                        int startCount = (max - currentCount);
                        for (int j = 0; j < startCount; j++)
                        {
                            strs[i] = space + strs[i];
                        }
                    }

                }

            }

            return string.Join("\n", strs);
        }

        /// <summary>
        /// 获取画文字所需的设置对象
        /// </summary>
        /// <param name="template"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private static TextOptions? GetTextOptions(SDKPrintPage template, float size)
        {
            // Builds text options from the first draw object's FontName and FontStyle at the given
            // size. It prefers an installed family whose name matches case-insensitively,
            // otherwise it uses the family from FontHelper.GetFontFamilie. It returns null only
            // when no Font was created. FontStyle is cast straight to the library's enum, so the
            // stored integer must follow that numbering.
            TextOptions? textOptions = null;
            string fontName = "";
            Font? renderFont = null;
            var fontColl = SystemFonts.Collection;
            if (fontColl != null)//已安装字体
            {
                // The first installed family whose name matches wins, and the name passed to
                // CreateFont is taken from the draw object.
                foreach (var fam in fontColl.Families)
                {
                    if (fam.Name.ToLower() == template.DrawObjects[0].FontName.ToLower())
                    {
                        fontName = template.DrawObjects[0].FontName;
                        renderFont = SystemFonts.CreateFont(fontName, size, (FontStyle)template.DrawObjects[0].FontStyle);
                        break;
                    }
                }


                // An empty fontName after the scan means no installed family matched, so the
                // built-in family is used instead.
                if (string.IsNullOrWhiteSpace(fontName))//找系统字体还找不到按内嵌字体处理
                {
                    var fontFam = FontHelper.GetFontFamilie();
                    renderFont = new Font(fontFam, size, (FontStyle)template.DrawObjects[0].FontStyle);
                }

                if (renderFont != null)
                {

                    textOptions = new TextOptions(renderFont);
                }

            }
            //未映射到系统字体 字体设置画图及标签制作会卡死
            if (renderFont == null)
            {
                return null;
            }

            return textOptions;

        }

        /// <summary>
        /// Copies the first sheet of an ExcelDataReader into a DataSet, using its first row as
        /// column names and stopping at the first fully blank row. At most 10 columns and 999 data
        /// rows are kept. Any exception is logged and only completed tables are returned. A
        /// sheet that fails partway, or a null reader, gives the caller an empty DataSet.
        /// </summary>
        public static DataSet ReadFromExcelStream(IExcelDataReader excelReader)
        {

            DataSet result = new DataSet();
            try
            {
                int rows = 1000, columns = 10, sheets = 1;
                // A reader reporting no rows, no columns or no result sets gives an empty DataSet.
                if (excelReader.RowCount > 0 && excelReader.FieldCount > 0 && excelReader.ResultsCount > 0)
                {
                    for (int k = 0; k < excelReader.ResultsCount && k < sheets; k++)
                    {
                        DataTable dt = new DataTable();
                        // The first Read places the reader on the header row, which supplies the
                        // column names.
                        if (excelReader.Read())
                        {
                            dt.TableName = excelReader.Name;
                            List<String> columnNames = new List<string>();
                            for (int j = 0; j < excelReader.FieldCount && j < columns; j++)
                            {
                                Object cellValue = excelReader.GetValue(j);
                                // A blank header cell is named "F" so that every column still gets
                                // a name.
                                if (cellValue == null || string.IsNullOrEmpty(cellValue.ToString()))
                                {
                                    cellValue = "F";
                                }
                                cellValue = cellValue.ToString().Trim();
                                var s = cellValue.ToString();
                                // Duplicate names get a numeric suffix found by scanning the
                                // existing names. With "A" and "A1" already present, a new "A"
                                // becomes "A1" on the first pass and "A2" on the second. A "行号"
                                // header that is not the first column gets a suffix the same way.
                                for (int k1 = 0; k1 < columnNames.Count; k1++)
                                {
                                    if (columnNames.Exists(x => x.Equals(cellValue.ToString())) || cellValue.Equals("行号"))
                                    {
                                        cellValue = s + (k1 + 1).ToString();
                                    }
                                }
                                // A "行号" header in the first column becomes "行号0".
                                if (columnNames.Count == 0 && cellValue.Equals("行号"))
                                {
                                    cellValue = "行号0";
                                }

                                columnNames.Add(cellValue.ToString());
                                dt.Columns.Add(cellValue.ToString());
                            }
                            var rw = dt.NewRow();
                            for (int i1 = 0; i1 < columnNames.Count; i1++)
                            {
                                rw[i1] = columnNames[i1];
                            }
                            // The loop counts from 1 because the header has already been read, and
                            // the limit of 1000 caps it at 999 data rows.
                            for (int i = 1; i < excelReader.RowCount && i < rows; i++)
                            {
                                if (excelReader.Read())
                                {
                                    List<String> list = new List<string>();
                                    for (int j = 0; j < columnNames.Count; j++)
                                    {
                                        Object cellValue = excelReader.GetValue(j);
                                        list.Add(cellValue == null ? "" : cellValue.ToString());
                                    }

                                    // Joining with commas and then removing every comma leaves an
                                    // empty string when all cells are empty. That row ends the
                                    // sheet, so rows after a blank row are never read.
                                    if (string.IsNullOrEmpty((string.Join(",", list.ToArray())).Replace(",", "")))
                                    {
                                        break;
                                    }
                                    rw = dt.NewRow();
                                    for (int j = 0; j < columnNames.Count; j++)
                                    {
                                        rw[j] = list[j];
                                    }

                                    // Each data row keeps only as many cells as there are header
                                    // columns; extra cells on the right are dropped.
                                    dt.Rows.Add(rw);
                                }
                            }
                            result.Tables.Add(dt);
                        }
                        // With sheets fixed at 1 the loop runs once whether or not NextResult
                        // finds another sheet.
                        if (!excelReader.NextResult())
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Follows the same flow as the TP path, including auto width, spreadsheet rows, Rotate 3
        /// and Repeat clones. It differs in drawing text with DrawTextImage and saving each
        /// finished page as print.png under ProgramDataPath.
        /// </summary>
        internal static void GetPrintImageListForLP(SDKSPParamter paramter, SDKPrintSet printSetting, out List<Image<Rgba32>> images, out List<float> pageLengths, string devicePath)
        {
            images = new List<Image<Rgba32>>();
            pageLengths = new List<float>();
            float copies = 1;
            float scale = 1;
            float xScale = 11.8f;
            if (string.IsNullOrEmpty(devicePath))
            {
                return;
            }
            if (paramter != null && printSetting != null && paramter.PrintPages != null && paramter.PrintPages.Count > 0)
            {
                // Pages are processed in order, and the templates are changed in place exactly as
                // on the TP path.
                foreach (SDKPrintPage template in paramter.PrintPages)
                {
                    scale = 1;
                    //根据内容计算打印设置的宽度及倍数
                    if (template.Width == 0)
                    {
                        if (template.DrawObjects.Count != 1 || template.DrawObjects[0].Format.ToUpper() != "TEXT")
                        {
                            continue;
                        }

                        if (template.Width == 0)
                        {
                            // As on the TP path, a FontSize that gives a size under 16 skips the
                            // page, and only a single TEXT object can size a page.
                            float size = float.Parse(template.DrawObjects[0].FontSize) * xScale;
                            if (size < 16)
                            {

                                continue;
                            }
                            string content = HandleReturnStr(template.DrawObjects[0].Content, template.DrawObjects[0].Align);

                            TextOptions textOptions = GetTextOptions(template, size);
                            textOptions.Dpi = printSetting.DPI;
                            var rect = TextMeasurer.MeasureBounds(content, textOptions);
                            var singleRect = TextMeasurer.MeasureBounds("硕", textOptions);
                            //倍宽设为copies
                            int printWidth = (int)(size * copies * rect.Width / singleRect.Width);
                            // The width rule matches the TP path: measured text width over DPI,
                            // plus the X margin on both sides, plus 2 units.
                            template.Width = (int)(printWidth / printSetting.DPI + (float)template.DrawObjects[0].X * 2 + 2);

                        }

                    }//导入收集的文字时触发
                    else
                    {

                        if (template.DrawObjects[0].Width == 0)
                        {
                            template.DrawObjects[0].Width = template.Width;
                        }

                        // A FontSize of 0 is replaced by "5" on the object, and scale is fitted to
                        // the box as on the TP path.
                        if (float.Parse(template.DrawObjects[0].FontSize) == 0)
                        {

                            template.DrawObjects[0].FontSize = "5";

                            float size = float.Parse(template.DrawObjects[0].FontSize) * xScale;

                            string content = HandleReturnStr(template.DrawObjects[0].Content, template.DrawObjects[0].Align);

                            TextOptions textOptions = GetTextOptions(template, size);

                            var rect = TextMeasurer.MeasureBounds(content, textOptions);
                            scale = (float)template.DrawObjects[0].Width * printSetting.DPI / rect.Width;
                            scale = Math.Min((float)template.DrawObjects[0].Height * printSetting.DPI / rect.Height, scale);
                            scale = Math.Min(scale, 1);

                        }

                    }
                    int rows = 1;
                    string _filePath = template.ExcelFilePath;
                    DataTable? dataTable = null;
                    if (!string.IsNullOrEmpty(_filePath))
                    {
                        if (System.IO.File.Exists(_filePath))
                        {
                            if (template.DrawObjects.Exists(o => o.ColumnIndex > -1))
                            {
                                using var stream = System.IO.File.Open(_filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                                IExcelDataReader? excelReader = null;
                                var type = System.IO.Path.GetExtension(_filePath);
                                switch (type.ToLower())
                                {
                                    case ".xls":
                                        excelReader = ExcelReaderFactory.CreateBinaryReader(stream);
                                        break;
                                    case ".xlsm":
                                    case ".xlsx":
                                        excelReader = ExcelReaderFactory.CreateOpenXmlReader(stream);
                                        break;
                                    case ".et":
                                        excelReader = ExcelReaderFactory.CreateReader(stream);
                                        break;
                                    case ".csv":
                                    case ".txt":
                                        excelReader = ExcelReaderFactory.CreateCsvReader(stream);
                                        break;
                                    default:
                                        break;
                                }

                                // A missing table leaves rows at 1, so the page prints once with
                                // its own content.
                                var ds = ReadFromExcelStream(excelReader);
                                excelReader?.Dispose();
                                if (ds != null && ds.Tables.Count > 0)
                                {
                                    dataTable = ds.Tables[0];
                                    rows = Math.Max(1, dataTable.Rows.Count);
                                }
                            }
                        }
                    }
                    for (int i = 0; i < rows; i++)
                    {
                        // Width follows the page's Width times DPI, and the height is
                        // PrintHeightdot pixels unscaled.
                        Image<Rgba32> bitmap = new Image<Rgba32>((int)(template.Width * printSetting.DPI), printSetting.PrintHeightdot);
                        bitmap.Mutate(x => x.Fill(Color.White));

                        foreach (SDKPrintPageDrawObject drawObj in template.DrawObjects)
                        {
                            string content = drawObj.Content;
                            if (dataTable != null)
                            {
                                if (dataTable.Rows.Count > i && dataTable.Columns.Count > drawObj.ColumnIndex && drawObj.ColumnIndex > -1)
                                {
                                    content = dataTable.Rows[i][drawObj.ColumnIndex].ToString();
                                    // As on the TP path, the cell value replaces the object's
                                    // Content and stays there after the call.
                                    drawObj.Content = content;
                                }
                            }
                            if (string.IsNullOrEmpty(drawObj.Content))
                            {
                                continue;
                            }
                            int addx = 0;
                            int addy = 0;
                            if (drawObj.X == 0)
                            {
                                addx = 1;
                            }
                            if (drawObj.Y == 0)
                            {
                                addy = 1;
                            }
                            RectangleF rect = new RectangleF((float)(drawObj.X + addx) * printSetting.DPI, (float)(drawObj.Y + addy) * printSetting.DPI, (float)drawObj.Width * printSetting.DPI, (float)drawObj.Height * printSetting.DPI);
                            RectangleF fillRect = new RectangleF(0, 0, rect.Width, rect.Height);
                            if (drawObj.Format.ToUpper() == "EAN_13")
                            {
                                // Barcode sizes use the fixed xScale factor, not DPI.
                                float size = float.Parse(drawObj.FontSize) * xScale;
                                var img = DrawBarCode.DrawEAN13Image(drawObj.Content, size, fillRect);

                                if (img != null)
                                {
                                    ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                                }
                            }

                            else if (drawObj.Format.ToUpper() == "CODE_39")
                            {
                                float size = float.Parse(drawObj.FontSize) * xScale;
                                var img = DrawBarCode.DrawEAN39Image(drawObj.Content, size, fillRect);
                                if (img != null)
                                {
                                    ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                                }
                            }
                            else if (drawObj.Format.ToUpper() == "CODE_128")
                            {
                                float size = float.Parse(drawObj.FontSize) * xScale;
                                var img = DrawBarCode.DrawEAN128Image(drawObj.Content, size, fillRect);
                                if (img != null)
                                {
                                    ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                                }
                            }
                            else if (drawObj.Format.ToUpper() == "QRCODE")
                            {
                                var img = DrawQrCode.DrawQrCodeImage(drawObj.Content, fillRect);
                                if (img != null)
                                {
                                    ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                                }
                            }
                            else if (drawObj.Format.ToUpper() == "IMAGE")
                            {

                                DrawImage.DrawImageImage(bitmap, printSetting, drawObj, rect);
                            }
                            else if (drawObj.Format.ToUpper() == "TEXT")
                            {
                                // LP text uses DrawTextImage, the same routine as the label paths,
                                // rather than the TP variant.
                                DrawText.DrawTextImage(bitmap, printSetting, drawObj, rect);
                            }


                        }

                        if (template.Rotate == 3)//180°倒置
                        {

                            bitmap.Mutate(x => x.Rotate(180));
                        }
                        // Each page is saved to the same path, so the file ends up holding the
                        // last page; a failed save is ignored so the page is still added.
                        try { bitmap.SaveAsPng(ShareMemery.ProgramDataPath + "\\print.png"); } catch { }
                        images.Add(bitmap);
                        // Every image, clones included, gets template.Width as its length, which
                        // keeps pageLengths aligned with images.
                        pageLengths.Add(template.Width);
                        if (template.Repeat > 1)
                        {
                            for (int j = 1; j < template.Repeat; j++)
                            {
                                var newImg = bitmap.Clone();
                                images.Add(newImg);
                                pageLengths.Add(template.Width);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renders pages like the T5080 path, at Width by Height times DPI, drawing lines and
        /// rectangles and applying Direction and every Rotate value. It also records barcode
        /// markers like the SP path, but makes no Repeat copies.
        /// </summary>
        internal static void GetPrintImageListForMP5056(SDKSPParamter paramter, SDKPrintSet printSetting, out List<Image<Rgba32>> images, string devPath)
        {

            images = new List<Image<Rgba32>>();

            foreach (SDKPrintPage template in paramter.PrintPages)
            {
                int imageHeight = (int)(printSetting.Height * printSetting.DPI);
                int imageWidth = (int)(printSetting.Width * printSetting.DPI);

                Image<Rgba32> bitmap = new Image<Rgba32>(imageWidth, imageHeight);
                bitmap.Mutate(x => x.Fill(Color.White));
                bool isBarCode = false;
                foreach (SDKPrintPageDrawObject drawObj in template.DrawObjects)
                {
                    // Only a LINE is kept when Content is empty; every other object without
                    // content is skipped.
                    if (string.IsNullOrEmpty(drawObj.Content) && drawObj.Format.ToUpper() != "LINE")
                    {

                        continue;
                    }

                    // Coordinates are scaled and truncated one by one with no inset at 0, unlike
                    // the SP and TP paths.
                    int startX = (int)((float)drawObj.X * printSetting.DPI);
                    int startY = (int)((float)drawObj.Y * printSetting.DPI);
                    int width = (int)((float)drawObj.Width * printSetting.DPI);
                    int height = (int)((float)drawObj.Height * printSetting.DPI);
                    RectangleF rect = new RectangleF(startX, startY, width, height);

                    RectangleF fillRect = new RectangleF(0, 0, rect.Width, rect.Height);
                    if (drawObj.Format.ToUpper() == "EAN_13")
                    {
                        float size = float.Parse(drawObj.FontSize) * printSetting.DPI;
                        var img = DrawBarCode.DrawEAN13Image(drawObj.Content, size, fillRect);

                        if (img != null)
                        {
                            ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                        }
                        isBarCode = true;
                    }
                    else if (drawObj.Format.ToUpper() == "CODE_39")
                    {
                        float size = float.Parse(drawObj.FontSize) * printSetting.DPI;
                        var img = DrawBarCode.DrawEAN39Image(drawObj.Content, size, fillRect);
                        if (img != null)
                        {
                            ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                        }
                        isBarCode = true;
                    }
                    else if (drawObj.Format.ToUpper() == "CODE_128")
                    {
                        float size = float.Parse(drawObj.FontSize) * printSetting.DPI;
                        var img = DrawBarCode.DrawEAN128Image(drawObj.Content, size, fillRect);
                        if (img != null)
                        {
                            ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                        }
                        isBarCode = true;
                    }
                    else if (drawObj.Format.ToUpper() == "QRCODE")
                    {
                        var img = DrawQrCode.DrawQrCodeImage(drawObj.Content, fillRect);
                        if (img != null)
                        {
                            ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                        }
                        isBarCode = true;
                    }
                    else if (drawObj.Format.ToUpper() == "IMAGE")
                    {

                        DrawImage.DrawImageImage(bitmap, printSetting, drawObj, rect);
                    }
                    else if (drawObj.Format.ToUpper() == "TEXT")
                    {
                        DrawText.DrawTextImage(bitmap, printSetting, drawObj, rect);
                    }
                    else if (drawObj.Format.ToUpper() == "LINE")
                    {

                        DrawLine.DrawLineImage(bitmap, printSetting, drawObj, rect);
                    }
                    else if (drawObj.Format.ToUpper() == "RECTANGLE")
                    {
                        DrawRectangle.DrawRectangleImage(bitmap, printSetting, drawObj, rect);
                    }
                }

                // Direction is applied before the page's Rotate, so the two turns add up as on the
                // T5080 path.
                if(printSetting.Direction == 1)//180°倒置
                {
                    bitmap.Mutate(x => x.Rotate(180));
                }
                else if (printSetting.Direction == 2)//打印机逆时针横向
                {
                    bitmap.Mutate(x => x.Rotate(270));
                }
                else if (printSetting.Direction == 3)//正方向横向
                {
                    bitmap.Mutate(x => x.Rotate(90));
                }
                if (template.Rotate == 1)
                {
                    bitmap.Mutate(x => x.Rotate(90));
                }
                else if (template.Rotate == 2)
                {
                    bitmap.Mutate(x => x.Rotate(180));
                }
                else if (template.Rotate == 3)
                {
                    bitmap.Mutate(x => x.Rotate(270));
                }

                ImageHelper.SaveBMP(ShareMemery.ProgramDataPath, "original", bitmap);
                
                // The marker is taken after rotation, which changes the pixels but keeps the same
                // bitmap object whose hash code is recorded.
                if (isBarCode)
                {
                    var imgExt = new ImageExtend();
                    imgExt.HasBarCode = isBarCode;
                    imgExt.ImageHashCode = bitmap.GetHashCode();
                    imageExtends.Add(imgExt);
                }

                images.Add(bitmap);
               
            }

        }
        /// <summary>
        /// Static and shared by every call in the process. It holds one entry per page that carried
        /// a barcode or QR code, added by the SP, TP2000 and MP5056 paths, and nothing in this
        /// class removes entries.
        /// </summary>
        public static List<ImageExtend> imageExtends = new List<ImageExtend>();
        /// <summary>
        /// Renders pages for the driver path with the same steps as the T5080 renderer: a fixed
        /// Width by Height times DPI, every format including LINE and RECTANGLE, Direction then
        /// Rotate, and Repeat−1 clones per page. It takes no device path and records no barcode
        /// markers.
        /// </summary>
        public static void GetPrintImageListForDriver(SDKSPParamter paramter, SDKPrintSet printSetting, out List<Image<Rgba32>> images)
        {
           
        
            images = new List<Image<Rgba32>>();
        
            foreach (SDKPrintPage template in paramter.PrintPages)
            {
                int imageWidth = (int)(printSetting.Width * printSetting.DPI);
                int imageHeight = (int)(printSetting.Height * printSetting.DPI);
                Image<Rgba32> bitmap = new Image<Rgba32>(imageWidth, imageHeight);
                bitmap.Mutate(x => x.Fill(Color.White));
                foreach (SDKPrintPageDrawObject drawObj in template.DrawObjects)
                {
                    // LINE objects are kept without content; all other empty objects are skipped.
                    if (string.IsNullOrEmpty(drawObj.Content) && drawObj.Format.ToUpper() != "LINE")
                    {

                        continue;
                    }

                    // Each value is scaled by DPI and truncated separately, so X 1.5 at DPI 8
                    // lands at pixel 12.
                    int startX = (int)((float)drawObj.X * printSetting.DPI);
                    int startY = (int)((float)drawObj.Y * printSetting.DPI);
                    int width = (int)((float)drawObj.Width * printSetting.DPI);
                    int height = (int)((float)drawObj.Height * printSetting.DPI);
                    RectangleF rect = new RectangleF(startX, startY, width, height);

                    RectangleF fillRect = new RectangleF(0, 0, rect.Width, rect.Height);
                    if (drawObj.Format.ToUpper() == "EAN_13")
                    {
                        float size = float.Parse(drawObj.FontSize) * printSetting.DPI;
                        var img = DrawBarCode.DrawEAN13Image(drawObj.Content, size, fillRect);

                        if (img != null)
                        {
                            ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                        }
                    }
                    else if (drawObj.Format.ToUpper() == "CODE_39")
                    {
                        float size = float.Parse(drawObj.FontSize) * printSetting.DPI;
                        var img = DrawBarCode.DrawEAN39Image(drawObj.Content, size, fillRect);
                        if (img != null)
                        {
                            ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                        }
                    }
                    else if (drawObj.Format.ToUpper() == "CODE_128")
                    {
                        float size = float.Parse(drawObj.FontSize) * printSetting.DPI;
                        var img = DrawBarCode.DrawEAN128Image(drawObj.Content, size, fillRect);
                        if (img != null)
                        {
                            ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                        }
                    }
                    else if (drawObj.Format.ToUpper() == "QRCODE")
                    {
                        var img = DrawQrCode.DrawQrCodeImage(drawObj.Content, fillRect);
                        if (img != null)
                        {
                            ImageHelper.MergeImage(img, bitmap, (int)rect.X, (int)rect.Y);
                        }
                    }
                    else if (drawObj.Format.ToUpper() == "IMAGE")
                    {

                        DrawImage.DrawImageImage(bitmap, printSetting, drawObj, rect);
                    }
                    else if (drawObj.Format.ToUpper() == "TEXT")
                    {
                        DrawText.DrawTextImage(bitmap, printSetting, drawObj, rect);
                    }
                    else if (drawObj.Format.ToUpper() == "LINE")
                    {

                        DrawLine.DrawLineImage(bitmap, printSetting, drawObj, rect);
                    }
                    else if (drawObj.Format.ToUpper() == "RECTANGLE")
                    {
                        DrawRectangle.DrawRectangleImage(bitmap, printSetting, drawObj, rect);
                    }
                }

                // Device Direction turns the page first; the page's own Rotate below adds to it.
                if (printSetting.Direction == 1)//180°倒置
                {

                    bitmap.Mutate(x => x.Rotate(180));
                }
                else if (printSetting.Direction == 2)//打印机逆时针横向
                {
                    bitmap.Mutate(x => x.Rotate(270));
                }
                else if (printSetting.Direction == 3)//正方向横向
                {
                    bitmap.Mutate(x => x.Rotate(90));
                }


                // Rotate 1, 2 and 3 add 90, 180 and 270 degrees; other values leave the page as it
                // is.
                if (template.Rotate == 1)
                {
                    bitmap.Mutate(x => x.Rotate(90));
                }
                else if (template.Rotate == 2)
                {
                    bitmap.Mutate(x => x.Rotate(180));
                }
                else if (template.Rotate == 3)
                {
                    bitmap.Mutate(x => x.Rotate(270));
                }

                ImageHelper.SaveBMP(ShareMemery.ProgramDataPath, "original", bitmap);
                images.Add(bitmap);
                // The clones are full copies added right after their page, so Repeat 2 on two
                // pages gives the order page 1, copy, page 2, copy.
                if (template.Repeat > 1)
                {
                    for (int i = 1; i < template.Repeat; i++)
                    {
                        var newImg = bitmap.Clone();
                        images.Add(newImg);
                    }
                }
            }
        }
    }
}

/*
 * Image operations for building label bitmaps with ImageSharp: download a picture over HTTP, crop
 * it to a target aspect ratio, fit it inside a white canvas, shrink it inside a white border,
 * overlay one image onto another and save as BMP. Drawing goes through Mutate, which changes the
 * image it is called on, so methods that take an image alter the caller's object.
 */
using SixLabors.Fonts;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.ImageSharp.Drawing;
using System.Net;
using Vellevia.SharePrint.ShareModules.Helpers;

namespace Vellevia.SharePrint.Services.Helper
{
    /// <summary>
    /// 图片助手类。
    /// </summary>
    public static class ImageHelper
    {
        public static void DrawVerticalLine(Image<Rgba32> templateImage, Brush brush, float x, float y, float thickness, float endY)
        {
            // Draws an orange line of the given thickness from (x, y) to (x, endY).
            templateImage.Mutate(o =>
            {
                o.DrawLine(Color.Orange, thickness, new PointF[]
                {
                    new PointF(x, y),new PointF(x, endY)
                });
            });
        }

        /// <summary>
        /// 合并图片。
        /// </summary>
        /// <param name="mergeImage">加载的logo图片对象。</param>
        /// <param name="templateImage">合并目标模板图片对象。</param>
        /// <param name="x">横坐标。</param>
        /// <param name="y">纵坐标。</param>
        /// <returns>合并后的图片对象。</returns>
        public static Image MergeImage(Image mergeImage, Image<Rgba32> templateImage, int x, int y)
        {
            // The overlay is drawn at full opacity with its top-left corner at (x, y), and the
            // same template object is returned.
            templateImage.Mutate(o => o.DrawImage(mergeImage, new Point(x, y), 1));
            return templateImage;
        }

        /// <summary>
        /// 从 url 获取字节流。
        /// </summary>
        /// <param name="url">网络 url 地址。</param>
        /// <returns>远程图片 Stream。</returns>
        public static Stream GetImageStreamByUrl(string url)
        {
            try
            {
                // Any failure, including an exception thrown by GetResponse for an error status,
                // becomes null, so callers must check for null. The 30000 ms timeout limits the
                // wait for a response.
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Proxy = null;
                request.Accept = "*/*";
                request.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                request.Referer = "";
                request.Timeout = 30000;
                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.1; Trident/5.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Media Center PC 6.0)";
                request.Method = "GET";
                request.KeepAlive = false;
                request.ProtocolVersion = HttpVersion.Version10;
                var response = (HttpWebResponse)request.GetResponse();
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    response.Dispose();
                    return null;
                }
                // The caller owns the returned network stream and must dispose it to release the
                // response.
                return response.GetResponseStream();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 裁剪本地图片。
        /// </summary>
        /// <param name="fromFile">要剪裁的图片的字节流。</param>
        /// <param name="maxWidth">图片新的宽度。</param>
        /// <param name="maxHeight">图片新的高度。</param>
        /// <returns>剪裁之后的图片 Image 对象。</returns>
        public static Image<Rgba32> CutForCustom(Stream fromFile, int maxWidth, int maxHeight)
        {
            Image<Rgba32> originalImage = Image.Load<Rgba32>(fromFile);
            if (originalImage != null)
            {
                // An image that already fits in both dimensions is returned unchanged and is not
                // enlarged. An image that exceeds either dimension ends up exactly maxWidth by
                // maxHeight.
                if (originalImage.Width <= maxWidth && originalImage.Height <= maxHeight)
                {
                    return originalImage;
                }

                double fTargetRatio = (1.00 * maxWidth) / (1.00 * maxHeight);
                double fPicRatio = (1.00 * originalImage.Width) / (1.00 * originalImage.Height);

                // The ratios are compared with exact double equality, so only an identical ratio
                // skips cropping. The caller owns and must dispose the returned image.
                if (fTargetRatio == fPicRatio)
                {
                    originalImage.Mutate(x => x.Resize(maxWidth, maxHeight));
                }
                else
                {
                    Rectangle rectSource = new Rectangle(0, 0, 0, 0);
                    // A target wider than the picture keeps the full width and crops top and
                    // bottom equally. Example: target 200×100 (ratio 2.0) on a 400×400 image gives
                    // Y = floor((400 − 200) / 2) = 100 and Height = 200, so the middle 400×200
                    // band is kept and then resized to 200×100.
                    if (fTargetRatio > fPicRatio)
                    {
                        rectSource.X = 0;
                        rectSource.Y = (int)Math.Floor((originalImage.Height - 1.00 * originalImage.Width / fTargetRatio) / 2);
                        rectSource.Width = originalImage.Width;
                        rectSource.Height = (int)Math.Floor(originalImage.Width / fTargetRatio);
                    }
                    else
                    {
                        // A target narrower than the picture keeps the full height and trims both
                        // sides equally; Floor keeps the rectangle inside the image.
                        rectSource.X = (int)Math.Floor((originalImage.Width - 1.00 * originalImage.Height * fTargetRatio) / 2);
                        rectSource.Y = 0;
                        rectSource.Width = (int)Math.Floor(originalImage.Height * fTargetRatio);
                        rectSource.Height = originalImage.Height;
                    }

                    // 使用 Mutate 方法和 Crop 方法
                    originalImage.Mutate(x => x.Crop(rectSource));
                    originalImage.Mutate(x => x.Resize(maxWidth, maxHeight));
                }
                return originalImage;
            }
            return null;
        }

        /// <summary>
        /// 按比例缩放并居中图片，然后应用偏移量。
        /// </summary>
        public static Image<Rgba32> CenterScaleImage(Stream fromFile, int maxWidth, int maxHeigh, int x, int y)
        {
            int scaledWidth;
            int scaledHeight;
            int xOffset;
            int yOffset;

            Image<Rgba32> centeredImage = null;

            // 使用 using 语句确保资源释放
            using (Image<Rgba32> originalImage = Image.Load<Rgba32>(fromFile))
            {
                // 计算缩放比例
                var scaleRate = Math.Min(maxWidth / (float)originalImage.Width, maxHeigh / (float)originalImage.Height);
                // The smaller scale factor makes the picture fit both limits while keeping its
                // aspect ratio. Example: 600×600 into 300×200 gives min(0.5, 0.333) = 0.333, so
                // 200×200, then xOffset = 50 and yOffset = 0.
                scaledWidth = (int)(originalImage.Width * scaleRate);
                scaledHeight = (int)(originalImage.Height * scaleRate);


                centeredImage = new Image<Rgba32>(maxWidth, maxHeigh);

                // 设置背景为白色
                centeredImage.Mutate(ctx => ctx.Fill(Color.White));


                // 计算偏移量
                xOffset = (maxWidth - scaledWidth) / 2;
                // The caller's x and y are added to these centring offsets, so nonzero values
                // shift the picture off centre and can push part of it past the canvas edge.
                yOffset = (maxHeigh - scaledHeight) / 2;

                // 缩放原始图片
                originalImage.Mutate(o => o.Resize(scaledWidth, scaledHeight));

                // 将缩放后的图片绘制到背景模板的中心，并应用偏移量
                centeredImage.Mutate(ctx => ctx.DrawImage(originalImage, new SixLabors.ImageSharp.Point(xOffset + x, yOffset + y), 1));
                // The using block disposes the loaded original, and the returned canvas belongs to
                // the caller.
            }

            return centeredImage;
        }

        /// <summary>
        /// 缩放图片，并在原始图片边缘添加白色边框
        /// </summary>
        /// <param name="originalImage">原始图片</param>
        /// <param name="scaling">缩放比例（0.0 到 1.0 之间）</param>
        /// <returns>缩放后的图片</returns>
        public static Image<Rgba32> ScaleImage(Image<Rgba32> originalImage, double scaling)
        {
            // 获取原始图片的尺寸
            int originalWidth = originalImage.Width;
            int originalHeight = originalImage.Height;

            // 计算缩放后的尺寸
            int newWidth = (int)(originalWidth * scaling);
            // The new sizes are truncated by the casts. The input image itself is resized, so the
            // caller's image stays at the smaller size after this call.
            int newHeight = (int)(originalHeight * scaling);

            // 创建新的图片，尺寸与原始图片相同
            Image<Rgba32> scaledImage = new Image<Rgba32>(originalWidth, originalHeight);

            // 计算缩放后的图片在新图片中的位置
            int offsetX = (originalWidth - newWidth) / 2;
            // Example: a 400×300 image with scaling 0.5 becomes 200×150 and is placed at (100, 75)
            // on a white canvas of the original 400×300 size.
            int offsetY = (originalHeight - newHeight) / 2;

            // 缩放原始图片
            originalImage.Mutate(o => o.Resize(newWidth, newHeight));

            // 将缩放后的图片绘制到新图片的中心
            scaledImage.Mutate(ctx => ctx.Clear(Color.White).DrawImage(originalImage, new SixLabors.ImageSharp.Point(offsetX, offsetY), 1));

            return scaledImage;
        }

        public static void SaveBMP(string strDir, string strFileName, Image<Rgba32> image)
        {
            // A blank folder or a null image returns without writing. The file name gets .bmp
            // appended, and any write error is logged rather than thrown.
            if (string.IsNullOrWhiteSpace(strDir) || image == null)
            {
                return;
            }

            try
            {
                image.SaveAsBmp(System.IO.Path.Combine(strDir, strFileName + ".bmp"));
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }
        }
    }
}

/*
 * Draws a text element in black onto the page image with ImageSharp. Both methods turn the
 * FontSize string into pixels by multiplying it by DPI, take the first system font family whose
 * name matches case-insensitively or else FontHelper.GetFontFamilie, measure the content and
 * offset it horizontally by Align (1 center, 2 right, anything else left). DrawTextImage aligns
 * inside the rectangle and squeezes text that is too wide. DrawTextImageForTp skips small text and
 * aligns against the whole image width. Errors are logged and leave the image unchanged or partly
 * drawn.
 */
using SixLabors.Fonts;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

using Vellevia.SharePrint.Services.Helper;
using Vellevia.SharePrint.Services.Model;
using Vellevia.SharePrint.ShareModules.Helpers;
using Vellevia.SharePrint.ShareModules.Model;

using System.Numerics;

namespace Vellevia.SharePrint.Services.Draw
{
    public static class DrawText
    {
        /// <summary>
        /// 画文字
        /// </summary>
        /// <param name="sourceImage">图片</param>
        /// <param name="printSetting">打印机设置</param>
        /// <param name="drawObject"></param>
        /// <param name="rctb">打印对象实际绘制大小，不用管纸张或者标签的实际宽度</param>
        public static void DrawTextImage(Image<Rgba32> sourceImage, SDKPrintSet printSetting, SDKPrintPageDrawObject drawObject, RectangleF rctb)
        {
            try
            {
                // For example, FontSize "3" at DPI 8 gives 24 pixels; a non-numeric string throws
                // and ends in the catch.
                float fontsize = float.Parse(drawObject.FontSize) * printSetting.DPI;

                string fontName = "";
                Font font = null;
                string oldFontName = drawObject.FontName;
                // If FontHelper returns a non-blank substitute name, that name is searched instead
                // of the requested one.
                string fontChangeName = FontHelper.GetFontLocalFileName(oldFontName);
                if (!string.IsNullOrWhiteSpace(fontChangeName))
                {
                    oldFontName = fontChangeName;
                }

                var fontCollection = SystemFonts.Collection;//系统字体，单个常熟ttf不适用
                if (fontCollection != null)
                {
                    foreach (var item in fontCollection.Families)
                    {
                        if (item.Name.ToLower() == oldFontName.ToLower())
                        {
                            fontName = oldFontName;

                            font = SystemFonts.CreateFont(fontName, fontsize, (FontStyle)drawObject.FontStyle);
                            break;
                        }                        
                    }
                }

                // Without a matching system family, the FontHelper family is used at the same size
                // and style.
                if (string.IsNullOrWhiteSpace(fontName) || font == null)
                {
                    var fontFamily = FontHelper.GetFontFamilie();
                    font = new Font(fontFamily, fontsize, (FontStyle)drawObject.FontStyle);
                }

                if (font == null)
                {
                    return;
                }

                var textOption = new TextOptions(font);
                // The content's measured bounds drive both the alignment offset and the decision
                // to squeeze.
                var sizeVar = TextMeasurer.MeasureBounds(drawObject.Content.ToString(), textOption);

                // 绘制偏移量
                float offsetX;
                // For example, a rectangle 200 wide and text 120 wide give 40 for Align 1 and 80
                // for Align 2.
                offsetX = drawObject.Align == 1 ? (rctb.Width - sizeVar.Width) / 2 :
                    drawObject.Align == 2 ? rctb.Width - sizeVar.Width : 0;

                if (drawObject.Align == 0)
                {
                    offsetX = 0;
                }

                //+上文本框绘制的位置
                offsetX = rctb.X + offsetX;

                // Squeezed text ignores Align and starts at the rectangle's left edge.
                if (sizeVar.Width > rctb.Width)
                {//如果内容超出于单位中，则可以压缩
                    // The ratio is reduced by a further 0.01 to leave a margin, e.g. 200 / 250 =
                    // 0.8 gives 0.79.
                    var scaleX = (float)(rctb.Width / sizeVar.Width - 0.01);

                    //压缩后的文本不比文本框宽，从文本框左边开始
                    offsetX = rctb.X;
                    // Scaling about the origin would move the start from X to X·scaleX, so this
                    // translation moves it back: X 100 at scale 0.79 lands at 79 + 21 = 100.
                    var tX = offsetX * (1f - scaleX);

                    // Only x is scaled; with System.Numerics row vectors, scale * translate
                    // applies the scale first and then the shift.
                    var scale = Matrix3x2.CreateScale(scaleX, 1f);
                    var translate = Matrix3x2.CreateTranslation(tX, 0f);
                    var matrx = scale * translate;

                    DrawingOptions options = new()
                    {
                        Transform = matrx
                    };

                    sourceImage.Mutate(x =>
                    {
                        x.DrawText(options, drawObject.Content.ToString(), font
                            , SixLabors.ImageSharp.Color.Black, new PointF(offsetX, rctb.Y));
                    });
                }
                else
                {
                    sourceImage.Mutate(x => x.DrawText(drawObject.Content.ToString(), font
                        , SixLabors.ImageSharp.Color.Black, new PointF(offsetX, rctb.Y)));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }
        }

        /// <summary>
        /// A variant that skips text under 16 pixels, uses FontName without substitution, aligns
        /// against the full image width and places the text vertically relative to the image
        /// height.
        /// </summary>
        public static void DrawTextImageForTp(Image<Rgba32> sourceImage, SDKPrintSet printSetting, SDKPrintPageDrawObject drawObject, RectangleF rctb)
        {
            try
            {
                float realWidth = 1f;

                float fontsize = float.Parse(drawObject.FontSize) * printSetting.DPI;

                // For example, FontSize "1.5" at DPI 8 gives 12 pixels and nothing is drawn.
                if (fontsize < 16)
                {//小于十二号字体，则不打印
                    return;
                }

                string fontName = "";
                Font font = null;

                var fontCollection = SystemFonts.Collection;//系统字体，单个常熟ttf不适用
                if (fontCollection != null)
                {
                    foreach (var item in fontCollection.Families)
                    {
                        // FontName is compared as given; a null name throws here and is logged.
                        if (item.Name.ToLower() == drawObject.FontName.ToLower())
                        {
                            fontName = drawObject.FontName;

                            font = SystemFonts.CreateFont(fontName, fontsize, (FontStyle)drawObject.FontStyle);
                            break;
                        }
                    }

                    // The fallback only runs when the system collection exists; otherwise font
                    // stays null and the method returns.
                    if (string.IsNullOrWhiteSpace(fontName))
                    {
                        var fontFamily = FontHelper.GetFontFamilie();
                        font = new Font(fontFamily, fontsize, (FontStyle)drawObject.FontStyle);
                    }
                }

                if (font == null)
                {
                    return;
                }

                var textOption = new TextOptions(font);

                //横向时，字号的宽度转化为图片像素，尽量伸长字体
                var sizeVar = TextMeasurer.MeasureBounds(drawObject.Content.ToString(), textOption);
                var stableSizeVar = TextMeasurer.MeasureBounds("硕", textOption);

                // The width is expressed in reference-glyph units times the font size, e.g. size
                // 32, content 300 wide and glyph 30 give 320; it only sets the alignment offset
                // and does not scale the drawn text.
                var width = (int)(font.Size * realWidth * sizeVar.Width / stableSizeVar.Width);
                var rftHeight = sizeVar.Height;

                // 横向时绘制偏移量
                float offsetX = drawObject.Align == 1 ? (sourceImage.Width - width) / 2 :
                drawObject.Align == 2 ? (sourceImage.Width - width) : 0;

                if (drawObject.Align == 0)
                {
                    offsetX = 0;
                }

                //加上绘制控件的偏移量
                offsetX = drawObject.Align == 0 || drawObject.Align == 1 ? rctb.X + offsetX : offsetX;

                sourceImage.Mutate(x => x.DrawText(drawObject.Content.ToString(), font
                , SixLabors.ImageSharp.Color.Black
                , new System.Numerics.Vector2(offsetX, rctb.Y + (sourceImage.Height - rftHeight) / 8)));
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }
        }
    }
}

/*
 * Renders one-dimensional barcodes as ImageSharp images. Three methods build a BarcodeStandard
 * Barcode sized to the target rectangle, encode the text as EAN-13, Code 39 or Code 128, export
 * PNG bytes through SkiaSharp and reload them as an Image<Rgba32>; any exception is logged and
 * yields null. A fourth method draws EAN-13 as glyphs of an embedded font directly onto an
 * existing image instead. GetSKTypeface supplies the label typeface for the SkiaSharp-based
 * methods, preferring FontHelper's shared typeface and falling back to an embedded font.
 */
using BarcodeStandard;

using SixLabors.Fonts;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Drawing;
using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

using Vellevia.SharePrint.Services.Helper;
using Vellevia.SharePrint.ShareModules.Helpers;
using Vellevia.SharePrint.ShareModules.Model;

namespace Vellevia.SharePrint.Services.Draw
{
    /// <summary>
    /// 画一维码
    /// </summary>
    public static class DrawBarCode
    {
        /// <summary>
        /// 画EAN13码
        /// </summary>
        /// <param name="text"></param>
        /// <param name="fontsize"></param>
        /// <param name="rctb"></param>
        public static Image<Rgba32> DrawEAN13Image(string text, float fontsize, RectangleF rctb)
        {
            try
            {
                // For example, '4006381333931' becomes '400638133393'. Shorter text is passed to
                // Encode as it is, unlike the font-based variant, which pads it.
                if (text.Length >= 13)
                {//只要前12个字符
                    text = text.Substring(0, 12);
                }

                fontsize *= 1f;

                // The float rectangle size is truncated to whole pixels, e.g. a width of 150.7
                // gives a 150-pixel-wide barcode.
                Barcode b = new Barcode()
                {
                    IncludeLabel = true,
                    Alignment = BarcodeStandard.AlignmentPositions.Center,
                    Width = (int)rctb.Width,
                    Height = (int)rctb.Height,
                    BackColor = SkiaSharp.SKColors.White,
                    ForeColor = SkiaSharp.SKColors.Black,
                    LabelFont = new SkiaSharp.SKFont() { Size = fontsize },
                    GuardBarsMode = GuardBarsMode.MaterGuardBars,                    
                };

                // This replaces the label font from the initializer so the label uses the typeface
                // chosen by GetSKTypeface at the same size.
                b.LabelFont = new SkiaSharp.SKFont() { Typeface = GetSKTypeface(), Size = fontsize };

                b.Encode(BarcodeStandard.Type.Ean13, text);
                // Image.Load decodes the whole PNG, so the returned image stays usable after the
                // MemoryStream is disposed; the caller owns and must dispose it.
                var imgData = b.GetImageData(BarcodeStandard.SaveTypes.Png);
                using (MemoryStream ms = new MemoryStream(imgData))
                {
                    var bitmap = Image.Load<Rgba32>(ms);
                    return bitmap;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from Encode for data it does not accept, ends here,
                // so callers must check for a null image.
                LogHelper.Error(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// 写特殊字体code，直接是字符，不使用SkiaSharp绘制。
        /// </summary>
        /// <param name="sourceImage"></param>
        /// <param name="text"></param>
        /// <param name="fontsize"></param>
        /// <param name="rctb"></param>
        public static void DrawEAN13ImageForFont(Image<SixLabors.ImageSharp.PixelFormats.Rgba32> sourceImage, string text, float fontsize, RectangleF rctb)
        {
            try
            {
                if (text.Length >= 13)
                {//只要前12个字符
                    text = text.Substring(0, 12);
                }

                //不足12位，补0
                text = text.PadRight(12, '0');

                fontsize *= 1f;

                // The truncated and zero-padded 12 characters, e.g. '123' → '123000000000', go
                // through BarderHelper.EAN13, and its result is drawn as-is with the embedded
                // font.
                text = BarderHelper.EAN13(text);

                var fonts = new FontCollection();

                // A new FontCollection is filled from the embedded resource on every call; if the
                // resource is null, nothing is drawn and nothing is logged.
                var resourceFileData = Properties.Resources.ean13;
                if (resourceFileData != null)
                {
                    var fontStream = new MemoryStream(resourceFileData);
                    if (fontStream != null)
                    {
                        fonts.Add(fontStream);

                        // FontCollection.Get throws when no family named "Code EAN13" is in the
                        // collection, and the catch below logs that.
                        var fontFamily = fonts.Get("Code EAN13");

                        var font = fontFamily.CreateFont(fontsize);

                        sourceImage.Mutate(ctx =>
                        {
                            // Only the rectangle's origin, truncated to integers, is used; the
                            // drawn width and height follow from fontsize alone.
                            ctx.DrawText(
                                $"{text}",
                                font
                                , Color.Black
                                , new System.Numerics.Vector2((int)rctb.X, (int)rctb.Y)
                            );
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the source image may be left without the barcode.
                LogHelper.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Uses the same pipeline as DrawEAN13Image but encodes Code 39, passes the text unchanged
        /// and leaves the guard bar mode at the library default; returns null on any exception.
        /// </summary>
        public static Image<Rgba32> DrawEAN39Image(string text, float fontsize, RectangleF rctb)
        {
            try
            {
                Barcode b = new Barcode()
                {
                    IncludeLabel = true,
                    Alignment = BarcodeStandard.AlignmentPositions.Center,
                    Width = (int)rctb.Width,
                    Height = (int)rctb.Height,
                    BackColor = SkiaSharp.SKColors.White,
                    ForeColor = SkiaSharp.SKColors.Black,
                    LabelFont = new SkiaSharp.SKFont() { Size = fontsize }
                };

                b.LabelFont = new SkiaSharp.SKFont() { Typeface = GetSKTypeface(), Size = fontsize };

                b.Encode(BarcodeStandard.Type.Code39, text);
                var imgData = b.GetImageData(BarcodeStandard.SaveTypes.Png);
                using (MemoryStream ms = new MemoryStream(imgData))
                {
                    var bitmap = Image.Load<Rgba32>(ms);
                    return bitmap;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Uses the same pipeline as DrawEAN13Image with Code 128 encoding and unchanged text;
        /// returns null on any exception.
        /// </summary>
        public static Image<Rgba32> DrawEAN128Image(string text, float fontsize, RectangleF rctb)
        {
            try
            {
                Barcode b = new Barcode()
                {
                    IncludeLabel = true,
                    Alignment = BarcodeStandard.AlignmentPositions.Center,
                    Width = (int)rctb.Width,
                    Height = (int)rctb.Height,
                    BackColor = SkiaSharp.SKColors.White,
                    ForeColor = SkiaSharp.SKColors.Black,
                    LabelFont = new SkiaSharp.SKFont() { Size = fontsize },
                };

                b.LabelFont = new SkiaSharp.SKFont() { Typeface = GetSKTypeface(), Size = fontsize };

                b.Encode(BarcodeStandard.Type.Code128, text);
                var imgData = b.GetImageData(BarcodeStandard.SaveTypes.Png);
                using (MemoryStream ms = new MemoryStream(imgData))
                {
                    var bitmap = Image.Load<Rgba32>(ms);
                    return bitmap;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
                return null;
            }
        }
        /// <summary>
        /// Picks the label typeface in three steps: the shared FontHelper typeface if it is a
        /// PingFang SC Regular face, otherwise whatever a fresh FontHelper.InitCustomFont produces,
        /// otherwise the embedded PingFang resource.
        /// </summary>
        private static SkiaSharp.SKTypeface GetSKTypeface()
        {
            SkiaSharp.SKTypeface typeface = null;

            // The shared typeface is initialised lazily on first use.
            if (FontHelper.sKTypeface == null)
            {
                FontHelper.InitCustomFont();
            }

            if (FontHelper.sKTypeface != null)
            {
                // The family name is matched case-insensitively by the second test. A non-matching
                // typeface is discarded and reinitialised once, and the new result is accepted
                // without checking its name again.
                if (FontHelper.sKTypeface.FamilyName.Contains("PingFang SC Regular")
                    || FontHelper.sKTypeface.FamilyName.ToLower().Contains("pingfang sc regular"))
                {   //已标明安装
                    typeface = FontHelper.sKTypeface;
                }
                else
                {
                    FontHelper.sKTypeface = null;
                    FontHelper.InitCustomFont();

                    if (FontHelper.sKTypeface != null)
                    {
                        typeface = FontHelper.sKTypeface;
                    }
                }
            }

            // This is reached when FontHelper has no typeface at all; if the embedded resource is
            // also null, null is returned.
            if (typeface == null)
            {
                //使用附带的字体
                var data = Properties.Resources.PingFang_Regular;
                if (data != null)
                {
                    var ms = new MemoryStream(data);
                    if (ms != null)
                    {
                        // The typeface is created from face index 0 of the embedded font data.
                        typeface = SkiaSharp.SKTypeface.FromStream(ms, 0);
                    }
                }
            }

            return typeface;
        }
    }
}

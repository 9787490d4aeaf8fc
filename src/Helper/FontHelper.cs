/*
 * Provides the fonts used when drawing label text. InitCustomFont loads an embedded font resource
 * into two shared static objects, a SkiaSharp typeface and a SixLabors font collection.
 * GetFontFamilie reads the family back from the collection and calls InitCustomFont first when the
 * collection is missing or lacks the expected family. A separate fixed table maps Chinese font
 * display names to English family names.
 */
using SixLabors.Fonts;
using SixLabors.ImageSharp.Drawing.Processing;
using SkiaSharp;
using Vellevia.SharePrint.Services.Properties;
using Vellevia.SharePrint.ShareModules.Helpers;

namespace Vellevia.SharePrint.Services.Helper
{
    public static class FontHelper
    {
        /// <summary>
        /// 字体集合
        /// </summary>
        public static FontCollection fontCollection = null;

        /// <summary>
        /// SKTypeface 使 SkiaSharp 的
        /// 一种类型（Typeface），它封装了字体的样式、字重、等字体属性
        /// </summary>
        public static SKTypeface sKTypeface = null;

        /// <summary>
        /// 字体字典
        /// </summary>
        private static readonly Dictionary<string, string> FontDic = new Dictionary<string, string>()
        {
            {"宋体","SimSun"},
            {"宋体（英文不等宽）","Simsun"},
            {"宋体（英文等宽）","NSimsun"},
            {"楷体","KaiTi"},
            {"楷体_GB2312","KaiTi_GB2312"},
            {"黑体","SimHei"},
            {"仿宋","FangSong"},
            {"仿宋_GB2312","FangSong_GB2312"},
            {"微软雅黑","Microsoft YaHei"},
            {"微软雅黑（细体）","Microsoft YaHei Light"},
            {"微软雅黑（粗体）","Microsoft YaHei Bold"},
            {"细明体","MingLiu"},
            {"新细明体","PMingLiU"},
            {"华文黑体","STHeiti"},
            {"华文仿宋","STFangsong"},
            {"华文楷体","STKaiti"},
            {"华文宋体","STSong"},
            {"华文新魏","STXinwei"},
            {"华文行楷","STXingkai"},
            {"华文隶书","STLiti"},
            {"华文琥珀","STHupo"},
            {"华文彩云","STCaiyun"},
            {"华文楷体_新","STKaiti2"},
            {"幼圆","YouYuan"},
            {"隶书","LiSu"},
            {"方正兰亭黑","FZLanTingHei"},
            {"方正黑体","FZHei-B01S"},
            {"方正仿宋","FZFangSong-Z01S"},
            {"方正楷体","FZKai-Z03S"},
            {"方正新楷体","FZXinKai-Z03S"},
            {"方正书宋","FZShuSong-Z01S"},
            {"方正报宋","FZBaoSong-Z01S"},
            {"方正隶书","FZLiShu-Z02S"},
            {"方正隶变","FZLiBian-Z02S"},
            {"方正大标宋","FZDaBiaoSong-Z01S"},
            {"汉仪中宋","HYZhongSong"},
            {"汉仪楷体","HYKaiTi"},
            {"汉仪行楷","HYXingKai"},
            {"汉仪黑体","HYHeiTi"},
            {"汉仪隶书","HYLiShu"},
            {"标准宋体","SimSun-ExtB"},
            {"微软雅黑（常规）","Microsoft YaHei Regular"},
            {"微软雅黑（加粗）","Microsoft YaHei Bold"},
        };

        /// <summary>
        /// 初始化自定义字体类。
        /// </summary>
        public static void InitCustomFont()
        {
            try
            {
                // Reloading is skipped only when both targets are filled: a typeface other than
                // the default and a collection with at least one family. If either is missing,
                // both are rebuilt and the previous collection is discarded.
                if (sKTypeface is not null
                    && sKTypeface != SKTypeface.Default
                    && fontCollection is not null
                    && fontCollection.Families is not null
                    && fontCollection.Families.Count() > 0)
                {
                    return;
                }

                // Both fields are reset before loading. If reading the resource throws, the catch
                // leaves an empty collection and the default typeface, and the next call tries
                // again.
                fontCollection = new FontCollection();
                sKTypeface = SKTypeface.Default;

                byte[] fontByte = Resources.PingFang_Regular;
                if (fontByte != null)  // 检查字体资源是否为空
                {
                    // Two separate MemoryStreams wrap the same bytes, so the typeface and the
                    // collection each read their own stream from its start.
                    Stream stream = new MemoryStream(fontByte);
                    if (stream is not null)
                    {
                        sKTypeface = SKTypeface.FromStream(stream);
                    }

                    Stream stream2 = new MemoryStream(fontByte);
                    if (stream2 is not null)
                    {
                        bool bHas = false;
                        foreach (var item in fontCollection.Families)
                        {
                            if (item.Name == "PingFang Regular")
                            {
                                bHas = true;
                            }
                        }
                        if (!bHas)
                        {
                            fontCollection.Add(stream2);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }
        }

        /// <summary>
        /// 获取指定字体族的名字
        /// </summary>
        public static FontFamily GetFontFamilie()
        {
            // Starts as the default FontFamily value, which callers get back when no matching
            // family is found or an exception is caught.
            FontFamily fontFamily = new FontFamily();
            try
            {
                if (fontCollection == null)
                {
                    InitCustomFont();
                }

                if (fontCollection is not null)
                {
                    var fontFamilies = fontCollection.Families;
                    bool bFind = false;
                    if (fontFamilies != null)
                    {
                        foreach (var item in fontFamilies)
                        {
                            // The match is a substring test on PingFang SC Regular; the lower-case
                            // comparison also accepts names that differ only in letter case.
                            if (item.Name.Contains("PingFang SC Regular") || item.Name.ToLower().Contains("pingfang sc regular"))
                            {
                                bFind = true;
                                break;
                            }
                        }
                    }

                    // When the family is absent, the collection is dropped, rebuilt once and
                    // searched again. There is no further retry, so a second miss returns the
                    // default value.
                    if (!bFind)
                    {
                        fontCollection = null;
                        InitCustomFont();
                    }

                    if (fontCollection is not null)
                    {
                        fontFamilies = fontCollection.Families;
                        if (fontFamilies != null)
                        {
                            foreach (var item in fontFamilies)
                            {
                                if (item.Name.Contains("PingFang SC Regular") || item.Name.ToLower().Contains("pingfang sc regular"))
                                {
                                    fontFamily = item;
                                    break;
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }

            return fontFamily;
        }

        /// <summary>
        /// 获取字体本地文件名称。
        /// </summary>
        /// <param name="fontName">指定字体的中文名称。</param>
        /// <returns>对应的英文字体名称。</returns>
        public static string GetFontLocalFileName(string fontName)
        {
            // A null name makes ContainsKey throw; the catch logs it and the method returns an
            // empty string, the same result as an unknown name.
            try
            {
                if (FontDic.ContainsKey(fontName))
                {
                    return FontDic[fontName];
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.ToString());
            }
            return "";
        }
    }
}

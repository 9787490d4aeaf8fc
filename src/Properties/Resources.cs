/*
 * Exposes embedded font resources as byte arrays and reads the manifest resource stream again on
 * each property access.
 */
using System.IO;
using System.Reflection;

namespace Vellevia.SharePrint.Services.Properties
{
    /// <summary>
    /// 嵌入资源：内置字体
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// 内置中文字体（字体族名含 "PingFang SC Regular"）
        /// </summary>
        public static byte[] PingFang_Regular => Read("PingFang_Regular");

        /// <summary>
        /// "Code EAN13" 条码字体
        /// </summary>
        public static byte[] ean13 => Read("ean13");

        private static byte[] Read(string name)
        {
            using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
            // A name that is not in the assembly's manifest yields null rather than an exception,
            // so callers must check the returned array.
            if (stream == null)
            {
                return null;
            }
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            return ms.ToArray();
        }
    }
}

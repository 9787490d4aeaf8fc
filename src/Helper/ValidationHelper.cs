/*
 * Parses numeric strings without throwing and returns 0 for null, empty, malformed or out-of-range
 * input, so a genuine 0 and a failure look the same to the caller.
 */
using System.Globalization;

namespace Vellevia.SharePrint.Services.Helper
{
    /// <summary>
    /// 数据验证类。
    /// </summary>
    public class ValidationHelper
    {
        /// <summary>
        /// 转化int
        /// </summary>
        /// <param name="value">原本的数据字符串。</param>
        /// <returns>转化后的int数值</returns>
        public static int IntParse(string value)
        {
            // TryParse uses the current culture and the default integer styles.
            if (int.TryParse(value, out int result))
                return result;
            else
                return 0;
        }


        /// <summary>
        /// 使用格式化字符串转化int
        /// </summary>
        /// <param name="value">原本的数据字符串。</param>
        /// <param name="style">数据转换格式。</param>
        /// <returns>转化后的int数值</returns>
        public static int IntParse(string value, NumberStyles style)
        {
            try
            {
                // The style argument controls what is accepted; e.g. "FF" with
                // NumberStyles.HexNumber gives 255. Any exception, including overflow, yields 0.
                return int.Parse(value, style);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 转化float
        /// </summary>
        public static float FloatParse(string value)
        {
            // Separators follow the current culture, so the same string can parse to different
            // values on machines with different culture settings.
            if (float.TryParse(value, out float result))
                return result;
            else
                return 0;
        }
    }
}

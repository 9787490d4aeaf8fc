/*
 * Turns a 12-digit string into the character sequence that the Code EAN13 barcode font draws as an
 * EAN-13 symbol. It appends the check digit, encodes the left half with a parity pattern chosen by
 * the first digit, and encodes the right half with a fixed character range.
 */
using System.Text;

namespace Vellevia.SharePrint.ShareModules.Helpers
{
    /// <summary>
    /// 条码字体编码
    /// </summary>
    public static class BarderHelper
    {
        /// <summary>
        /// 左侧6位的奇偶（A/B）组合，由首位数字决定
        /// </summary>
        private static readonly string[] Parity =
        {
            "AAAAAA", "AABABB", "AABBAB", "AABBBA", "ABAABB",
            "ABBAAB", "ABBBAA", "ABABAB", "ABABBA", "ABBABA"
        };

        /// <summary>
        /// 把12位数字转换为 "Code EAN13" 字体绘制的字符串（含校验位）；非12位数字返回空字符串
        /// </summary>
        public static string EAN13(string chaine)
        {
            if (string.IsNullOrEmpty(chaine) || chaine.Length != 12)
            {
                return "";
            }

            int sum = 0;
            for (int i = 0; i < 12; i++)
            {
                if (chaine[i] < '0' || chaine[i] > '9')
                {
                    return "";
                }
                sum += (chaine[i] - '0') * (i % 2 == 0 ? 1 : 3);
            }
            // For 123456789012 the weighted sum is 26 + 3×22 = 92, so the check digit is (10 − 2)
            // % 10 = 8. A sum ending in 0 gives 0 because of the outer modulo.
            string digits = chaine + (char)('0' + (10 - sum % 10) % 10);

            var code = new StringBuilder();
            code.Append(digits[0]);
            string parity = Parity[digits[0] - '0'];
            for (int i = 1; i <= 6; i++)
            {
                // Set A digits map to 'A' through 'J', and set B digits map to 'K' through 'T'.
                code.Append((char)((parity[i - 1] == 'A' ? 'A' : 'K') + (digits[i] - '0')));
            }
            code.Append('*');
            for (int i = 7; i <= 12; i++)
            {
                code.Append((char)('a' + (digits[i] - '0')));
            }
            code.Append('+');
            return code.ToString();
        }
    }
}

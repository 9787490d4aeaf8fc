/*
 * Guesses a file's type from its first bytes by comparing them with the fixed JPEG, PNG and PDF
 * signatures, and returns the matching extension or .unknown. Only the leading three or four bytes
 * are examined, so a truncated or damaged file with a correct header still matches.
 */
namespace Vellevia.SharePrint.Services.Helper
{
    public static class FileHelper
    {
        // JPEG 文件头为 0xFF, 0xD8, 0xFF
        private static readonly byte[] _jpegMagicBytes = { 0xFF, 0xD8, 0xFF };
        // PNG 文件头为 0x89, 0x50, 0x4E, 0x47
        private static readonly byte[] _pngMagicBytes = { 0x89, 0x50, 0x4E, 0x47 };
        // PDF 文件以 %PDF- 开头，十六进制表示为 0x25, 0x50, 0x44, 0x46
        private static readonly byte[] _pdfMagicBytes = { 0x25, 0x50, 0x44, 0x46 };

        /// <summary>
        /// 根据文件头检测文件类型。
        /// </summary>
        /// <param name="fileBytes">文件的字节内容。</param>
        /// <returns>文件类型可能性后缀。</returns>
        public static string GetFileType(byte[] fileBytes)
        {
            // The checks run JPEG, then PNG, then PDF. The three signatures begin with different
            // first bytes, so at most one can match and the order does not change the result. An
            // empty array fails every length check and yields .unknown, while a null array throws
            // when Length is read.
            if (IsJpeg(fileBytes))
                return ".jpg";
            if (IsPng(fileBytes))
                return ".png";
            if (IsPdf(fileBytes))
                return ".pdf";
            return ".unknown";
        }

        /// <summary>
        /// 检测 byte 数组是否为 JPEG 文件
        /// </summary>
        /// <param name="bytes">待检测的 byte 数组。</param>
        /// <returns>true 表示文件可能是 JPEG，false 表示否。</returns>
        private static bool IsJpeg(byte[] bytes)
        {
            // The length check comes first and short-circuits, so an array shorter than the
            // signature returns false instead of indexing out of range.
            return bytes.Length >= 3 &&
                   bytes[0] == _jpegMagicBytes[0] &&
                   bytes[1] == _jpegMagicBytes[1] &&
                   bytes[2] == _jpegMagicBytes[2];
        }

        /// <summary>
        /// 检测 byte 数组是否为 PNG 文件
        /// </summary>
        /// <param name="bytes">待检测的 byte 数组。</param>
        /// <returns>true 表示文件可能是 PNG，false 表示否。</returns>
        private static bool IsPng(byte[] bytes)
        {
            return bytes.Length >= 4 &&
                   bytes[0] == _pngMagicBytes[0] &&
                   bytes[1] == _pngMagicBytes[1] &&
                   bytes[2] == _pngMagicBytes[2] &&
                   bytes[3] == _pngMagicBytes[3];
        }

        /// <summary>
        /// 检测 byte 数组是否为 PDF 文件
        /// </summary>
        /// <param name="bytes">待检测的 byte 数组。</param>
        /// <returns>true 表示文件可能是 PDF，false 表示否。</returns>
        private static bool IsPdf(byte[] bytes)
        {
            return bytes.Length >= 4 &&
                   bytes[0] == _pdfMagicBytes[0] &&
                   bytes[1] == _pdfMagicBytes[1] &&
                   bytes[2] == _pdfMagicBytes[2] &&
                   bytes[3] == _pdfMagicBytes[3];
        }
    }
}

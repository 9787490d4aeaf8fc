/*
 * Tags an image, identified by its hash code, as containing a barcode.
 */
namespace Vellevia.SharePrint.ShareModules.Model
{
    /// <summary>
    /// 页面图片附加信息
    /// </summary>
    public class ImageExtend
    {
        public bool HasBarCode { get; set; }

        public int ImageHashCode { get; set; }
    }
}

/*
 * Holds one image-label entry of a JSON array message: an image URL, the label size in
 * millimetres, and print options. Width and Height bind to the JSON names imageWidth and
 * imageHeight. The other properties bind by their own names.
 */
using Newtonsoft.Json;

namespace Vellevia.SharePrint.Services.Model.CustomModel
{
    /// <summary>
    /// 图片URL标签（JSON 数组消息的一项）
    /// </summary>
    public class PageImageObject
    {
        public string ImageUrl { get; set; }

        /// <summary>
        /// 标签宽度（毫米）
        /// </summary>
        [JsonProperty("imageWidth")]
        public int Width { get; set; }

        /// <summary>
        /// 标签高度（毫米）
        /// </summary>
        [JsonProperty("imageHeight")]
        public int Height { get; set; }

        public decimal HorizontalNum { get; set; }

        public decimal VerticalNum { get; set; }

        public int Rotate { get; set; }

        public int Copies { get; set; }

        public float Gap { get; set; }

        public int PaperType { get; set; }

        /// <summary>
        /// 打印浓度
        /// </summary>
        public int Density { get; set; }
    }
}

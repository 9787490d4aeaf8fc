namespace Vellevia.SharePrint.Services.Enum
{
    /// <summary>
    /// 图片布局
    /// </summary>
    public enum ImageLayout
    {
        /// <summary>
        /// 按比例缩放居中
        /// </summary>
        Center,

        /// <summary>
        /// 裁剪到绘制区域
        /// </summary>
        Cut
    }
}

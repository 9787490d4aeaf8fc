namespace Vellevia.SharePrint.ShareModules.Model
{
    /// <summary>
    /// 打印设置（可保存为 INI 文件）
    /// </summary>
    public class SDKPrintSet
    {
        /// <summary>
        /// 打印方向：0 正常，1 180°倒置，2 逆时针横向，3 正方向横向
        /// </summary>
        public int Direction { get; set; }

        public int Speed { get; set; }

        /// <summary>
        /// 打印浓度
        /// </summary>
        public int Deepness { get; set; }

        public float Gap { get; set; }

        public int PaperType { get; set; }

        /// <summary>
        /// 份数
        /// </summary>
        public int Copy { get; set; } = 1;

        /// <summary>
        /// 逐份打印
        /// </summary>
        public bool OneByOne { get; set; }

        /// <summary>
        /// 每毫米点数
        /// </summary>
        public float DPI { get; set; } = 8;

        /// <summary>
        /// 标签宽度（毫米）
        /// </summary>
        public float Width { get; set; }

        /// <summary>
        /// 标签高度（毫米）
        /// </summary>
        public float Height { get; set; }

        /// <summary>
        /// 最大打印点数（打印头宽度）
        /// </summary>
        public int MaxDotValue { get; set; }

        public int Rotate { get; set; }

        public float OffsetH { get; set; }

        public float OffsetV { get; set; }

        /// <summary>
        /// 材料宽度（毫米）
        /// </summary>
        public float MaterialWidthmm { get; set; }

        /// <summary>
        /// 材料高度（毫米）
        /// </summary>
        public float MaterialHeightmm { get; set; }

        /// <summary>
        /// 打印高度（点）
        /// </summary>
        public int PrintHeightdot { get; set; }

        /// <summary>
        /// 切刀方式：0、1、2
        /// </summary>
        public int CutType { get; set; }
    }
}

namespace Vellevia.SharePrint.Services.Model
{
    /// <summary>
    /// 设备信息
    /// </summary>
    public class DeviceInfo
    {
        public string DevicePath { get; set; }

        public string DeviceName { get; set; }

        /// <summary>
        /// 每毫米点数
        /// </summary>
        public float DPI { get; set; }

        /// <summary>
        /// 最大打印点数
        /// </summary>
        public int MaxDotValue { get; set; }
    }
}

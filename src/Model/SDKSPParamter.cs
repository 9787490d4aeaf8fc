using System.Collections.Generic;
using Vellevia.SharePrint.ShareModules.Model;

namespace Vellevia.SharePrint.Services.Model
{
    /// <summary>
    /// 打印请求参数（WebSocket 消息的 Content）
    /// </summary>
    public class SDKSPParamter
    {
        /// <summary>
        /// 设备路径，空字符串表示任意打印机
        /// </summary>
        public string DevicePath { get; set; } = "";

        /// <summary>
        /// 驱动打印机名称
        /// </summary>
        public string DeviceName { get; set; } = "";

        public string UserId { get; set; }

        /// <summary>
        /// 打印设置，为空时从配置文件读取
        /// </summary>
        public SDKPrintSet PrintSet { get; set; }

        public List<SDKPrintPage> PrintPages { get; set; }
    }
}

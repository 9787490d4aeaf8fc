/*
 * Exposes a POST action at api/Device/GetDevicePaths. It asks HIDPrintUtil for device paths and
 * wraps them in a Result: ResultCode 0 with the list on success, or -1 with an error message when
 * no list comes back.
 */
using Microsoft.AspNetCore.Mvc;

using System.Collections.Generic;

using Vellevia.SharePrint.Services.Model;

using Vellevia.SharePrint.Services.Util;

namespace Vellevia.SharePrint.Services.Controllers
{
    [Route("api/[controller]/[action]")]
    public class DeviceController : ControllerBase
    {
        /// <summary>
        /// 获取设备路径
        /// </summary>     
        [HttpPost]
        public Result<List<string>> GetDevicePaths()
        {
            Result<List<string>> result = new Result<List<string>>();
            var valueList = HIDPrintUtil.GetDevicePaths();
            result.ResultCode = 0;
            // Only null counts as failure, so an empty list is still returned with ResultCode 0.
            if (valueList == null)
            {
                result.ErrorMsg = "获取设备路径失败";
                result.ResultCode = -1;
                return result;
            }
            result.ResultValue = valueList;
            return result;
        }
    }
}

/*
 * Progress report for a print job: the requesting user, a state, description and error text, and
 * printed versus total page counts. DeviceState lists the three states.
 */
namespace Vellevia.SharePrint.Services.Model
{
    /// <summary>
    /// 打印结果
    /// </summary>
    public class PrintResult
    {
        public string UserId { get; set; }

        public DeviceState State { get; set; }

        public string PrintDes { get; set; }

        public string ErrorMsg { get; set; }

        public int DevPrintedPageCount { get; set; }

        public int PrintPageTotalCount { get; set; }
    }

    /// <summary>
    /// 打印状态
    /// </summary>
    public enum DeviceState
    {
        Waiting,
        CheckDevice,
        Completed
    }
}

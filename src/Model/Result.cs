/*
 * Generic response wrapper that pairs a result code and an error message with a typed value.
 */
namespace Vellevia.SharePrint.Services.Model
{
    /// <summary>
    /// 响应结果：ResultCode 0 成功，-1 失败
    /// </summary>
    public class Result<T>
    {
        public int ResultCode { get; set; }

        public string ErrorMsg { get; set; }

        public T ResultValue { get; set; }
    }
}

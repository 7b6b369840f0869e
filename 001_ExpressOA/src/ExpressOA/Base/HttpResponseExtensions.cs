/*
 * Stops a page's later output by swapping the response body for Stream.Null, which discards
 * further writes.
 */
namespace ExpressOA.Base
{
    /// <summary>
    /// 响应的扩展
    /// </summary>
    public static class HttpResponseExtensions
    {
        /// <summary>
        /// 结束响应：跳转或状态已设好，页面其后输出的内容不再发送
        /// </summary>
        public static void End(this HttpResponse response)
        {
            response.Body = Stream.Null;
        }
    }
}

/*
 * Merges a request's query string and form fields into one FormCollection, with a form value
 * replacing a query value that has the same key. RedirectRequestURL does not redirect; it only
 * writes the completion path to the flow log.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 请求参数（查询串与表单合并）与转到完成页
    /// </summary>
    public static class Http
    {
        /// <summary>
        /// Builds a new FormCollection on each call and leaves the request's own collections
        /// unchanged.
        /// </summary>
        public static T RequestParams<T>(HttpContext context) where T : FormCollection
        {
            // Query values go in first so the loop below overwrites any key that was also posted;
            // for example, ?a=1 with form field a=2 gives a=2.
            Dictionary<string, StringValues> values = context.Request.Query.ToDictionary(item => item.Key, item => item.Value);
            if (context.Request.HasFormContentType)
                foreach (var item in context.Request.Form)
                    values[item.Key] = item.Value;
            return (T)new FormCollection(values);
        }

        /// <summary>
        /// 创建完成后转到完成页 path：本程序没有完成页，新工作已由 FlowHelper.Save 确认，只记入日志
        /// </summary>
        public static void RedirectRequestURL(HttpContext context, string query, string path)
        {
            // The user name is null when there is no identity, and path and query are joined as
            // given, with no separator added.
            FlowLogsHelper.Write(context.User?.Identity?.Name, path + query);
        }
    }
}

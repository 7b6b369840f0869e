/*
 * Reads one request value by key, preferring a posted form field over the query string.
 */
namespace Brasator.Web
{
    /// <summary>
    /// 请求中的值
    /// </summary>
    public static class FormValue
    {
        /// <summary>
        /// 提交的表单或查询串中的值（先表单）；都没有时为空字符串
        /// </summary>
        public static string ValString(HttpRequest request, string key)
        {
            // HasFormContentType is tested first because reading Form on other content types
            // throws. Repeated keys come back comma-joined.
            if (request.HasFormContentType && request.Form.ContainsKey(key))
            {
                return request.Form[key].ToString();
            }
            return request.Query[key].ToString();
        }
    }
}

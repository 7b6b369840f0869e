/*
 * Reads one value of the current HTTP request and prefers a posted form field over a query-string
 * field with the same key. Form is read only when the content type is a form, since Request.Form
 * throws otherwise; several values are joined with commas.
 */
namespace ExpressOA.Code
{
    /// <summary>
    /// 请求辅助
    /// </summary>
    public static class Helper
    {
        public static class Util
        {
            /// <summary>
            /// 当前请求的值：先取提交的表单，没有时取查询串；都没有时为 null
            /// </summary>
            public static object GetFormValue(string key)
            {
                HttpRequest request = Context.HttpContext?.Request;
                if (request == null)
                {
                    return null;
                }
                if (request.HasFormContentType && request.Form.ContainsKey(key))
                {
                    return request.Form[key].ToString();
                }
                return request.Query.ContainsKey(key) ? request.Query[key].ToString() : null;
            }
        }
    }
}

using Brasator.FlowCore;

namespace ExpressOA.Base
{
    /// <summary>
    /// 移动页面公用方法
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// 数据库连接字符串（设置 ConnectionStrings:Default）
        /// </summary>
        public static string InitConnectString()
        {
            return global::FlowCore.DbConfig.ConnectionString;
        }

        /// <summary>
        /// 当前登录用户的数字编号（org_user.id）
        /// </summary>
        public static string getUserId(HttpContext httpContext)
        {
            return httpContext.User.Identity?.Name ?? "";
        }

        /// <summary>
        /// 字符串转整数，不能转换时返回缺省值
        /// </summary>
        public static int ConvertStrToInt(string strValue, int defaultValue)
        {
            return int.TryParse(strValue, out int intValue) ? intValue : defaultValue;
        }

        public static int ConvertStrToInt32(string strValue, int defaultValue)
        {
            return ConvertStrToInt(strValue, defaultValue);
        }

        /// <summary>
        /// 读取请求：rawPostData 为提交的表单（或查询串），message 为 "200" 表示已登录可处理
        /// </summary>
        public static void requestParam(HttpContext httpContext, ref string strSql, ref string strWhere, ref string rawPostData, ref string message)
        {
            HttpRequest request = httpContext.Request;
            rawPostData = request.HasFormContentType
                ? string.Join("&", request.Form.Select(item => item.Key + "=" + Uri.EscapeDataString(item.Value.ToString())))
                : request.QueryString.Value?.TrimStart('?') ?? "";
            message = httpContext.User.Identity?.IsAuthenticated == true ? "200" : "401";
        }

        /// <summary>
        /// 取提交的参数：先表单，后查询串；没有时为空字符串
        /// </summary>
        public static string getHtmlParam(HttpContext httpContext, string strName)
        {
            HttpRequest request = httpContext.Request;
            string strValue = request.HasFormContentType ? request.Form[strName].ToString() : "";
            return string.IsNullOrEmpty(strValue) ? request.Query[strName].ToString() : strValue;
        }

        /// <summary>
        /// 提示信息：记入 HttpContext.Items["AppMessage"]，由页面显示
        /// </summary>
        public static void Alert(HttpContext httpContext, string strMessage)
        {
            httpContext.Items["AppMessage"] = httpContext.Items["AppMessage"] + MobileWebPageHelper.AppMessage(strMessage);
        }

        /// <summary>
        /// 提示信息后回到目标窗口（页面不带脚本，与 Alert 相同）
        /// </summary>
        public static void jsAlertClientCallBack(HttpContext httpContext, string strMessage, string strTarget)
        {
            Alert(httpContext, strMessage);
        }
    }
}

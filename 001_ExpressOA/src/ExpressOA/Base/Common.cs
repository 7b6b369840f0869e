/*
 * Static helpers for the mobile pages. They read request parameters and login state from an
 * HttpContext, convert strings and values to numbers or formatted dates with fallbacks, and
 * collect page messages in HttpContext.Items. They also read AppSettings values and build email
 * attachment links from the sys_file view. The conversion helpers route through ConvertStrToInt or
 * ConvertStrToLong, and the database helpers all connect through InitConnectString. The settings
 * fields are read once, when the class is first used.
 */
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
            // fileCount and fileEmailLinks both connect through this value, so changing it changes
            // which database they query.
            return global::FlowCore.DbConfig.ConnectionString;
        }

        /// <summary>
        /// 当前登录用户的数字编号（org_user.id）
        /// </summary>
        public static string getUserId(HttpContext httpContext)
        {
            // The identity name is used as the user number. A request whose identity has no name
            // gets an empty string, which the numeric converters and initFile turn into 0.
            return httpContext.User.Identity?.Name ?? "";
        }

        /// <summary>
        /// 字符串转整数，不能转换时返回缺省值
        /// </summary>
        public static int ConvertStrToInt(string strValue, int defaultValue)
        {
            // Any text that int.TryParse rejects returns defaultValue, including null, empty,
            // "1.5" or a value above int.MaxValue. For example, ("42", -1) gives 42 and ("abc",
            // -1) gives -1.
            return int.TryParse(strValue, out int intValue) ? intValue : defaultValue;
        }

        public static int ConvertStrToInt32(string strValue, int defaultValue)
        {
            // Gives the same result as ConvertStrToInt because it calls the same parser.
            return ConvertStrToInt(strValue, defaultValue);
        }

        /// <summary>
        /// 读取请求：rawPostData 为提交的表单（或查询串），message 为 "200" 表示已登录可处理
        /// </summary>
        public static void requestParam(HttpContext httpContext, ref string strSql, ref string strWhere, ref string rawPostData, ref string message)
        {
            HttpRequest request = httpContext.Request;
            // Form posts are rebuilt as key=value pairs joined by '&', with each value
            // URL-escaped; fields a=1 and b="x y" give "a=1&b=x%20y". Other requests pass the raw
            // query string without its leading '?'.
            rawPostData = request.HasFormContentType
                ? string.Join("&", request.Form.Select(item => item.Key + "=" + Uri.EscapeDataString(item.Value.ToString())))
                : request.QueryString.Value?.TrimStart('?') ?? "";
            // Callers compare message with "200" to decide whether to go on. Any unauthenticated
            // request, or one with no identity, gets "401".
            message = httpContext.User.Identity?.IsAuthenticated == true ? "200" : "401";
        }

        /// <summary>
        /// 取提交的参数：先表单，后查询串；没有时为空字符串
        /// </summary>
        public static string getHtmlParam(HttpContext httpContext, string strName)
        {
            HttpRequest request = httpContext.Request;
            string strValue = request.HasFormContentType ? request.Form[strName].ToString() : "";
            // An empty form field counts as absent, so a query-string value with the same name
            // wins. When neither source has the name, the result is an empty string.
            return string.IsNullOrEmpty(strValue) ? request.Query[strName].ToString() : strValue;
        }

        /// <summary>
        /// 提示信息：记入 HttpContext.Items["AppMessage"]，由页面显示
        /// </summary>
        public static void Alert(HttpContext httpContext, string strMessage)
        {
            // Each call appends to any message already stored, so several calls in one request
            // show every message in call order. A missing item adds nothing in front.
            httpContext.Items["AppMessage"] = httpContext.Items["AppMessage"] + MobileWebPageHelper.AppMessage(strMessage);
        }

        /// <summary>
        /// 提示信息后回到目标窗口（页面不带脚本，与 Alert 相同）
        /// </summary>
        public static void jsAlertClientCallBack(HttpContext httpContext, string strMessage, string strTarget)
        {
            // The message is queued through Alert, so it appears wherever the page shows
            // AppMessage.
            Alert(httpContext, strMessage);
        }
            /// <summary>
        /// 请求的最大字节数（与 Kestrel 的缺省相同）
        /// </summary>
        public static long MaxRequestBodySize = 30000000L;

        /// <summary>
        /// 小于此字节数的图片附件直接显示原图，否则显示缩略图
        /// </summary>
        public static long file_thumb_size = 1024 * 1024;

        /// <summary>
        /// 文件服务器地址（设置 AppSettings:fileHttps，缺省为本站）
        /// </summary>
        public static string fileHttps = Belsalia.FlowCore.AppSettings.Configuration()?["AppSettings:fileHttps"] ?? "";

        /// <summary>
        /// 缩略图服务器路径（设置 AppSettings:dravavanThumbServer1，缺省为本站）
        /// </summary>
        public static string dravavanThumbServer1 = Belsalia.FlowCore.AppSettings.Configuration()?["AppSettings:dravavanThumbServer1"] ?? "";

        /// <summary>
        /// 字符串转长整数，不能转换时返回缺省值
        /// </summary>
        public static long ConvertStrToLong(string strValue, long defaultValue)
        {
            // Uses the same fallback rule as ConvertStrToInt with the long range. fileCount,
            // fileEmailLinks and initFile use it, so a non-numeric id becomes 0.
            return long.TryParse(strValue, out long lngValue) ? lngValue : defaultValue;
        }

        /// <summary>
        /// 值转整数，不能转换时返回缺省值
        /// </summary>
        public static int ConvertToInt32(object value, int defaultValue)
        {
            // null and DBNull become an empty string, which fails parsing and returns
            // defaultValue. Other values are parsed from their ToString, so a boxed 7 gives 7 and
            // a boxed 7.5 gives defaultValue.
            return ConvertStrToInt(value == null || value is DBNull ? "" : value.ToString(), defaultValue);
        }

        /// <summary>
        /// 日期时间按格式输出，不是日期时为空
        /// </summary>
        public static string FormatDateTime(object value, string format)
        {
            // A DateTime is formatted directly. Anything else is parsed from its string form with
            // current-culture rules, and null or unparsable input returns an empty string.
            return value is DateTime dtm ? dtm.ToString(format) : DateTime.TryParse(value?.ToString(), out dtm) ? dtm.ToString(format) : "";
        }

        /// <summary>
        /// 应用设置的值（设置节 AppSettings），没有时为空字符串
        /// </summary>
        public static object getAppSetting(string key)
        {
            // Returns an empty string when configuration is unavailable or the key is missing, so
            // callers can call ToString on the result without a null check.
            return Belsalia.FlowCore.AppSettings.Configuration()?["AppSettings:" + key] ?? "";
        }

        /// <summary>
        /// 邮件文件（视图 sys_file）的个数，fileId 为邮件的文件编号
        /// </summary>
        public static long fileCount(string fileId)
        {
            // A non-numeric fileId becomes 0 and is queried as file_id 0. The scalar count is
            // converted to long.
            return Convert.ToInt64(Brasator.FlowCore.Data.SqlHelper.ExecuteScalar(InitConnectString(), CommandType.Text, "SELECT count(*) FROM sys_file WHERE file_id = @file_id",
                new Microsoft.Data.SqlClient.SqlParameter("@file_id", ConvertStrToLong(fileId, 0))));
        }

        /// <summary>
        /// 邮件附件的下载链接：key 为 "模块_文件编号"（文件编号即邮件编号），fileName 为文件名；count 为该邮件的文件数
        /// </summary>
        public static string fileEmailLinks(long count, string key, string fileName)
        {
            // Builds the plain text link, with no thumbnail and no size text.
            return fileEmailLinks(count, key, fileName, "", "", "");
        }

        /// <summary>
        /// 邮件附件的下载链接；有缩略图地址时显示缩略图，size 为显示的大小
        /// </summary>
        public static string fileEmailLinks(long count, string key, string fileName, string thumbHeight, string thumbWidth, string size)
        {
            // The file id is the text after the first '_', so "mail_123" gives 123. With no '_',
            // IndexOf returns -1 and the whole key is parsed; a null or non-numeric key gives 0.
            long lngFileId = ConvertStrToLong((key ?? "").Substring((key ?? "").IndexOf('_') + 1), 0);
            // When several rows share the file id and name, the smallest ufile_id is linked, so
            // duplicate names resolve to one attachment.
            object id = Brasator.FlowCore.Data.SqlHelper.ExecuteScalar(InitConnectString(), CommandType.Text,
                "SELECT min(ufile_id) FROM sys_file WHERE file_id = @file_id AND filename = @filename",
                new Microsoft.Data.SqlClient.SqlParameter("@file_id", lngFileId), new Microsoft.Data.SqlClient.SqlParameter("@filename", fileName ?? ""));
            // min() over no rows returns NULL, so an unknown file yields no markup at all.
            if (id == null || id is DBNull)
                return "";
            // The file name is URL-escaped in the href and HTML-encoded as the link text; "a
            // b.pdf" links to /attachment/{id}/a%20b.pdf.
            string strLink = "<a href=\"/attachment/" + id + "/" + Uri.EscapeDataString(fileName) + "\">" + HttpUtility.HtmlEncode(fileName) + "</a>";
            // A non-empty thumbHeight is written, attribute-encoded, as the img src of a second
            // link to the same file. That image link is placed before the text link.
            if (!string.IsNullOrEmpty(thumbHeight))
                strLink = "<a href=\"/attachment/" + id + "/" + Uri.EscapeDataString(fileName) + "\"><img src=\"" + HttpUtility.HtmlAttributeEncode(thumbHeight) + "\" alt=\"\" /></a>" + strLink;
            // count is emitted only as the data-count attribute. size, when given, is HTML-encoded
            // into a trailing span.
            return "<p class=\"email-file\" data-count=\"" + count + "\">" + strLink + (string.IsNullOrEmpty(size) ? "" : " <span>" + HttpUtility.HtmlEncode(size) + "</span>") + "</p>";
        }

        /// <summary>
        /// 附件链接之间的分隔
        /// </summary>
        public static string FileSplit(string strLinks)
        {
            // Appends a newline after non-empty link text so successive lists stay apart. Empty
            // input stays empty rather than adding a blank line.
            return string.IsNullOrEmpty(strLinks) ? "" : strLinks + "\n";
        }

        /// <summary>
        /// 准备用户写邮件用的附件目录
        /// </summary>
        public static void initFile(string userId)
        {
            // Only positive numeric ids create a folder. The parsed number goes into the path, so
            // "007" maps to .../attachment_email/7/file, and Directory.CreateDirectory leaves an
            // existing folder as it is.
            if (ConvertStrToLong(userId, 0) > 0)
                Directory.CreateDirectory(global::ExpressOA.Common.SystemConfig.AttachmentPath + "/attachment_email/" + ConvertStrToLong(userId, 0) + "/file");
        }
    }
}

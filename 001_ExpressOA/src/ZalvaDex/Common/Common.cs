using System.Text.RegularExpressions;

namespace ZalvaDex.Common
{
    /// <summary>
    /// 内容管理页面的公用方法（页面以 using static 引用）。strSql、txtLogContent 按请求各自保存。
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// AsyncLocal gives each request's async flow its own value, where a plain static field
        /// would be shared by concurrent requests. A value set inside an awaited child flow does
        /// not carry back to the caller.
        /// </summary>
        private static readonly AsyncLocal<string> sql = new AsyncLocal<string>();
        private static readonly AsyncLocal<string> logContent = new AsyncLocal<string>();

        /// <summary>
        /// 当前请求正在组织的 SQL
        /// </summary>
        public static string strSql
        {
            get { return sql.Value; }
            set { sql.Value = value; }
        }

        /// <summary>
        /// 当前请求的审计日志内容
        /// </summary>
        public static string txtLogContent
        {
            get { return logContent.Value; }
            set { logContent.Value = value; }
        }

        public const string strCurrDateSql = "CURRENT_DATE";
        public const string strCurrTimeSql = "LOCALTIMESTAMP";
        public const string strLineBreak = "\n";
        public const string strBackendName = "ExpressOA";

        /// <summary>
        /// 当前组织、当前用户的 Cookie 名
        /// </summary>
        public const string strCurrentOrgId = "CurrentOrgId";
        public const string strCurrentUserGId = "CurrentUserGid";

        /// <summary>
        /// 今天（yyyy-MM-dd）
        /// </summary>
        public static string strCurrDate
        {
            // Uses the server's local clock, not UTC.
            get { return DateTime.Now.ToString("yyyy-MM-dd"); }
        }

        /// <summary>
        /// 文件存储方式名称
        /// </summary>
        public static string strStorageType
        {
            // Enum name, either "Aliyun" or "Local".
            get { return GVariable.strStorageType.ToString(); }
        }

        /// <summary>
        /// 新的 36 位 guid
        /// </summary>
        public static string GetGuid
        {
            // Default "D" format: 36 characters with hyphens.
            get { return Guid.NewGuid().ToString(); }
        }

        /// <summary>
        /// 放入 SQL 单引号字符串的值（单引号双写）；null 为空字符串
        /// </summary>
        public static string ToSafeSQL(string strValue)
        {
            // Example: O'Brien becomes O''Brien.
            return (strValue ?? "").Replace("'", "''");
        }

        /// <summary>
        /// 放入 LIKE 模式的值：% 按原字符查找（页面也用它处理网址，故 _ 不转义）
        /// </summary>
        public static string ToSafeSQLForLike(string strValue)
        {
            // Quotes are doubled first, then % gets a backslash: 50% becomes 50\%. An _ still
            // matches any single character.
            return ToSafeSQL(strValue).Replace("%", "\\%");
        }

        /// <summary>
        /// 审计日志的 JSON
        /// </summary>
        public static string ToLogJson(object objValue)
        {
            return JsonConvert.SerializeObject(objValue);
        }

        /// <summary>
        /// 布尔值的数据库表示（1 / 0）
        /// </summary>
        public static int ToBoolInt(bool blnValue)
        {
            return blnValue ? 1 : 0;
        }

        /// <summary>
        /// 日期时间格式（PostgreSQL 的 TO_CHAR 格式与页面所写相同）
        /// </summary>
        public static string strSqlTimeFmt(string strFormat)
        {
            return strFormat;
        }

        /// <summary>
        /// 日期时间的 SQL 值；不能识别的为 NULL
        /// </summary>
        public static string ToTime(string strValue)
        {
            // Null, empty or unparsable input gives the bare word NULL; a parsed value comes back
            // already quoted as a TIMESTAMP literal.
            return DateTime.TryParse(strValue, out DateTime time) ? "TIMESTAMP '" + time.ToString("yyyy-MM-dd HH:mm:ss") + "'" : "NULL";
        }

        /// <summary>
        /// 去掉 HTML 中的脚本、内嵌框架与事件属性
        /// </summary>
        public static string RemoveDangerousHtml(string strHtml)
        {
            // Null returns "" and empty returns itself, so callers never get null back.
            if (string.IsNullOrEmpty(strHtml))
                return strHtml ?? "";
            // Paired tags go first, together with their contents; the lazy .*? stops at the first
            // matching close tag. Running the next step first would strip only the tags and leave
            // the script body as text.
            strHtml = Regex.Replace(strHtml, @"<(script|iframe|object|embed|style)\b[^>]*>.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strHtml = Regex.Replace(strHtml, @"<(script|iframe|object|embed)\b[^>]*/?>", "", RegexOptions.IgnoreCase);
            // Needs whitespace before on...= and handles double-quoted, single-quoted and unquoted
            // values.
            strHtml = Regex.Replace(strHtml, @"\son\w+\s*=\s*(""[^""]*""|'[^']*'|[^\s>]+)", "", RegexOptions.IgnoreCase);
            // The original quote is kept and javascript: becomes #.
            return Regex.Replace(strHtml, @"(href|src)\s*=\s*([""']?)\s*javascript:", "$1=$2#", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// 删除本地上传根目录下的目录
        /// </summary>
        public static void DeleteDir(string strDir)
        {
            ZalvaDex.Utils.helper.DelDir(strDir);
        }

        /// <summary>
        /// 文章的文件清单："guid*文件名,...|"（文章的文件都是公开附件）
        /// </summary>
        public static string FetchStorageFileList(string strKey, string strModule, string strFunc, long id, bool publicOnly = false)
        {
            // Only id selects the files. The result always ends with "|", so no files gives just
            // "|".
            string strFiles = string.Join(",", ExpressOA.Models.CmsPosts.Files(id).Rows.Cast<DataRow>().Select(r => r["file_guid"] + "*" + r["name"]));
            return strFiles + "|";
        }

        /// <summary>
        /// 富文本中引用的文章文件："附件清单|临时 guid"
        /// </summary>
        public static string FetchHtmlFileList(ref string strRichtext, string strPath)
        {
            // id is the first path segment that parses as a number: /cms/post/42/edit gives 42.
            // With no such segment, id is 0.
            long.TryParse(strPath.Split('/', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(s => long.TryParse(s, out _)), out long id);
            // TrimEnd then re-append, so exactly one "|" separates the list from the new guid.
            return FetchStorageFileList("", "cms", "post", id, true).TrimEnd('|') + "|" + GetGuid;
        }

        /// <summary>
        /// 新文件名
        /// </summary>
        public static string MakeSureNewFileName(string strTypeId, string strDiskFile, string strExt)
        {
            // Example: abc and pdf give abc.pdf.
            return strDiskFile + "." + strExt;
        }

        /// <summary>
        /// 当前用户是否系统管理员
        /// </summary>
        public static bool IsAdminRdlv()
        {
            return Jdge.IsAdmin();
        }
    }
}

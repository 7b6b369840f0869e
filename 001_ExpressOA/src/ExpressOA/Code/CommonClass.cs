/*
 * Backs the notice and study-article management pages with helpers that run PostgreSQL SQL through
 * SqlHelper on the connection from Base.Common.InitConnectString. Every stored-function call goes
 * through CallProcedure, which renames parameters by position and passes them as named text
 * arguments. The ExecuteStoreProcedure variants then read a number, a total count or the whole
 * table from the result. Uploads are checked here and stored by CmsPosts. Files uploaded under a
 * temporary id are moved to the post by RenameUploadFile once the post id exists. User-dependent
 * methods read Base.UserInfo.Current, so outside a request they see empty ids.
 */
using System.Text;
using Brasator.FlowCore;
using Brasator.FlowCore.Data;
using ExpressOA.Models;
using Microsoft.Data.SqlClient;

namespace ExpressOA.Code
{
    /// <summary>
    /// 通知公告、学习天地管理页面的公用方法：存储过程（schema.sql 中的同名 PostgreSQL 函数）、附件、通知与日志
    /// </summary>
    public static class CommonClass
    {
        /// <summary>
        /// Fetched on every access rather than cached.
        /// </summary>
        private static string Conn
        {
            get { return Base.Common.InitConnectString(); }
        }

        /// <summary>
        /// Null outside a request; Get_Full_Path checks for this.
        /// </summary>
        private static HttpContext Http
        {
            get { return Context.HttpContext; }
        }

        /// <summary>
        /// 以参数名调用函数：SELECT * FROM proc(name => 值::text, ...)
        /// </summary>
        private static DataTable CallProcedure(string strProcedure, SqlParameter[] sqlParameters)
        {
            // Each value is renamed by position to @p0, @p1 and so on. DateTime values become
            // "yyyy-MM-dd HH:mm:ss" text and nulls become DBNull, since every argument is sent as
            // text.
            SqlParameter[] parameters = (sqlParameters ?? []).Select((p, i) => new SqlParameter("@p" + i, p.Value is DateTime time ? time.ToString("yyyy-MM-dd HH:mm:ss") : p.Value ?? DBNull.Value)).ToArray();
            // Original names without "@" become named arguments, so @post_id and @user_id give
            // "post_id => @p0::text, user_id => @p1::text". The names must match the function's
            // parameters, and those parameters must accept text.
            string strArguments = string.Join(", ", (sqlParameters ?? []).Select((p, i) => p.ParameterName.TrimStart('@') + " => @p" + i + "::text"));
            // A null parameter array gives "SELECT * FROM proc()". Only the first result table is
            // returned.
            return SqlHelper.ExecuteDataset(Conn, CommandType.Text, "SELECT * FROM " + strProcedure + "(" + strArguments + ")", parameters).Tables[0];
        }

        /// <summary>
        /// 执行存储过程：返回其结果（数字）；没有结果为 0
        /// </summary>
        public static int ExecuteStoreProcedure(string strProcedure, SqlParameter[] sqlParameters)
        {
            DataTable dtb = CallProcedure(strProcedure, sqlParameters);
            // The first cell is read as text and parsed: "42" gives 42, while no rows, no columns,
            // NULL, "3.5" or other text give 0.
            return dtb.Rows.Count == 0 || dtb.Columns.Count == 0 || !int.TryParse(Convert.ToString(dtb.Rows[0][0]), out int intResult) ? 0 : intResult;
        }

        /// <summary>
        /// 执行存储过程；blnReturnId 时返回新记录的编号
        /// </summary>
        public static int ExecuteStoreProcedure(string strProcedure, SqlParameter[] sqlParameters, bool blnReturnId)
        {
            // Returns the same first cell, so the function itself must put the new id in its first
            // column.
            return ExecuteStoreProcedure(strProcedure, sqlParameters);
        }

        /// <summary>
        /// 存储过程结果的总条数（total_count 列，没有时为行数）
        /// </summary>
        public static long ExecuteStoreProcedure_Count(string strProcedure, SqlParameter[] sqlParameters)
        {
            DataTable dtb = CallProcedure(strProcedure, sqlParameters);
            // A paged result of 15 rows with total_count 230 gives 230. Without that column, 15
            // rows give 15, and no rows gives 0 either way.
            return dtb.Columns.Contains("total_count") && dtb.Rows.Count > 0 ? Convert.ToInt64(dtb.Rows[0]["total_count"]) : dtb.Rows.Count;
        }

        public static DataTable ExecuteStoreProcedureToDataTable(string strProcedure, SqlParameter[] sqlParameters)
        {
            // Rows and column names come back exactly as the function returns them.
            return CallProcedure(strProcedure, sqlParameters);
        }

        /// <summary>
        /// 文章的下一个编号
        /// </summary>
        public static long GetMaxId()
        {
            // The maximum id plus one; an empty table gives 1.
            return Convert.ToInt64(SqlHelper.ExecuteScalar(Conn, CommandType.Text, "SELECT COALESCE(MAX(post_id), 0) + 1 FROM org_cms_post"));
        }

        /// <summary>
        /// 表单的审批流程：文章不经流程
        /// </summary>
        public static string GetWorkflowIdByCode(int intFormId, string strCompanyId)
        {
            return "";
        }

        /// <summary>
        /// 当前用户的部门、编号与姓名
        /// </summary>
        public static (string, string, string) GetUserBaseDataByAction(string strAction)
        {
            Base.UserInfo user = Base.UserInfo.Current;
            // The tuple order is department, numeric user id, name.
            return (user.strDeptId, user.strUserID, user.strUserName);
        }

        /// <summary>
        /// 通知发布对象：ToId 中各部门的人员各收到一条待阅通知（链接为 Url）；返回错误信息，成功为空
        /// </summary>
        public static string PostMessage(long RefId, string RefCode, string FlowId, string From, string FromName, string ToId, string ToName, string Comment,
            string action, string ActionType, int FormId, string FormName, string Url, string path, string status, string subject, string body, string UniqueId, string action12)
        {
            Base.UserInfo user = Base.UserInfo.Current;
            // Inserts one row per matching org_user. ToId items are compared as exact text with
            // dept_id, and an empty ToId targets every user. The sender is excluded by numeric id,
            // while from_user_id stores the login account. ToId "3,7" reaches everyone in
            // departments 3 and 7 except the sender.
            SqlHelper.ExecuteNonQuery(Conn, CommandType.Text,
                "INSERT INTO org_notification (from_user_id, from_user_name, to_user_id, to_user_name, notification_type, notification_content, notification_url, related_id)" +
                " SELECT @from_user_id, @from_user_name, u.user_id, u.user_name, @type, @content, @url, @related_id FROM org_user u" +
                " WHERE (u.dept_id::text = ANY (string_to_array(@to_id, ',')) OR @to_id = '') AND u.id::text <> @from_id",
                new SqlParameter("@from_user_id", user.strLoginId), new SqlParameter("@from_user_name", user.strUserName), new SqlParameter("@type", FormName ?? "cms"),
                new SqlParameter("@content", subject ?? ""), new SqlParameter("@url", Url ?? ""), new SqlParameter("@related_id", RefId),
                new SqlParameter("@to_id", ToId ?? ""), new SqlParameter("@from_id", user.strUserID));
            // Always empty; a failed insert surfaces as an exception instead.
            return "";
        }

        /// <summary>
        /// 通知邮件正文
        /// </summary>
        public static string Get_MailBody(long lngRefId, string strCode, string strFormName, string strAction, string strMessage, string strUrl)
        {
            // The message and form name are HTML-encoded; ("Please read", "Notice", 12) gives
            // "<p>Please read</p><p><a href="url">Notice 12</a></p>".
            return "<p>" + System.Net.WebUtility.HtmlEncode(strMessage) + "</p><p><a href=\"" + strUrl + "\">" + System.Net.WebUtility.HtmlEncode(strFormName) + " " + lngRefId + "</a></p>";
        }

        /// <summary>
        /// 站内路径的完整地址
        /// </summary>
        public static string Get_Full_Path(string strPath)
        {
            HttpRequest request = Http?.Request;
            return request == null ? strPath : request.Scheme + "://" + request.Host + request.PathBase + "/" + (strPath ?? "").TrimStart('/');
        }

        /// <summary>
        /// 先上传的文件（以临时编号保存）归到文章
        /// </summary>
        public static void RenameUploadFile(string strUniqueId, string strPostId)
        {
            // Must run after the post is saved and has its id. Only rows of type 'cms' move;
            // others keep the temporary id.
            SqlHelper.ExecuteNonQuery(Conn, CommandType.Text, "UPDATE org_attachment SET attachment_id = @post_id WHERE attach_type = 'cms' AND attachment_id = @unique_id",
                new SqlParameter("@post_id", strPostId), new SqlParameter("@unique_id", strUniqueId));
        }

        /// <summary>
        /// 保存上传的文件为文章的附件：成功返回 1；失败返回 -1，strMessage 的第 6 段（以 "||" 分隔）为原因
        /// </summary>
        public static int UploadFile(string strRefId, int intFormId, ref string strMessage, IFormFile file, string strDeptId)
        {
            // Passes an empty operation value to the full overload.
            return UploadFile(strRefId, intFormId, ref strMessage, file, "", strDeptId);
        }

        public static int UploadFile(string strRefId, int intFormId, ref string strMessage, IFormFile file, string strOpr, string strDeptId)
        {
            // Rejects a non-numeric post id, an empty file, or one over 20 × 1048576 = 20971520
            // bytes.
            if (!long.TryParse(strRefId, out long postId) || file.Length <= 0 || file.Length > AppConstant.MAX_ATTACH_SIZE * 1048576)
            {
                // Splitting on "||" gives "0", four empty parts, then the reason as the sixth
                // part.
                strMessage = "0||||||||||upload failed: " + file.FileName;
                return -1;
            }
            // The file is handed to CmsPosts.SaveFiles as a one-element array under the parsed
            // post id.
            CmsPosts.SaveFiles(postId, [file]);
            return 1;
        }

        /// <summary>
        /// 记录错误
        /// </summary>
        public static void OutError(string strCode, string strSource, string strMessage, string strStackTrace, string strUrl, enumlogSaveType saveType)
        {
            // Logs only the source and message, under the current user's id with category "ERR".
            SysLogger.Log(Base.UserInfo.Current.strUserID, "ERR", strSource + ": " + strMessage);
        }

        /// <summary>
        /// 下拉框：模式 "&lt;#,值列,文字列,名称#&gt;" 换成表中的选项（表不存在时不加）
        /// </summary>
        public static void Initialize_ComboBox(string strPattern, string strTable, string[] strFields, string strWhere, string strOrder, ref string strMessage,
            HttpRequest request, string strPage, int intType, object objSelected, string CompanyId = "")
        {
            try
            {
                // The first selected column becomes the option value and the second the
                // HTML-encoded text.
                DataTable dtb = SqlHelper.ExecuteDataset(Conn, CommandType.Text, "SELECT " + string.Join(", ", strFields) + " FROM " + strTable + " WHERE " + strWhere + " ORDER BY " + strOrder).Tables[0];
                StringBuilder sb = new StringBuilder("<select>");
                foreach (DataRow row in dtb.Rows)
                    sb.Append("<option value=\"" + row[0] + "\">" + System.Net.WebUtility.HtmlEncode(Convert.ToString(row[1])) + "</option>");
                // Appended to strMessage, not replacing it.
                strMessage += sb.Append("</select>").ToString();
            }
            catch (Npgsql.PostgresException ex) when (ex.SqlState == "42P01" || ex.SqlState == "42703")
            {
                // 42P01 is an undefined table and 42703 an undefined column. The error is logged
                // and nothing is appended, while other errors still propagate.
                OutError("0", "Initialize_ComboBox " + strTable, ex.Message, "", "", enumlogSaveType.Internal_posting);
            }
        }

        /// <summary>
        /// 按条件取一个编号；表不存在时为 0
        /// </summary>
        public static long GetIdByCondition(string strColumn, string strTable, string strWhere)
        {
            try
            {
                // Only the first row's value is used; null from ExecuteScalar gives 0.
                return Convert.ToInt64(SqlHelper.ExecuteScalar(Conn, CommandType.Text, "SELECT " + strColumn + " FROM " + strTable + " WHERE " + strWhere) ?? 0L);
            }
            catch (Npgsql.PostgresException ex) when (ex.SqlState == "42P01" || ex.SqlState == "42703")
            {
                // The same missing table or column codes give 0; other errors propagate.
                return 0;
            }
        }

        /// <summary>
        /// 当前用户对文章可做的操作（"appr,edit,del," 的子集）：系统管理员全部，作者修改与删除
        /// </summary>
        public static string Get_Approve_List(string strFormCode, string strRefId)
        {
            if (Base.UserInfo.Current.IsAdmin)
                return AppConstant.mode_appr + "," + AppConstant.mode_edit + "," + AppConstant.mode_del + ",";
            object objAuthor = SqlHelper.ExecuteScalar(Conn, CommandType.Text, "SELECT 1 FROM org_cms_post WHERE post_id::text = @post_id AND user_id = @user_id",
                new SqlParameter("@post_id", strRefId ?? ""), new SqlParameter("@user_id", Base.UserInfo.Current.strUserID));
            // The author matches when org_cms_post.user_id equals the numeric user id; others get
            // "".
            return objAuthor == null ? "" : AppConstant.mode_edit + "," + AppConstant.mode_del + ",";
        }

        public static string Get_Approve_List(string strFormCode, string strRefId, string strWithAll)
        {
            // Gives the same result as the two-argument overload.
            return Get_Approve_List(strFormCode, strRefId);
        }

        /// <summary>
        /// WhatsApp 发送状态：没有设 WhatsApp 发送
        /// </summary>
        public static string GetWhatsAppSendStatus(string strCompanyId, string strDeptId, int FormId, string Type, string parentType, int IsType)
        {
            // Always "N" for any form.
            return AppConstant.No;
        }

        /// <summary>
        /// 新文件名（时间加随机数）
        /// </summary>
        public static string Get_FileName(string strFlag)
        {
            // 17 time digits plus a number from 1000 to 9998 (the upper bound is exclusive),
            // giving 21 characters.
            return DateTime.Now.ToString("yyyyMMddHHmmssfff") + Random.Shared.Next(1000, 9999);
        }

        /// <summary>
        /// 删除记录：每项 TableName、Name（条件列）、Value（条件值）；返回删除的条数，出错为 -1
        /// </summary>
        public static int DeleteFrom(List<Dictionary<string, string>> listFields)
        {
            int intCount = 0;
            // Each dictionary must have TableName, Name and Value keys, or the lookup throws.
            foreach (Dictionary<string, string> fields in listFields)
            {
                // The delete runs inside a CTE with RETURNING 1 so that count(*) reports the rows
                // removed. Single quotes in Value are doubled.
                intCount += Convert.ToInt32(SqlHelper.ExecuteScalar(Conn, CommandType.Text, "WITH d AS (DELETE FROM " + fields["TableName"] + " WHERE " + fields["Name"] +
                    " = '" + fields["Value"].Replace("'", "''") + "' RETURNING 1) SELECT count(*) FROM d"));
            }
            // The sum over all entries: deleting 3 rows and then 0 gives 3.
            return intCount;
        }

        /// <summary>
        /// 新的 guid（无连字符）
        /// </summary>
        public static string Get_Guid(string strFlag)
        {
            // 32 lowercase hex digits.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// 文章的附件清单："路径|文件名;;..."（路径为文件 guid）
        /// </summary>
        public static JsonResult Popular_CmsAttach(string strPostId)
        {
            // An unparseable id leaves postId at 0.
            long.TryParse(strPostId, out long postId);
            // Two files give "g1|a.pdf;;g2|b.doc;;", serialized as one JSON string.
            return new JsonResult(string.Concat(CmsPosts.Files(postId).Rows.Cast<DataRow>().Select(r => r["file_guid"] + "|" + r["name"] + ";;")));
        }

        /// <summary>
        /// 上传文件的本地路径
        /// </summary>
        public static string Get_Physical_Path(string strPath)
        {
            // The leading slash is trimmed because Path.Combine drops earlier segments when a
            // later one is rooted. The base is the process's current directory.
            return Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", (strPath ?? "").TrimStart('/'));
        }

        /// <summary>
        /// Each thread has its own copy, starting as null.
        /// </summary>
        [ThreadStatic]
        private static List<string> transaction;

        /// <summary>
        /// 开始一组一起提交的操作（本页的操作各自提交，此处只记下开始）
        /// </summary>
        public static int TransEnable(string strConnection)
        {
            // Starts a fresh list for this thread.
            transaction = new List<string>();
            return 0;
        }

        public static string Get_ConnectionString()
        {
            return Conn;
        }

        /// <summary>
        /// 设首页图片的存储过程
        /// </summary>
        public static string Get_HomePicture_Procedure()
        {
            return "sp_set_cms_home_picture";
        }

        /// <summary>
        /// 清除文章其余文件的首页图片标记（条件 strWhere 作用于文章附件）
        /// </summary>
        public static int Clear_HomePicture(string strPostId, string strWhere)
        {
            // strWhere is appended after the post condition, so it must begin with a connective
            // such as " AND". Returns the number of matching CmsFiles rows.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(Conn, CommandType.Text, "SELECT count(*) FROM CmsFiles WHERE PostId::text = @post_id " + strWhere,
                new SqlParameter("@post_id", strPostId ?? "")));
        }

        /// <summary>
        /// 文章操作日志
        /// </summary>
        public static int AppPostLog(string strPostId, string strUserId, string strModule, string strMessage, string strAction)
        {
            // Logs "action postId message" under strModule as the category.
            SysLogger.Log(strUserId, strModule, strAction + " " + strPostId + " " + strMessage);
            return 0;
        }

        public static int TransCommit()
        {
            // Resets this thread's list.
            transaction = null;
            return 0;
        }

        public static void TransCancel()
        {
            // Resets this thread's list.
            transaction = null;
        }
    }
}

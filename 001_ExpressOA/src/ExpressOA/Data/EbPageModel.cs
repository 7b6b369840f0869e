/*
 * Base class for the team Razor pages. It provides a lazily created database context and security
 * object, plus shared helpers. An EBClient from BasePagePreamble is passed into Query and
 * ExecuteNonQuery, which build SQL from text pieces and Parameter objects. Final then closes the
 * readers and disposes the client. Most reads are loaded into DataTables and returned as
 * IDataReader, so several results can be open at once. Other helpers cover temporary uploads, file
 * deletion, site settings, logging, and small HTML fragments for status, progress and paging.
 */
using System.Globalization;
using System.Net;
using System.Text;
using Brasator.FlowCore;
using Brasator.FlowCore.Data;
using Brasator.FlowCore.Office;
using LorveRio.Security;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Data.SqlClient;

namespace ExpressOA.Data
{
    /// <summary>
    /// 团队页面的基类：数据库客户端（EBClient）、拼接 SQL 的查询与执行、附件、状态与显示的公用方法
    /// </summary>
    public abstract class EbPageModel : PageModel
    {
        /// <summary>
        /// Both fields are created on first use by the properties below and then kept for the
        /// lifetime of the page instance.
        /// </summary>
        private EbDbContext dbContext;
        private EbSecurity security;

        /// <summary>
        /// 团队数据（EF，实体即视图）
        /// </summary>
        protected EbDbContext _dbContext => dbContext ??= EbDbContext.Create();

        /// <summary>
        /// 当前用户、单位与地点
        /// </summary>
        protected EbSecurity ebSecurity => security ??= new EbSecurity(HttpContext);

        protected string gclTitle = "";
        protected string gclNoPermission = "";

        /// <summary>
        /// 团队的进度状态
        /// </summary>
        private static readonly string[] TeamStatuses = { "Not Started", "In Progress", "Completed" };

        /// <summary>
        /// 页面开始：已登录时返回数据库客户端，否则为 null
        /// </summary>
        protected EBClient BasePagePreamble(EBClient ebClient)
        {
            // A client that was passed in is reused. Otherwise the identity name must parse as a
            // long user id, so an anonymous user or a non-numeric name gives null, which callers
            // have to check before using the client.
            return ebClient ?? (long.TryParse(User.Identity?.Name, out long lngUserId) ? new EBClient(lngUserId) : null);
        }

        protected bool Page_IsPostBack(EBClient ebClient)
        {
            // Any POST request counts as a postback, whatever its form content.
            return HttpMethods.IsPost(Request.Method);
        }

        /// <summary>
        /// 当前用户是否系统管理员（记入客户端）
        /// </summary>
        protected bool Page_IsAdmin(EBClient ebClient)
        {
            // The result is stored on the client so later code can read ebClient.IsAdmin without
            // asking again.
            ebClient.IsAdmin = CoreBusiness.IsUserAdmin();
            return ebClient.IsAdmin;
        }

        /// <summary>
        /// 附件存储目录不可用时的提示
        /// </summary>
        protected string Get_Storage_Error(ref EBClient ebClient)
        {
            try
            {
                // CreateDirectory does nothing when the folder already exists and throws when it
                // cannot be created, for example without permission. The exception message becomes
                // the returned text, while an empty string means storage is usable.
                Directory.CreateDirectory(OfficeStorage.OfficeFilesPath);
                return "";
            }
            catch (Exception e)
            {
                return "Storage is not available: " + e.Message;
            }
        }

        /// <summary>
        /// 存储目录（以分隔符结尾）与站点设置 strKey 的大小上限（缺省 strDefault）；文件存于本地附件目录
        /// </summary>
        protected (string, long) GetStorageData(ref EBClient ebClient, string strKey, string strDefault, string strStorage)
        {
            // The path ends with the separator, so callers can append a file name directly. A
            // setting that does not parse as a long, such as "10 MB", gives a limit of 0, while
            // "10485760" passes through unchanged.
            return (OfficeStorage.OfficeFilesPath + Path.DirectorySeparatorChar, long.TryParse(CoreBusiness.GetSiteSetting(strKey, strDefault), out long lngSize) ? lngSize : 0);
        }

        /// <summary>
        /// 各段拼成 SQL（Parameter 为命名参数）
        /// </summary>
        private static string BuildSql(object[] pieces, out SqlParameter[] parameters)
        {
            StringBuilder sbSql = new();
            List<SqlParameter> list = new();
            foreach (object piece in pieces)
            {
                // Parameter pieces add no SQL text, so the matching "@name" placeholder must
                // already appear in a text piece. Int32 parameters are sent as BigInt values.
                // Every other parameter is sent as invariant-culture text, with null becoming
                // empty.
                if (piece is Parameter parameter)
                {
                    list.Add(parameter.Type == EbDataTypes.Int32
                        ? new SqlParameter("@" + parameter.ParameterName, SqlDbType.BigInt) { Value = Convert.ToInt64(parameter.Value) }
                        : new SqlParameter("@" + parameter.ParameterName, Convert.ToString(parameter.Value, CultureInfo.InvariantCulture) ?? ""));
                }
                else
                {
                    // Other pieces, including numbers, are appended in invariant culture, so 1.5
                    // stays "1.5" whatever the server culture.
                    sbSql.Append(Convert.ToString(piece, CultureInfo.InvariantCulture));
                }
            }
            parameters = list.ToArray();
            return sbSql.ToString();
        }

        /// <summary>
        /// 查询：结果读入内存，reader 可与其它查询同时打开
        /// </summary>
        protected void Query(ref EBClient ebClient, ref IDataReader dataReader, params object[] pieces)
        {
            string strSql = BuildSql(pieces, out SqlParameter[] parameters);
            // ExecuteDataset loads the whole result into memory and only the first table is read
            // back. A statement that returns several result sets therefore exposes only its first.
            dataReader = SqlHelper.ExecuteDataset(ebClient.ConnectionString, CommandType.Text, strSql, parameters).Tables[0].CreateDataReader();
        }

        protected void ExecuteNonQuery(ref EBClient ebClient, params object[] pieces)
        {
            string strSql = BuildSql(pieces, out SqlParameter[] parameters);
            SqlHelper.ExecuteNonQuery(ebClient.ConnectionString, CommandType.Text, strSql, parameters);
        }

        /// <summary>
        /// 保存团队的名称、内容、负责人（ToId）、进度与状态、参与者与管理者（编号以逗号分隔；编辑页保存与新建页创建时相同）
        /// </summary>
        protected void SaveTeam(ref EBClient ebClient, long intTeamId, string strName, string strTeamContent, string ToId, string strCompletedPercent, string strStatus,
            string ParticipatorId, string ParticipatorName, string ManagerId, string ManagerName)
        {
            if (ebClient != null)
            {

                // The team row and then its progress row are updated in place. Values are quoted
                // inline in the SQL text rather than passed as Parameter objects, and each write
                // stamps the current user id and now() as the modification.
                ExecuteNonQuery(ref ebClient, "update team set subject = '", strName, "', team_content = '", strTeamContent.Replace("'", "''"), "', course = '", ToId?.Replace("'", "''"), "', enrollment_year = '", CurrentUser(ebClient), "', modifiedby = '", CurrentUser(ebClient), "', modifiedtime = now() where eb_del = 'F' and id = ", intTeamId);

                // strCompletedPercent must be an integer string. Otherwise int.Parse throws a
                // FormatException, after the team row above has already been updated.
                ExecuteNonQuery(ref ebClient, "update team_progress set title = '", strName, "', completed_percent = ", int.Parse(strCompletedPercent), ", status = '", strStatus?.Replace("'", "''"), "', modifiedby = '", CurrentUser(ebClient), "', modifiedtime = now() where eb_del = 'F' and team_id = ", intTeamId);

                // The participant list is replaced rather than merged: current rows are marked
                // eb_del = 'T', and a fresh row is inserted for each id below.
                ExecuteNonQuery(ref ebClient, "update team_participators set eb_del = 'T', modifiedby = '", CurrentUser(ebClient), "', modifiedtime = now() where eb_del = 'F' and team_id = ", intTeamId);
            }

            // Each numeric id in ParticipatorId gets its own row, and all rows carry the same
            // ParticipatorName text. For example, "4,9" inserts two rows.
            foreach (long participatorUserId in TeamUserIds(ParticipatorId))
            {
                if (ebClient != null)
                {
                    ExecuteNonQuery(ref ebClient, "insert into team_participators (team_id, user_id, user_name, createdby, createdtime) values (", intTeamId, ", ", participatorUserId, ", '", ParticipatorName?.Replace("'", "''"), "', '", CurrentUser(ebClient), "', now())");
                }
            }

            if (ebClient != null)
            {

                // Managers are replaced the same way as participants: existing rows are
                // soft-deleted before the new ids are inserted.
                ExecuteNonQuery(ref ebClient, "update team_managers set eb_del = 'T', modifiedby = '", CurrentUser(ebClient), "', modifiedtime = now() where eb_del = 'F' and team_id = ", intTeamId);
            }

            foreach (long managerId in TeamUserIds(ManagerId))
            {
                if (ebClient != null)
                {
                    ExecuteNonQuery(ref ebClient, "insert into team_managers (team_id, user_id, user_name, createdby, createdtime) values (", intTeamId, ", ", managerId, ", '", ManagerName?.Replace("'", "''"), "', '", CurrentUser(ebClient), "', now())");
                }
            }
        }

        /// <summary>
        /// 逗号分隔的用户编号（略过空的与不是数字的）
        /// </summary>
        private static IEnumerable<long> TeamUserIds(string strIds)
        {
            // Empty and non-numeric parts are skipped and duplicates are kept, so "3,,x,5,3" gives
            // 3, 5 and 3.
            return (strIds ?? "").Split(",").Where(id => long.TryParse(id, out _)).Select(long.Parse);
        }

        private static IDataReader Reader(DataTable dtb)
        {
            return dtb.CreateDataReader();
        }

        /// <summary>
        /// 当前用户的临时上传文件（列 id, file_path, name）
        /// </summary>
        private DataTable TempFiles(EBClient ebClient, string strTempGuid)
        {
            // Returns only rows for this upload id that are marked temp, not deleted and owned by
            // the HostConfig user rather than ebClient.UserId, in upload order.
            return SqlHelper.ExecuteDataset(ebClient.ConnectionString, CommandType.Text,
                "SELECT id, file_path, name FROM org_attachment WHERE attachment_id = @guid AND attach_type = 'temp' AND user_id = @user AND NOT delete_flag ORDER BY id",
                new SqlParameter("@guid", strTempGuid ?? ""), new SqlParameter("@user", new HostConfig(HttpContext).UserId)).Tables[0];
        }

        /// <summary>
        /// 表单上传用的临时编号与可用数
        /// </summary>
        protected (string, long) GetTempImage(ref EBClient ebClient)
        {
            // Returns a new upload id registered to the current user, with an available count of
            // 1.
            return (Get_GUID(), 1);
        }

        /// <summary>
        /// 临时编号下当前用户上传的文件与其个数
        /// </summary>
        protected (IDataReader, long) GetTempImage(ref EBClient ebClient, string strTempGuid)
        {
            DataTable dtb = TempFiles(ebClient, strTempGuid);
            return (Reader(dtb), dtb.Rows.Count);
        }

        /// <summary>
        /// File uploads use the same temp-upload query as images.
        /// </summary>
        protected (IDataReader, long) GetTempFile(ref EBClient ebClient, string strTempGuid)
        {
            return GetTempImage(ref ebClient, strTempGuid);
        }

        /// <summary>
        /// 删除临时编号下当前用户上传的文件
        /// </summary>
        protected void DeleteTempImage(ref EBClient ebClient, string strTempGuid)
        {
            // Each file goes through DeleteFile, which checks access again and removes both the
            // stored file and its record.
            foreach (DataRow dr in TempFiles(ebClient, strTempGuid).Rows)
            {
                DeleteFile(Convert.ToString(dr["file_path"]));
            }
        }

        /// <summary>
        /// 删除文件（附件目录下的相对路径）与其记录：当前用户上传的，或当前用户可见的团队文件
        /// </summary>
        protected bool DeleteFile(string strFilePath)
        {
            DataTable dtb = SqlHelper.ExecuteDataset(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT * FROM org_attachment WHERE file_path = @path AND NOT delete_flag", new SqlParameter("@path", strFilePath ?? "")).Tables[0];
            string strUserId = new HostConfig(HttpContext).UserId;
            // A row qualifies when its user_id is the current user, or when the user was granted
            // its attachment id through OfficeFileAccessId, as Get_File_Parameter does. With no
            // qualifying row, nothing is deleted and false is returned.
            DataRow dr = dtb.Rows.Cast<DataRow>().FirstOrDefault(row => Convert.ToString(row["user_id"]) == strUserId || OfficeFileAccessId.Contains(strUserId, Convert.ToString(row["attachment_id"])));
            if (dr == null)
            {
                return false;
            }
            string strFullPath = OfficeStorage.GetFilePath(dr);
            // A file already missing from disk is skipped, and the record is still cleared.
            if (System.IO.File.Exists(strFullPath))
            {
                System.IO.File.Delete(strFullPath);
            }
            OfficeFilesDao.ClearupSingleAttach(Convert.ToString(dr["attachment_id"]), Convert.ToString(dr["name"]));
            return true;
        }

        /// <summary>
        /// 错误信息（记入日志）
        /// </summary>
        protected string Validation_Error(Exception e, HttpRequest request)
        {
            // The full exception goes to the log. The message returned for display is HTML-encoded
            // so it can be written straight into the page.
            HttpContext.RequestServices.GetService<ILogger<EbPageModel>>()?.LogError(e, "Team page {Path}", request.Path);
            return "Error: " + WebUtility.HtmlEncode(e.Message);
        }

        /// <summary>
        /// 页面结束：关闭查询结果与客户端
        /// </summary>
        protected void Final(EBClient ebClient, params IDataReader[] dataReaders)
        {
            // Null readers are allowed, so a page can pass every reader variable even when some
            // queries never ran.
            foreach (IDataReader dataReader in dataReaders)
            {
                dataReader?.Close();
            }
            ebClient?.Dispose();
        }

        /// <summary>
        /// 监控邮件的发件地址：没有给出时取站点设置 smtp_monitoremail
        /// </summary>
        protected void set_Monitor_Parameter(ref EBClient ebClient, Parameter parameter)
        {
            // An empty value is replaced by the site setting named after the parameter, with an
            // empty fallback. The final value is stored in the client's Parameters either way.
            if (string.IsNullOrEmpty(parameter.ParameterValue))
            {
                parameter.ParameterValue = CoreBusiness.GetSiteSetting(parameter.ParameterName, "");
            }
            ebClient.Parameters[parameter.ParameterName] = parameter.ParameterValue;
        }

        protected void set_Storage_Parameters(ref EBClient ebClient, string strName, string strValue)
        {
            ebClient.Parameters[strName] = strValue;
        }

        /// <summary>
        /// 当前用户编号（org_user.id）
        /// </summary>
        protected string CurrentUser(EBClient ebClient)
        {
            // Invariant formatting keeps the id as plain digits when it is concatenated into SQL.
            return ebClient.UserId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 发件人名称：给出的名称，没有时为单位名称
        /// </summary>
        protected string CompanyName(EbSecurity ebSecurity, string strName)
        {
            return string.IsNullOrEmpty(strName) ? ebSecurity.CompanyInfo.strName : strName;
        }

        /// <summary>
        /// 表中编号为 strId 的行第 intColumn 列的值（拼入 SQL）；没有时为 NULL
        /// </summary>
        protected string DatabaseRow(string strTable, int intColumn, string strId)
        {
            // Double quotes are removed from the table name before it is concatenated. The id is
            // compared as text, so strId needs no numeric conversion.
            DataTable dtb = SqlHelper.ExecuteDataset(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT * FROM " + strTable.Replace("\"", "") + " WHERE id::text = @id", new SqlParameter("@id", strId ?? "")).Tables[0];
            // intColumn is a zero-based position in the SELECT * result. A missing row or a null
            // cell yields the literal NULL, ready to be placed directly into SQL.
            return dtb.Rows.Count > 0 && dtb.Rows[0][intColumn] != DBNull.Value ? Convert.ToString(dtb.Rows[0][intColumn], CultureInfo.InvariantCulture) : "NULL";
        }

        /// <summary>
        /// 操作计数：记入系统日志（类型 count，内容为计数键与页面）
        /// </summary>
        protected void pgCountAction(ref EBClient ebClient, string strCode, string strKind, string strActionCode, string strActionStamp, string strChannel,
            string strUserAgent, string strAddress, string strUser, string strKey, string strNote, string strUrl)
        {
            // The log remark is strKey and strUrl joined by ": ". Because this is INSERT ...
            // SELECT, nothing is inserted when no org_user row has that id.
            SqlHelper.ExecuteNonQuery(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "INSERT INTO org_log (user_id, log_type, remark, ip) SELECT user_id, 'count', @remark, @ip FROM org_user WHERE id::text = @user",
                new SqlParameter("@remark", strKey + ": " + strUrl), new SqlParameter("@ip", strAddress ?? ""), new SqlParameter("@user", strUser ?? ""));
        }

        protected string pgRemoteAddress(HttpRequest request)
        {
            return new HostConfig(request.HttpContext).IpAddress;
        }

        /// <summary>
        /// 监控邮件的收件地址（站点设置 smtp_monitor_to，以逗号或分号分隔），每行一个
        /// </summary>
        protected IDataReader SendMailMonitor(ref EBClient ebClient, string strCode)
        {
            DataTable dtb = new();
            dtb.Columns.Add("email", typeof(string));
            // Addresses are split on commas or semicolons, trimmed, and empty entries are dropped,
            // so "a; ,b" gives two rows.
            foreach (string strEmail in CoreBusiness.GetSiteSetting("smtp_monitor_to", "").Split(',', ';').Select(email => email.Trim()).Where(email => email != ""))
            {
                dtb.Rows.Add(strEmail);
            }
            return Reader(dtb);
        }

        /// <summary>
        /// 页面记录（类型 6 为团队，编号取查询参数 id）：记录与其编号，没有时编号为 0
        /// </summary>
        protected (IDataReader, long) GetRecordByType(ref EBClient ebClient, int intType)
        {
            // A missing or non-numeric id leaves lngId at 0, and any type other than 6 also
            // queries id 0. The returned id is 0 whenever no undeleted team row matched.
            long.TryParse(Request.Query["id"], out long lngId);
            DataTable dtb = SqlHelper.ExecuteDataset(ebClient.ConnectionString, CommandType.Text,
                "SELECT * FROM team WHERE eb_del = 'F' AND id = @id", new SqlParameter("@id", SqlDbType.BigInt) { Value = intType == 6 ? lngId : 0 }).Tables[0];
            return (Reader(dtb), dtb.Rows.Count > 0 ? lngId : 0);
        }

        /// <summary>
        /// 团队的文件（列 id, file_path）与其个数
        /// </summary>
        protected (IDataReader, long) Get_Attach_Record(ref EBClient ebClient, long lngTeamId)
        {
            // Returns only undeleted attach rows whose tbl_name is Team and whose tbl_id is this
            // team, oldest first.
            DataTable dtb = SqlHelper.ExecuteDataset(ebClient.ConnectionString, CommandType.Text,
                "SELECT id, file_path FROM attach WHERE eb_del = 'F' AND tbl_name = 'Team' AND tbl_id = @id ORDER BY create_time", new SqlParameter("@id", SqlDbType.BigInt) { Value = lngTeamId }).Tables[0];
            return (Reader(dtb), dtb.Rows.Count);
        }

        /// <summary>
        /// 新的临时上传编号（登记为当前用户的）
        /// </summary>
        protected string Get_GUID()
        {
            // The N format gives 32 hex digits without hyphens. Registering the id with
            // OfficeTempId ties it to the current user.
            string strTempId = Guid.NewGuid().ToString("N");
            OfficeTempId.Add(new HostConfig(HttpContext).UserId, strTempId);
            return strTempId;
        }

        /// <summary>
        /// 文件（文件编号）的下载链接，或附件编码下的全部文件；同时允许当前用户打开
        /// </summary>
        protected string Get_File_Parameter(ref EBClient ebClient, string strId)
        {
            HostConfig hostConfig = new(HttpContext);
            // The id is first looked up as a file guid. When nothing matches, it is handed to
            // OfficeStorage.Display instead.
            DataTable dtb = OfficeFilesDao.SelectByFileGuid(strId ?? "");
            if (dtb.Rows.Count == 0)
            {
                return OfficeStorage.Display(hostConfig.UserId, strId, hostConfig.Culture);
            }
            // Granting access to the attachment id lets DeleteFile accept this file for the
            // current user later. In the link, the id is URL-encoded and the file name
            // HTML-encoded.
            OfficeFileAccessId.Add(hostConfig.UserId, Convert.ToString(dtb.Rows[0]["attachment_id"]));
            return "<a href=\"/office/attach/download?guid=" + WebUtility.UrlEncode(strId) + "\">" + WebUtility.HtmlEncode(Convert.ToString(dtb.Rows[0]["name"])) + "</a>";
        }

        /// <summary>
        /// 团队进度状态（第 0 列）
        /// </summary>
        protected IDataReader GetStatusQueryResult(ref EBClient ebClient)
        {
            // Rows come from the fixed TeamStatuses array, so each row's index matches the status
            // number used by OA_Get_Team_Status.
            DataTable dtb = new();
            dtb.Columns.Add("status", typeof(string));
            foreach (string strStatus in TeamStatuses)
            {
                dtb.Rows.Add(strStatus);
            }
            return Reader(dtb);
        }

        protected string TimeSpanToString(TimeSpan timeSpan)
        {
            // Only the largest whole unit is shown, truncated: 1 day 23 hours gives "1 days", 90
            // minutes gives "1 hours", and any negative span gives "0 seconds".
            return timeSpan.TotalDays >= 1 ? (int)timeSpan.TotalDays + " days"
                : timeSpan.TotalHours >= 1 ? (int)timeSpan.TotalHours + " hours"
                : timeSpan.TotalMinutes >= 1 ? (int)timeSpan.TotalMinutes + " minutes"
                : Math.Max(0, (int)timeSpan.TotalSeconds) + " seconds";
        }

        public string MakePercentImage(int completedPercent)
        {
            return OA_Get_Bar(completedPercent);
        }

        public static string GetDeptNames(string deptIds)
        {
            return OA_Get_Dept_Names_By_Ids(deptIds);
        }

        /// <summary>
        /// 分页条（参数 pager）
        /// </summary>
        protected string BootPage(long currentPage, long totalPages)
        {
            // The current page is clamped into 1..totalPages, so page 9 of 5 shows page 5. With
            // zero or fewer pages, no bar is rendered.
            long lngCurrent = Math.Clamp(currentPage, 1, Math.Max(totalPages, 1));
            return totalPages <= 0 ? "" : new AppPager(totalPages, lngCurrent, 1).GetPagerBar("");
        }

        protected string OA_Get_Team_Status(int status)
        {
            // An index outside the array, such as -1 or 3, gives an empty string.
            return status >= 0 && status < TeamStatuses.Length ? TeamStatuses[status] : "";
        }

        /// <summary>
        /// 完成百分比的进度条
        /// </summary>
        protected string OA_Get_Bar(int completedPercent)
        {
            // Clamping keeps the bar within 0..100, so 130 draws a full bar labelled 100%.
            int intPercent = Math.Clamp(completedPercent, 0, 100);
            return "<div class='progress' style='height: 20px;'><div class='progress-bar bg-success' role='progressbar' style='width: " + intPercent
                + "%;' aria-valuemin='0' aria-valuemax='100'>" + intPercent + "%</div></div>";
        }

        private static int[] Ids(string strIds)
        {
            // Entries are split on commas or semicolons and trimmed. Non-numeric, zero and
            // negative entries become 0 and are dropped, while duplicates remain.
            return (strIds ?? "").Split(',', ';').Select(id => int.TryParse(id.Trim(), out int intId) ? intId : 0).Where(id => id > 0).ToArray();
        }

        /// <summary>
        /// 部门名称（编号以逗号分隔），以逗号加空格分隔
        /// </summary>
        protected static string OA_Get_Dept_Names_By_Ids(string strDeptIds)
        {
            // Each id is looked up separately, so names keep the input order, and ids with no
            // department row are skipped.
            return string.Join(", ", Ids(strDeptIds).Select(DepartmentDao.SelectByDeptId).Where(dtb => dtb.Rows.Count > 0).Select(dtb => Convert.ToString(dtb.Rows[0]["dept_name"])));
        }

        /// <summary>
        /// 用户姓名（编号以逗号分隔）；给出称呼时前置 "称呼: "
        /// </summary>
        protected string OA_Get_User_Names_By_Ids(string strTitle, string strUserIds)
        {
            int[] ids = Ids(strUserIds);
            // All ids go into one query as a comma list cast to an int array, so names come back
            // sorted by id rather than in input order. Each distinct id yields at most one name.
            string strNames = ids.Length == 0 ? "" : string.Join(", ", SqlHelper.ExecuteDataset(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT user_name FROM org_user WHERE id = ANY (string_to_array(@ids, ',')::int[]) ORDER BY id", new SqlParameter("@ids", string.Join(",", ids))).Tables[0]
                .Rows.Cast<DataRow>().Select(dr => Convert.ToString(dr["user_name"])));
            // The title prefix is added only when both the title and the names are non-empty. With
            // no names, the result is empty even if a title was given.
            return string.IsNullOrEmpty(strTitle) || strNames == "" ? strNames : strTitle + ": " + strNames;
        }

        /// <summary>
        /// 阶段标签的样式
        /// </summary>
        protected string GetTheLabelStyleOfStage(string strStage)
        {
            // Any stage other than the three listed gets the default style.
            return strStage switch { "New" => "primary", "Completed" => "success", "In Progress" => "info", _ => "default" };
        }

        /// <summary>
        /// 提交报告的链接：只有进行中的团队有
        /// </summary>
        protected string GetSubmitReportsLink(string strStage)
        {
            return strStage == "In Progress" ? "<a href=\"/office/workreport/new\">Submit a report</a>" : "";
        }
    }
}

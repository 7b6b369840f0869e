/*
 * Runs the legacy flow pages' SQL on the configured database through SqlHelper, in two styles. The
 * execution helpers take named Common.SqlParameter lists. Batch drops a leading SET NOCOUNT ON and
 * Params sends only input parameters. The EXEC-aware ExecuteNonQuery turns the first EXEC into a
 * CALL and writes that call's result row back into the caller's OUTPUT parameters. The work,
 * notification and monitoring helpers instead go through Funs.DB with positional @0, @1 values and
 * PostgreSQL syntax. Apart from the caller-owned parameter list that output values are written
 * into, calls share no state.
 */
using System.Text.RegularExpressions;
using Brasator.FlowCore;
using SqlHelper = Brasator.FlowCore.Data.SqlHelper;
using ExpressOA.Common;
using FlowCore;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace ExpressOA.Data
{
    /// <summary>
    /// 旧版流程页面的数据访问：SQL 经 SqlHelper 在配置的数据库上执行。参数不带类型发送，由服务器按语句推断（如 SQL Server
    /// 的隐式转换）。T-SQL 的批处理写法在这里执行：开头的 SET NOCOUNT ON 略去，BEGIN … EXEC 过程 @参数 = @值, … OUTPUT … END
    /// 调用同名的存储过程（CALL），输出参数取回其值
    /// </summary>
    public class FlowData
    {
        private readonly HttpContext httpContext;

        public FlowData(HttpContext httpContext)
        {
            this.httpContext = httpContext;
        }

        #region 执行

        /// <summary>
        /// Anchored at the start of the text, so only a leading SET NOCOUNT ON (with an optional
        /// semicolon) is removed. For example, "SET NOCOUNT ON; SELECT 1" becomes "SELECT 1" after
        /// Batch trims it, while the same words later in the batch stay.
        /// </summary>
        private static readonly Regex NoCount = new Regex(@"^\s*SET\s+NOCOUNT\s+ON\b;?", RegexOptions.IgnoreCase);

        private static readonly Regex Exec = new Regex(@"\bEXEC\s+(?<name>\w+)\s+(?<args>@\w+\s*=\s*@\w+(\s+OUTPUT)?(\s*,\s*@\w+\s*=\s*@\w+(\s+OUTPUT)?)*)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Splits the matched argument list into pairs: name without its @, value with its @, and
        /// an out group that succeeds only for OUTPUT.
        /// </summary>
        private static readonly Regex ExecArgument = new Regex(@"@(?<name>\w+)\s*=\s*(?<value>@\w+)(?<out>\s+OUTPUT)?", RegexOptions.IgnoreCase);

        /// <summary>
        /// Only parameters whose Direction is Input are sent, so output parameters never reach the
        /// server. Null values become DBNull, and every parameter is typed Variant whatever its
        /// .NET value is.
        /// </summary>
        private static Microsoft.Data.SqlClient.SqlParameter[] Params(List<Common.SqlParameter> parameters)
        {
            return (parameters ?? new List<Common.SqlParameter>()).Where(p => p.Direction == ParameterDirection.Input)
                .Select(p => new Microsoft.Data.SqlClient.SqlParameter(p.ParameterName, System.Data.SqlDbType.Variant) { Value = p.Value ?? DBNull.Value }).ToArray();
        }

        /// <summary>
        /// Null SQL becomes an empty string, so callers may pass null.
        /// </summary>
        private static string Batch(string sql)
        {
            return NoCount.Replace(sql ?? "", "").Trim();
        }

        /// <summary>
        /// Shared by the data-view, two-query and CALL paths, so all of them get the same SET
        /// NOCOUNT stripping and input-only parameters.
        /// </summary>
        private static DataSet Dataset(CommandType commandType, string sql, List<Common.SqlParameter> parameters)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, commandType, Batch(sql), Params(parameters));
        }

        public static DataView ExecuteDataView(HttpContext httpContext, CommandType commandType, string sql, List<Common.SqlParameter> parameters)
        {
            DataSet dataSet = Dataset(commandType, sql, parameters);
            // When the SQL returns no result set, an empty table's view is returned instead, so
            // callers never get null.
            return (dataSet.Tables.Count > 0 ? dataSet.Tables[0] : new DataTable()).DefaultView;
        }

        public static object ExecuteScalar(HttpContext httpContext, CommandType commandType, string sql, List<Common.SqlParameter> parameters)
        {
            object value = SqlHelper.ExecuteScalar(DbConfig.ConnectionString, commandType, Batch(sql), Params(parameters));
            // DBNull is mapped to null, so callers test one empty case instead of two.
            return value == DBNull.Value ? null : value;
        }

        /// <summary>
        /// 执行 sql2 与 sql（两者同一批参数），各结果集第一行的列合为一个字典；都没有行时为 null
        /// </summary>
        public static Dictionary<string, object> ExecuteScalar2(HttpContext httpContext, string sql, string sql2, List<Common.SqlParameter> parameters)
        {
            // Stays null until some result set has a row; this is how "nothing found" is told
            // apart from an empty dictionary.
            Dictionary<string, object> di = null;
            // sql2 runs before sql, so on a column name they share (compared case-insensitively)
            // the value from sql wins. A text that is empty after Batch, or holds only -- line
            // comments such as "-- none", is skipped and never sent.
            foreach (string strSql in new[] { sql2, sql }.Select(Batch).Where(s => Regex.Replace(s, @"--[^\n]*", "").Trim() != ""))
            {
                // Every result set of each batch is merged, not just the first. Only row 0 of each
                // is read, and later sets overwrite earlier columns of the same name.
                foreach (DataTable dtb in Dataset(CommandType.Text, strSql, parameters).Tables)
                {
                    if (dtb.Rows.Count == 0)
                        continue;
                    di ??= new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    foreach (DataColumn column in dtb.Columns)
                        di[column.ColumnName] = dtb.Rows[0][column];
                }
            }
            return di;
        }

        /// <summary>
        /// 执行 T-SQL 批处理；其中的 EXEC 调用同名存储过程，输出参数取回其值
        /// </summary>
        public static int ExecuteNonQuery(HttpContext httpContext, string sql, List<Common.SqlParameter> parameters)
        {
            // Only the first EXEC in the batch is used. Null SQL matches nothing and falls through
            // to the plain overload, where Batch turns it into an empty string.
            Match match = Exec.Match(sql ?? "");
            if (!match.Success)
                return ExecuteNonQuery(httpContext, CommandType.Text, sql, parameters);
            List<string> listArgument = new List<string>();
            List<string> listOut = new List<string>();
            foreach (Match argument in ExecArgument.Matches(match.Groups["args"].Value))
            {
                // Argument and procedure names are lower-cased for the CALL. For example, "EXEC
                // FLOW_RUN_X @Run_Id = @run, @Msg = @msg OUTPUT" becomes "CALL flow_run_x(run_id
                // => @run, msg => NULL)", and listOut holds "@msg".
                string strName = argument.Groups["name"].Value.ToLowerInvariant();
                // OUTPUT arguments are written as NULL because Params never sends output
                // parameters. Input arguments keep their @param reference, which binds to the sent
                // input parameters.
                listArgument.Add(strName + " => " + (argument.Groups["out"].Success ? "NULL" : argument.Groups["value"].Value));
                if (argument.Groups["out"].Success)
                    listOut.Add(argument.Groups["value"].Value);
            }
            // The CALL runs as text through Dataset, so whatever row the procedure returns comes
            // back as the first table.
            DataSet dataSet = Dataset(CommandType.Text, "CALL " + match.Groups["name"].Value.ToLowerInvariant() + "(" + string.Join(", ", listArgument) + ")", parameters);
            // Output values are copied only when that table has at least one row; otherwise the
            // caller's output parameters keep their previous values.
            if (dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
            {
                // Caller parameters are matched to the OUTPUT value names case-insensitively. The
                // column read is the parameter name without its @, in lower case: "@Msg" reads
                // column "msg". A missing column leaves that parameter unchanged.
                foreach (Common.SqlParameter parameter in (parameters ?? new List<Common.SqlParameter>()).Where(p => listOut.Contains(p.ParameterName, StringComparer.OrdinalIgnoreCase)))
                {
                    string strColumn = parameter.ParameterName.TrimStart('@').ToLowerInvariant();
                    if (dataSet.Tables[0].Columns.Contains(strColumn))
                        parameter.Value = dataSet.Tables[0].Rows[0][strColumn];
                }
            }
            // The CALL path returns 0 in every case, so here the results exist only in the output
            // parameters.
            return 0;
        }

        /// <summary>
        /// 执行，返回受影响的行数
        /// </summary>
        public static int ExecuteNonQuery(HttpContext httpContext, CommandType commandType, string sql, List<Common.SqlParameter> parameters)
        {
            // Returns SqlHelper's affected-row count after the same Batch and Params handling.
            return SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, commandType, Batch(sql), Params(parameters));
        }

        /// <summary>
        /// 以授权角色（privRole，仅作标记）执行文本 SQL，返回受影响的行数
        /// </summary>
        public static int ExecuteNonQuery(HttpContext httpContext, string privRole, string sql, List<Common.SqlParameter> parameters)
        {
            return ExecuteNonQuery(httpContext, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// 输出参数的值；没有时为空字符串
        /// </summary>
        public static string GetParameterOutValue(List<Common.SqlParameter> parameters, string name)
        {
            // Takes the first parameter whose name matches case-insensitively, so name must carry
            // the @ if the list's names do. A null list gives an empty string.
            Common.SqlParameter parameter = parameters?.FirstOrDefault(p => string.Equals(p.ParameterName, name, StringComparison.OrdinalIgnoreCase));
            // A null value, DBNull and a missing parameter all give "", so they can't be told
            // apart.
            return parameter == null || parameter.Value == null || parameter.Value == DBNull.Value ? "" : Convert.ToString(parameter.Value);
        }

        #endregion

        #region 工作

        /// <summary>
        /// 下级工作（未删除）的编号，逗号分隔；没有时为空
        /// </summary>
        public static string ChildRunExist(HttpContext httpContext, long runId)
        {
            // string_agg over no rows yields NULL, which ExecuteScalar maps to null and
            // Convert.ToString turns into "". For example, live children 15 and 12 give "12,15".
            return Convert.ToString(Funs.DB.ExecuteScalar("SELECT string_agg(run_id::text, ',' ORDER BY run_id) FROM org_flow_run WHERE parent = @0 AND delete_flag = 0", runId)) ?? "";
        }

        /// <summary>
        /// 编号对应的名称：USER 为人员姓名，DEPT 为部门名称
        /// </summary>
        public static string ConvertIdToName2(HttpContext httpContext, string kind, int id)
        {
            // Any kind other than DEPT (compared case-insensitively), null included, reads a user
            // name. An id with no row yields an empty string.
            string strSql = string.Equals(kind, "DEPT", StringComparison.OrdinalIgnoreCase) ? "SELECT dept_name FROM org_department WHERE dept_id = @0"
                : "SELECT user_name FROM org_user WHERE id = @0";
            return Convert.ToString(Funs.DB.ExecuteScalar(strSql, id)) ?? "";
        }

        /// <summary>
        /// 工作的步骤信息
        /// </summary>
        public FlowRunProcessInfo GetFlowRunProcessInfoByRunIdOnly(FlowRunProcessInfo info)
        {
            // One query returns the parent run, the highest turn_id among the run's steps (0 if it
            // has none) and the smallest child run id (0 if it has none).
            DataTable dtb = Funs.DB.ToDataTable("SELECT r.parent, COALESCE((SELECT max(p.turn_id) FROM org_flow_run_prcs p WHERE p.run_id = r.run_id), 0) AS turn_id,"
                + " COALESCE((SELECT min(c.run_id) FROM org_flow_run c WHERE c.parent = r.run_id), 0) AS next_run_id FROM org_flow_run r WHERE r.run_id = @0", info.RunId);
            // When the run doesn't exist, info comes back with its previous TurnId, PrevRunId and
            // NextRunId untouched.
            if (dtb.Rows.Count > 0)
            {
                info.TurnId = Convert.ToInt32(dtb.Rows[0]["turn_id"]);
                info.PrevRunId = Convert.ToInt32(dtb.Rows[0]["parent"]);
                info.NextRunId = Convert.ToInt32(dtb.Rows[0]["next_run_id"]);
            }
            return info;
        }

        /// <summary>
        /// 删除工作后：其下级工作不再属于它
        /// </summary>
        public void CutTheRunRelation(HttpContext httpContext, long runId, int prevRunId, int nextRunId)
        {
            // Detaches every child run by setting its parent to 0; only runId appears in the
            // statement, and the ExecuteScalar result is ignored.
            Funs.DB.ExecuteScalar("UPDATE org_flow_run SET parent = 0 WHERE parent = @0", runId);
        }

        /// <summary>
        /// 删除工作的附件：公共附件（附件编码 run{runId}）与会签意见的附件（run{runId}_…）的文件与附件行；工作删除后也能找到
        /// </summary>
        public void DeleteAttachmentByRunId(long runId)
        {
            // One statement deletes both the exact code and any code that continues with an
            // underscore. The "\_" escapes LIKE's underscore wildcard, so for run 12 the pattern
            // "run12\_%" matches run12_5_1 but not run123. RETURNING hands back the file_guid of
            // each deleted row.
            DataTable dtb = Funs.DB.ToDataTable("DELETE FROM org_attachment WHERE attach_type IN ('workflow', 'workflow_comment') AND (attachment_id = @0 OR attachment_id LIKE @1)"
                + " RETURNING file_guid", AttachmentId(runId), AttachmentId(runId) + "\\_%");
            foreach (DataRow dr in dtb.Rows)
            {
                // Each returned guid maps to a storage directory that is removed recursively, and
                // directories already missing are skipped. The rows are already deleted before any
                // file is touched.
                string strPath = WorkflowStorage.GetSavedPath(Convert.ToString(dr["file_guid"]));
                if (Directory.Exists(strPath))
                    Directory.Delete(strPath, true);
            }
        }

        /// <summary>
        /// 工作公共附件的附件编码；会签意见的附件编码为其后加“_人员编号_到达次序”
        /// </summary>
        public static string AttachmentId(long runId) => "run" + runId;

        #endregion

        #region 通知

        /// <summary>
        /// 通知（org_notification，类型 workflow）：发给 privId 中的人员、privDept 中部门（0 为全体）的人员与 privRole 中角色的人员（org_user.id、
        /// dept_id、role_id 的逗号列表），发送人除外；title 为内容，content 为链接（以“/”开头时）或附在内容后
        /// </summary>
        public void SendBulletin(HttpContext httpContext, int fromUserId, string privId, string privDept, string privRole, string title, string content, string flag,
            string sendTime, int aspId, string format, string smsRemind)
        {
            // Content starting with "/" is a link: the title alone becomes the text and the
            // content becomes the URL. Otherwise title and content are joined with a space into
            // the text, and the URL is empty.
            bool isUrl = (content ?? "").StartsWith("/");
            // One INSERT … SELECT writes a row per recipient. Recipients are enabled users other
            // than the sender whose id, dept_id or role_id appears in the matching comma list once
            // spaces are removed; for example, privId "3, 7" matches ids 3 and 7. A 0 in privDept
            // selects every enabled user, and a null or empty list matches nobody. Sender fields
            // come from a LEFT JOIN, so an unknown sender leaves them null. aspId fills both
            // workflow_id and related_id.
            Funs.DB.ExecuteScalar("INSERT INTO org_notification (from_user_id, from_user_name, to_user_id, to_user_name, to_dept_name, notification_type, notification_content,"
                + " notification_url, workflow_id, related_id, notification_time)"
                + " SELECT f.user_id, f.user_name, u.user_id, u.user_name, d.dept_name, 'workflow', @1, @2, @3, @3, localtimestamp FROM org_user u"
                + " LEFT JOIN org_department d ON d.dept_id = u.dept_id LEFT JOIN org_user f ON f.id = @0"
                + " WHERE NOT u.disabled AND u.id <> @0 AND (u.id::text = ANY (string_to_array(replace(@4, ' ', ''), ',')) OR u.dept_id::text = ANY (string_to_array(replace(@5, ' ', ''), ','))"
                + " OR '0' = ANY (string_to_array(replace(@5, ' ', ''), ',')) OR u.role_id::text = ANY (string_to_array(replace(@6, ' ', ''), ',')))",
                fromUserId, isUrl ? title : (title + " " + content).Trim(), isUrl ? content : "", (long)aspId, privId ?? "", privDept ?? "", privRole ?? "");
        }

        #endregion

        #region 监控

        /// <summary>
        /// 可监控的流程：isAll 时第一项为全部流程（值为空），isSort 时名称前加分类，isManaged 时只有该用户管理的流程（系统管理员为全部）
        /// </summary>
        public List<SelectListItem> GetMonitorFlowCategory(HttpContext httpContext, bool isAll, bool isSort, bool isManaged)
        {
            List<SelectListItem> list = new List<SelectListItem>();
            if (isAll)
                list.Add(new SelectListItem("全部流程", ""));
            // When isManaged is false, NOT @1 is true and every flow is listed. Otherwise a flow
            // is kept if the identity name is in its manage_user list, or if the user's role has
            // no_delete set. The list is padded with commas on both sides so that user 1 doesn't
            // match "12". Results are ordered by sort, then pindx, then flow_id.
            DataTable dtb = Funs.DB.ToDataTable("SELECT t.flow_id, t.flow_name, s.sort_name FROM org_flow_type t LEFT JOIN org_flow_sort s ON s.sort_id = t.sort_id"
                + " WHERE NOT @1 OR instr(',' || COALESCE(t.manage_user, '') || ',', ',' || @0 || ',') > 0"
                + " OR EXISTS (SELECT 1 FROM org_user u JOIN org_role r ON r.role_id = u.role_id WHERE u.id::text = @0 AND r.no_delete) ORDER BY t.sort_id, t.pindx, t.flow_id",
                httpContext.User.Identity?.Name ?? "", isManaged);
            foreach (DataRow dr in dtb.Rows)
                list.Add(new SelectListItem((isSort && dr["sort_name"] != DBNull.Value ? dr["sort_name"] + "/" : "") + dr["flow_name"], Convert.ToString(dr["flow_id"])));
            return list;
        }

        /// <summary>
        /// 步骤的办理期限（开始办理或到达时间加 timeout 小时，UTC）；没有期限或没有该步骤时为 DateTime.MinValue
        /// </summary>
        public static DateTime GetFlowProcessCurrentLocalTime(long runId, int prcsId, int timeout)
        {
            // Uses the step's latest turn (highest turn_id, then lowest id), taking its prcs_time,
            // or its create_time when prcs_time is null.
            object value = Funs.DB.ExecuteScalar("SELECT COALESCE(prcs_time, create_time) FROM org_flow_run_prcs WHERE run_id = @0 AND prcs_id = @1 ORDER BY turn_id DESC, id LIMIT 1",
                runId, prcsId);
            // The stored time is treated as server-local. For example, 09:00 local with timeout 8
            // on a UTC+8 server gives 09:00 UTC. A timeout of 0 or less, or no step row, gives
            // DateTime.MinValue.
            return timeout <= 0 || value == null ? DateTime.MinValue : TimeZoneInfo.ConvertTime(Convert.ToDateTime(value).AddHours(timeout), TimeZoneInfo.Local, TimeZoneInfo.Utc);
        }

        /// <summary>
        /// 步骤已用的时间，表示为从现在（UTC）起经过同样长的时间点；没有该步骤时为 DateTime.MinValue
        /// </summary>
        public static DateTime GetFlowProcessCostTime(long runId, int prcsId, int timeout)
        {
            // While deliver_time is null, end_time falls back to the database's current local
            // time, so the cost of an open step keeps growing.
            DataTable dtb = Funs.DB.ToDataTable("SELECT COALESCE(prcs_time, create_time) AS begin_time, COALESCE(deliver_time, localtimestamp) AS end_time FROM org_flow_run_prcs"
                + " WHERE run_id = @0 AND prcs_id = @1 ORDER BY turn_id DESC, id LIMIT 1", runId, prcsId);
            if (dtb.Rows.Count == 0)
                return DateTime.MinValue;
            // The result is UTC now plus the elapsed span plus one minute. For example, begun at
            // 10:00 and delivered at 12:30 gives UTC now + 2 h 31 min.
            return TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.Local, TimeZoneInfo.Utc) + (Convert.ToDateTime(dtb.Rows[0]["end_time"]) - Convert.ToDateTime(dtb.Rows[0]["begin_time"]))
                + TimeSpan.FromMinutes(1);
        }

        #endregion
    }
}

/*
 * Stores and moves works through their steps using the tables for works, step rows, form data and
 * comments, mostly with one parameterised SQL statement per operation built from shared fragments
 * such as RunPrcs, ByUserOrPriv, Running and Candidates. A work is created by StartWork, and
 * ConfirmStartWork then adds its first step row. Forward and RunProcessTurnBack close the live
 * rows of one step and insert a new arrival whose turn_id is one higher than any before. Complete
 * closes all live rows and stamps end_time. Rights checks such as CanPassOn gate the ordinary
 * entry points, while the ByManager variants act without them.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Brasator.FlowCore;
using Brasator.FlowCore.Data;
using FlowCore;
using Microsoft.Data.SqlClient;

namespace ExpressBase
{
    /// <summary>
    /// 工作流引擎（WorkflowCore 的实现）：工作 org_flow_run、工作步骤 org_flow_run_prcs（每个经办人每次到达一个步骤一行，
    /// 各标记的含义见 schema.sql 的 Workflow runtime 一节）、表单数据 org_flow_run_data、会签意见 org_flow_run_comment。
    /// 用户编号为 org_user.id 的文本；prcsId 为设计步骤号（org_flow_process.prcs_id）。
    /// SQL 为 PostgreSQL 的写法，PostgreSQL 与 MySQL 两个版本的方法与缺省方法相同。
    /// </summary>
    public class WorkflowSql
    {
        #region 数据访问

        internal static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            // Returns the first table of the dataset, so the statement must produce a result set.
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        internal static int Execute(string sql, params SqlParameter[] parameters)
        {
            // Returns the affected-row count reported by SqlHelper; the callers in this class
            // ignore it.
            return SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, sql, parameters);
        }

        internal static object Scalar(string sql, params SqlParameter[] parameters)
        {
            object value = SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text, sql, parameters);
            // A database NULL comes back as C# null so callers can use ?? defaults and null tests;
            // RunProcessUserChange, for example, checks that a user exists by comparing with null.
            return value == DBNull.Value ? null : value;
        }

        internal static SqlParameter Param(string name, object value)
        {
            // A null value is sent as DBNull.Value, the ADO.NET form of SQL NULL; Forward relies
            // on this to store a NULL priv_user when there are no delegates.
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        private static SqlParameter Run(long runId) => Param("@run_id", runId);

        private static SqlParameter User(string userId) => Param("@user_id", userId ?? "");

        private static SqlParameter Prcs(int prcsId) => Param("@prcs_id", prcsId);

        /// <summary>
        /// 工作步骤行连同步骤名称、经办人姓名与部门
        /// </summary>
        internal const string RunPrcs = "SELECT p.id, p.run_id, r.run_name, r.flow_id, p.turn_id, p.prcs_id, p.flow_prcs, fp.prcs_name, p.user_id, u.user_name, d.dept_name,"
            + " p.prcs_flag, p.op_flag, p.top_flag, p.host_flag, p.top_mode, p.to_prcs, p.transfer, p.back, p.priv_user, p.create_time, p.prcs_time, p.deliver_time, p.time_out"
            + " FROM org_flow_run_prcs p JOIN org_flow_run r ON r.run_id = p.run_id"
            + " LEFT JOIN org_flow_process fp ON fp.flow_id = r.flow_id AND fp.prcs_id = p.prcs_id"
            + " LEFT JOIN org_user u ON u.id::text = p.user_id LEFT JOIN org_department d ON d.dept_id = u.dept_id";

        /// <summary>
        /// 该用户是这一行的经办人（或由该用户委托给这一行的经办人）
        /// </summary>
        private const string ByUserOrPriv = "(p.user_id = @user_id OR instr(COALESCE(p.priv_user, ''), ',' || @user_id || ',') > 0)";

        /// <summary>
        /// 工作在办理中（未结束、未删除）
        /// </summary>
        private const string Running = "r.end_time IS NULL AND r.delete_flag = 0";

        /// <summary>
        /// 系统管理员（角色 no_delete）
        /// </summary>
        private const string Administrator = "EXISTS (SELECT 1 FROM org_user au JOIN org_role ar ON ar.role_id = au.role_id WHERE au.id::text = @user_id AND ar.no_delete)";

        /// <summary>
        /// 逗号列表（",1,5," 或 "1,5"）中的编号
        /// </summary>
        private static string[] Ids(string list)
        {
            // Splits on commas, semicolons or pipes, trims each piece, and drops blanks and
            // duplicates. For example, ",5, 3;5|" gives "5" and "3", and null or an empty string
            // gives an empty array.
            return (list ?? "").Split(new[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries).Select(id => id.Trim()).Where(id => id != "").Distinct().ToArray();
        }

        #endregion

        #region 自动编号与启动

        /// <summary>
        /// Builds a work name from the flow's auto_name template. It reads auto_sn without changing
        /// it; StartWork performs the increment.
        /// </summary>
        public static string GetRunNameByAutoNameTemplate(int flowId, string createUserId)
        {
            DataTable dtbType = Query("SELECT flow_name, auto_name, auto_sn, auto_len FROM org_flow_type WHERE flow_id = @flow_id", Param("@flow_id", flowId));
            // An unknown flow gives an empty name.
            if (dtbType.Rows.Count == 0)
                return string.Empty;
            DataRow drType = dtbType.Rows[0];
            DateTime now = DateTime.Now;
            string strTemplate = Convert.ToString(drType["auto_name"]);
            // Without a template, the name is the flow name followed by the current time in
            // parentheses, formatted as invariant yyyy-MM-dd HH:mm:ss.
            if (string.IsNullOrWhiteSpace(strTemplate))
                return Convert.ToString(drType["flow_name"]) + " (" + now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + ")";
            DataTable dtbUser = Query("SELECT u.user_name, u.dept_id, d.dept_name FROM org_user u LEFT JOIN org_department d ON d.dept_id = u.dept_id WHERE u.id::text = @user_id",
                User(createUserId));
            string strUserName = dtbUser.Rows.Count > 0 ? Convert.ToString(dtbUser.Rows[0]["user_name"]) : "";
            string strDeptName = dtbUser.Rows.Count > 0 ? Convert.ToString(dtbUser.Rows[0]["dept_name"]) : "";
            // A creator who is not found gives empty names and department 0.
            int intDeptId = dtbUser.Rows.Count > 0 ? Convert.ToInt32(dtbUser.Rows[0]["dept_id"]) : 0;
            // The serial is auto_sn plus one, left-padded with zeros to auto_len digits. With
            // auto_sn 41 and auto_len 4 it is 0042; a longer number is not cut, and auto_len 0
            // leaves it unpadded.
            string strNumber = (Convert.ToInt64(drType["auto_sn"]) + 1).ToString(CultureInfo.InvariantCulture).PadLeft(Convert.ToInt32(drType["auto_len"]), '0');
            // {Y} {M} {D} {H} {I} {S} are the date and time parts, {F} the flow name, {U} the
            // creator, {SD} the short department and {LD} the long department (falling back to the
            // short one when StringHelper returns null), and {N} the serial. Any other braces stay
            // as written.
            return strTemplate.Replace("{Y}", now.ToString("yyyy")).Replace("{M}", now.ToString("MM")).Replace("{D}", now.ToString("dd"))
                .Replace("{H}", now.ToString("HH")).Replace("{I}", now.ToString("mm")).Replace("{S}", now.ToString("ss"))
                .Replace("{F}", Convert.ToString(drType["flow_name"])).Replace("{U}", strUserName).Replace("{SD}", strDeptName)
                .Replace("{LD}", StringHelper.GetLongDeptName(intDeptId) ?? strDeptName).Replace("{N}", strNumber);
        }

        /// <summary>
        /// 新建工作：流程的自动编号加一；工作名称为空时按自动编号模板生成。流程不存在时 runId 为 0
        /// </summary>
        public static void StartWork(string runName, int flowId, string flowName, string beginUserId, string runIp, ref long runId)
        {
            if (string.IsNullOrWhiteSpace(runName))
                runName = GetRunNameByAutoNameTemplate(flowId, beginUserId);
            // One statement increments the flow's auto_sn and inserts the work with auto_counter
            // set to the new value, so both change together. When flow_id matches nothing, the CTE
            // is empty and nothing is inserted; Scalar then returns null and runId becomes 0. The
            // creator's department falls back to 0 when the user is not found.
            runId = Convert.ToInt64(Scalar("WITH t AS (UPDATE org_flow_type SET auto_sn = auto_sn + 1 WHERE flow_id = @flow_id RETURNING flow_id, auto_sn)"
                + " INSERT INTO org_flow_run (run_name, flow_id, begin_user, begin_dept, run_ip, auto_counter, create_time)"
                + " SELECT @run_name, t.flow_id, @user_id, COALESCE((SELECT u.dept_id FROM org_user u WHERE u.id::text = @user_id), 0), @run_ip, t.auto_sn, localtimestamp FROM t"
                + " RETURNING run_id", Param("@flow_id", flowId), Param("@run_name", runName), User(beginUserId), Param("@run_ip", runIp)) ?? 0L);
        }

        public static void StartWorkPostgreSQL(string runName, int flowId, string flowName, string beginUserId, string runIp, ref long runId)
        {
            StartWork(runName, flowId, flowName, beginUserId, runIp, ref runId);
        }

        public static void StartWorkMySQL(string runName, int flowId, string flowName, string beginUserId, string runIp, ref long runId)
        {
            StartWork(runName, flowId, flowName, beginUserId, runIp, ref runId);
        }

        /// <summary>
        /// 确认启动：工作还没有步骤时，创建人成为第一步（prcsId，为 0 时取流程的第一个步骤；自由流程为 1）的主办人，处于办理中
        /// </summary>
        public static void ConfirmStartWork(long runId, int prcsId, string userId)
        {
            // Inserts only when the work has no step rows yet, so a repeated call does nothing.
            // The step is @prcs_id unless that is 0, then the flow's lowest designed prcs_id, then
            // 1 when the flow has no steps. The row starts at turn 1, already opened (prcs_flag
            // 2), live, with the creator as host and to_prcs pointing at its own step; flow_prcs
            // takes the design's process_id, which is null for an undesigned step.
            Execute("INSERT INTO org_flow_run_prcs (run_id, prcs_id, prcs_id1, flow_prcs, flow_id, user_id, role_id, dept_id, turn_id, prcs_flag, op_flag, top_flag,"
                + " host_flag, top_mode, to_prcs, prcs_time, time_out, create_time)"
                + " SELECT r.run_id, s.prcs_id, s.prcs_id, fp.process_id, r.flow_id, @user_id, u.role_id, u.dept_id, 1, 2, '1', '1', '1', 0, s.prcs_id, localtimestamp,"
                + " COALESCE(fp.time_out, 0), localtimestamp"
                + " FROM org_flow_run r CROSS JOIN LATERAL (SELECT COALESCE(NULLIF(@prcs_id, 0), (SELECT min(f.prcs_id) FROM org_flow_process f WHERE f.flow_id = r.flow_id), 1) AS prcs_id) s"
                + " LEFT JOIN org_flow_process fp ON fp.flow_id = r.flow_id AND fp.prcs_id = s.prcs_id LEFT JOIN org_user u ON u.id::text = @user_id"
                + " WHERE r.run_id = @run_id AND NOT EXISTS (SELECT 1 FROM org_flow_run_prcs x WHERE x.run_id = r.run_id)",
                Run(runId), Prcs(prcsId), User(userId));
        }

        public static void ConfirmStartWorkPostgreSQL(long runId, int prcsId, string userId)
        {
            ConfirmStartWork(runId, prcsId, userId);
        }

        public static void ConfirmStartWorkMySQL(long runId, int prcsId, string userId)
        {
            ConfirmStartWork(runId, prcsId, userId);
        }

        #endregion

        #region 工作列表

        /// <summary>
        /// 待办工作：该用户在办理中的工作里尚未办完的步骤（最新接收的在前）
        /// </summary>
        public static DataTable List(string userId, string culture)
        {
            // Lists each live row whose top_flag is still 1 (RunProcessFixupCommentDone clears
            // it), held directly or by delegation, in running works only. A work appears more than
            // once when the user holds several such rows.
            return Query("SELECT r.run_id, r.run_name, r.flow_id, t.flow_name, t.flow_type, t.title_item, r.begin_user, bu.user_name AS begin_user_name, r.create_time, p.turn_id, p.prcs_id,"
                + " fp.prcs_name, p.prcs_flag, p.host_flag, p.create_time AS receive_time, p.prcs_time, p.time_out"
                + " FROM org_flow_run_prcs p JOIN org_flow_run r ON r.run_id = p.run_id JOIN org_flow_type t ON t.flow_id = r.flow_id"
                + " LEFT JOIN org_flow_process fp ON fp.flow_id = r.flow_id AND fp.prcs_id = p.prcs_id LEFT JOIN org_user bu ON bu.id::text = r.begin_user"
                + " WHERE p.op_flag = '1' AND p.top_flag = '1' AND " + ByUserOrPriv + " AND " + Running
                + " ORDER BY p.create_time DESC, r.run_id DESC", User(userId));
        }

        /// <summary>
        /// 最近经办过的工作（strId 为流程编号的逗号列表，空为全部流程；minRunId 为列出的最小工作编号），最近的在前，至多 50 条
        /// </summary>
        public static DataTable Recent(string userId, string strId, long minRunId = 0)
        {
            // Groups the user's rows per work and orders by the latest arrival among them; ended
            // works are included. An empty strId gives an empty @flow_ids, which disables the flow
            // filter. Ids normalises the list first, so " 3;7 " becomes "3,7".
            return Query("SELECT r.run_id, r.run_name, r.flow_id, t.flow_name, t.flow_type, r.begin_user, bu.user_name AS begin_user_name, bd.dept_name AS begin_dept_name, r.create_time, r.end_time,"
                + " max(p.create_time) AS last_time FROM org_flow_run r JOIN org_flow_run_prcs p ON p.run_id = r.run_id JOIN org_flow_type t ON t.flow_id = r.flow_id"
                + " LEFT JOIN org_user bu ON bu.id::text = r.begin_user LEFT JOIN org_department bd ON bd.dept_id = bu.dept_id"
                + " WHERE r.delete_flag = 0 AND " + ByUserOrPriv + " AND (@flow_ids = '' OR r.flow_id::text = ANY (string_to_array(@flow_ids, ','))) AND r.run_id >= @min_run_id"
                + " GROUP BY r.run_id, t.flow_name, t.flow_type, bu.user_name, bd.dept_name ORDER BY last_time DESC, r.run_id DESC LIMIT 50", User(userId), Param("@flow_ids", string.Join(",", Ids(strId))),
                Param("@min_run_id", minRunId));
        }

        /// <summary>
        /// 该用户在该工作中当前的步骤（在办的行）
        /// </summary>
        public static DataTable GetCurrentWorkByRunId(string userId, long runId)
        {
            // Can return several rows when the user holds live rows in more than one step, or
            // holds one both directly and as a delegate; the latest turn comes first.
            return Query(RunPrcs + " WHERE p.run_id = @run_id AND p.op_flag = '1' AND " + ByUserOrPriv + " ORDER BY p.turn_id DESC, p.id", Run(runId), User(userId));
        }

        /// <summary>
        /// 可以收回的步骤：该用户最近转交的一步，下一步还没有人开始办理
        /// </summary>
        public static DataTable GetCallbackWorkByRunId(string userId, long runId)
        {
            // A row qualifies when the user personally closed it by a normal forward (neither back
            // nor transfer) in the arrival just before the latest one, and no row of the latest
            // arrival has been opened yet. For example, with turns 1 to 4, only the user's turn-3
            // rows count, and only while every turn-4 row still has prcs_flag 1.
            return Query(RunPrcs + " WHERE p.run_id = @run_id AND p.user_id = @user_id AND p.prcs_flag = 3 AND p.back = '0' AND p.transfer = '0' AND " + Running
                + " AND p.turn_id = (SELECT max(x.turn_id) FROM org_flow_run_prcs x WHERE x.run_id = p.run_id) - 1"
                + " AND NOT EXISTS (SELECT 1 FROM org_flow_run_prcs x WHERE x.run_id = p.run_id AND x.turn_id = p.turn_id + 1 AND x.prcs_flag <> 1)"
                + " ORDER BY p.id", Run(runId), User(userId));
        }

        /// <summary>
        /// 监控：工作当前在办的步骤；该用户不能监控时为空表
        /// </summary>
        public static DataTable GetCurrentWorkByMonitor(string userId, long runId)
        {
            // The rights check runs first in C# and is passed in as a boolean parameter, so a user
            // who may not monitor gets the same columns with no rows.
            return Query(RunPrcs + " WHERE p.run_id = @run_id AND p.op_flag = '1' AND @is_monitor ORDER BY p.turn_id, p.id", Run(runId),
                Param("@is_monitor", IsMonitor(runId, userId)));
        }

        /// <summary>
        /// 可监控：流程的管理人员，或系统管理员
        /// </summary>
        public static bool IsMonitor(long runId, string userId)
        {
            // manage_user is wrapped in commas and searched for ",id,", so a list like 3,12
            // matches user 12 but not user 2.
            return Convert.ToInt64(Scalar("SELECT count(*) FROM org_flow_run r JOIN org_flow_type t ON t.flow_id = r.flow_id WHERE r.run_id = @run_id"
                + " AND (instr(',' || COALESCE(t.manage_user, '') || ',', ',' || @user_id || ',') > 0 OR " + Administrator + ")", Run(runId), User(userId))) > 0;
        }

        /// <summary>
        /// 标题字段（字段列表，可带“|”分段）的值，以空格连接
        /// </summary>
        public static string DisplayTitleItem(long runId, string titleItem)
        {
            // The list goes through Ids, so "|" and ";" separate items just as commas do.
            string[] arrItem = Ids(titleItem);
            if (arrItem.Length == 0)
                return string.Empty;
            DataTable dtb = Query("SELECT item_id, item_data FROM org_flow_run_data WHERE run_id = @run_id AND item_id = ANY (string_to_array(@items, ','))",
                Run(runId), Param("@items", string.Join(",", arrItem)));
            // Values are joined in the order of the title list, not the order of the query rows.
            // An item with no row or an empty value is skipped, so two items give a single word
            // when one is blank. Doubling quotes keeps the DataTable filter expression valid for
            // ids that contain a quote.
            return string.Join(" ", arrItem.Select(item => dtb.Select("item_id = '" + item.Replace("'", "''") + "'").Select(dr => Convert.ToString(dr["item_data"])).FirstOrDefault())
                .Where(value => !string.IsNullOrEmpty(value)));
        }

        #endregion

        #region 移交、收回

        /// <summary>
        /// 移交：fromId 在该步骤的在办行交出（transfer），toId 在同一次到达中接手（主办标记不变）
        /// </summary>
        public static void RunProcessUserChange(long runId, int prcsId, string fromId, string toId)
        {
            // Nothing happens when toId is empty, equals fromId, or is not an enabled user.
            if (string.IsNullOrEmpty(toId) || toId == fromId || Scalar("SELECT 1 FROM org_user WHERE id::text = @to_id AND NOT disabled", Param("@to_id", toId)) == null)
                return;
            // The CTE closes fromId's live row of that step as transferred and returns it. The
            // INSERT copies it for toId as a new unopened live row in the same turn, keeping the
            // host flag, mode, delegates and time limit. fromId must match the row's own user_id,
            // since a delegate does not match here; if no row matched, the CTE is empty and
            // nothing is inserted.
            Execute("WITH o AS (UPDATE org_flow_run_prcs p SET op_flag = '0', prcs_flag = 3, transfer = '1', to_prcs = p.prcs_id, deliver_time = localtimestamp"
                + " FROM org_flow_run r WHERE r.run_id = p.run_id AND " + Running + " AND p.run_id = @run_id AND p.prcs_id = @prcs_id AND p.user_id = @user_id AND p.op_flag = '1'"
                + " RETURNING p.*)"
                + " INSERT INTO org_flow_run_prcs (run_id, prcs_id, prcs_id1, flow_prcs, flow_id, user_id, role_id, dept_id, turn_id, prcs_flag, op_flag, top_flag, host_flag,"
                + " top_mode, to_prcs, priv_user, time_out, create_time)"
                + " SELECT o.run_id, o.prcs_id, o.prcs_id1, o.flow_prcs, o.flow_id, u.id::text, u.role_id, u.dept_id, o.turn_id, 1, '1', '1', o.host_flag, o.top_mode, o.prcs_id,"
                + " o.priv_user, o.time_out, localtimestamp FROM o JOIN org_user u ON u.id::text = @to_id",
                Run(runId), Prcs(prcsId), User(fromId), Param("@to_id", toId));
        }

        /// <summary>
        /// 流程管理中更换经办人（与移交相同）
        /// </summary>
        public static void RunProcessUserChangeByManager(long runId, int prcsId, string fromId, string toId, bool isAdministrator)
        {
            RunProcessUserChange(runId, prcsId, fromId, toId);
        }

        /// <summary>
        /// 工作中尚未办完的经办人
        /// </summary>
        public static DataTable NoFinishUser(long runId)
        {
            // Pending means live with top_flag not yet cleared, so rows marked done by
            // RunProcessFixupCommentDone are left out.
            return Query(RunPrcs + " WHERE p.run_id = @run_id AND p.op_flag = '1' AND p.top_flag = '1' ORDER BY p.turn_id, p.id", Run(runId));
        }

        /// <summary>
        /// 收回（存储过程 FLOW_RUN_CALLBACK_POST）：下一步已有人开始办理时不收回，返回 false
        /// </summary>
        public static bool RunProcessCallBack(long runId, int prcsId, string userId)
        {
            DataTable dtb = Query("CALL flow_run_callback_post(@run_id, @user_id, NULL)", Run(runId), User(userId));
            // Only the exact text CallBackDone in error_message counts as success; any other
            // message, or no row at all, returns false.
            return dtb.Rows.Count > 0 && Convert.ToString(dtb.Rows[0]["error_message"]) == CallBackDone;
        }

        /// <summary>
        /// FLOW_RUN_CALLBACK_POST 收回成功时的信息
        /// </summary>
        public const string CallBackDone = "工作已收回";

        public static DataTable RunProcessFixupNoFinishUser(long runId, int prcsId)
        {
            // Same pending rule as NoFinishUser, limited to one designed step.
            return Query(RunPrcs + " WHERE p.run_id = @run_id AND p.prcs_id = @prcs_id AND p.op_flag = '1' AND p.top_flag = '1' ORDER BY p.turn_id, p.id", Run(runId), Prcs(prcsId));
        }

        /// <summary>
        /// 工作经过的步骤（全部步骤行，按到达次序）
        /// </summary>
        public static DataTable RunProcessFixupPassed(long runId, string currentCulture)
        {
            // Every row is returned, transferred and closed ones included, ordered by turn and
            // then by insertion.
            return Query(RunPrcs + " WHERE p.run_id = @run_id ORDER BY p.turn_id, p.id", Run(runId));
        }

        public static DataTable RunProcessFreePassed(long runId)
        {
            return RunProcessFixupPassed(runId, null);
        }

        /// <summary>
        /// 经办人：该用户在该步骤有在办的行，且工作在办理中
        /// </summary>
        public static bool IsOp(long runId, int prcsId, string userId)
        {
            // Counts a live row of the step, held directly or by delegation, in a running work.
            // Unlike CanPassOn, host status is not considered.
            return Convert.ToInt64(Scalar("SELECT count(*) FROM org_flow_run_prcs p JOIN org_flow_run r ON r.run_id = p.run_id WHERE p.run_id = @run_id AND p.prcs_id = @prcs_id"
                + " AND p.op_flag = '1' AND " + ByUserOrPriv + " AND " + Running, Run(runId), Prcs(prcsId), User(userId))) > 0;
        }

        /// <summary>
        /// 可以转交（回退、结束）：在该步骤有在办的行，且是主办人，或这次到达没有主办人
        /// </summary>
        internal static bool CanPassOn(long runId, int prcsId, string userId)
        {
            // The user must be the host, or any holder when no live row of that arrival carries
            // host_flag 1. With two live rows both at host_flag 0, either user may pass on; once
            // one is host, only that one can.
            return Convert.ToInt64(Scalar("SELECT count(*) FROM org_flow_run_prcs p JOIN org_flow_run r ON r.run_id = p.run_id WHERE p.run_id = @run_id AND p.prcs_id = @prcs_id"
                + " AND p.op_flag = '1' AND " + ByUserOrPriv + " AND " + Running + " AND (p.host_flag = '1' OR NOT EXISTS (SELECT 1 FROM org_flow_run_prcs h"
                + " WHERE h.run_id = p.run_id AND h.turn_id = p.turn_id AND h.op_flag = '1' AND h.host_flag = '1'))", Run(runId), Prcs(prcsId), User(userId))) > 0;
        }

        #endregion

        #region 步骤信息

        /// <summary>
        /// 工作所属流程中该步骤的设定（连同工作编号、名称）
        /// </summary>
        public static DataTable RunProcessGetInfo(long runId, int prcsId)
        {
            // Returns no row when the step is not part of the design of the work's flow.
            return Query("SELECT r.run_id, r.run_name, p.* FROM org_flow_run r JOIN org_flow_process p ON p.flow_id = r.flow_id WHERE r.run_id = @run_id AND p.prcs_id = @prcs_id",
                Run(runId), Prcs(prcsId));
        }

        /// <summary>
        /// 固定流程：当前步骤可以转去的步骤；下一步为空或含 0 时另有一行“结束”（prcs_id 0）
        /// </summary>
        public static DataTable RunProcessFixupNextInfo(long runId, int prcsId, string currentCulture)
        {
            // prcs_to is a comma list of designed step numbers with spaces removed; each listed
            // number that exists in the flow gives one row.
            DataTable dtb = Query("SELECT p.* FROM org_flow_run r JOIN org_flow_process c ON c.flow_id = r.flow_id AND c.prcs_id = @prcs_id"
                + " JOIN org_flow_process p ON p.flow_id = r.flow_id AND p.prcs_id::text = ANY (string_to_array(replace(COALESCE(c.prcs_to, ''), ' ', ''), ','))"
                + " WHERE r.run_id = @run_id ORDER BY p.prcs_id", Run(runId), Prcs(prcsId));
            // The raw list is read again so an explicit end (a 0 entry) can be told apart from a
            // list of steps.
            string strPrcsTo = Convert.ToString(Scalar("SELECT COALESCE(c.prcs_to, '') FROM org_flow_run r JOIN org_flow_process c ON c.flow_id = r.flow_id AND c.prcs_id = @prcs_id"
                + " WHERE r.run_id = @run_id", Run(runId), Prcs(prcsId))) ?? "";
            // An end row is added when prcs_to is empty, lists 0, or names no existing step. For
            // example, 2,0 gives step 2 plus End, and 9 with no step 9 gives only End.
            if (Ids(strPrcsTo).Length == 0 || Ids(strPrcsTo).Contains("0") || dtb.Rows.Count == 0)
            {
                DataRow drEnd = dtb.NewRow();
                drEnd["prcs_id"] = 0;
                // Only prcs_id and prcs_name are set, and the row's other columns stay null.
                // Cultures starting with en get the English label.
                drEnd["prcs_name"] = (currentCulture ?? "").StartsWith("en", StringComparison.OrdinalIgnoreCase) ? "End" : "结束";
                dtb.Rows.Add(drEnd);
            }
            return dtb;
        }

        /// <summary>
        /// 工作的创建人
        /// </summary>
        public static DataTable CreateUser(long runId)
        {
            return Query("SELECT r.begin_user AS user_id, u.user_name, d.dept_name, r.create_time FROM org_flow_run r LEFT JOIN org_user u ON u.id::text = r.begin_user"
                + " LEFT JOIN org_department d ON d.dept_id = u.dept_id WHERE r.run_id = @run_id", Run(runId));
        }

        /// <summary>
        /// 办理过该工作的人员（按第一次到达的次序）
        /// </summary>
        public static DataTable PassUser(long runId)
        {
            // One row per user who holds rows directly, ordered by first arrival; users who only
            // appear in priv_user are not listed.
            return Query("SELECT p.user_id, u.user_name, d.dept_name, min(p.turn_id) AS turn_id FROM org_flow_run_prcs p LEFT JOIN org_user u ON u.id::text = p.user_id"
                + " LEFT JOIN org_department d ON d.dept_id = u.dept_id WHERE p.run_id = @run_id GROUP BY p.user_id, u.user_name, d.dept_name ORDER BY min(p.turn_id)", Run(runId));
        }

        /// <summary>
        /// 步骤可选的经办人：步骤的经办人员，或经办部门（0 为全体）的人员；is_host 1 为默认主办人。工作所属流程没有该步骤（自由流程）时为全体在职人员
        /// </summary>
        private const string Candidates = "SELECT u.id::text AS user_id, u.user_name, u.dept_id, d.dept_name,"
            + " CASE WHEN instr(',' || COALESCE(p.auto_user_op, '') || ',', ',' || u.id || ',') > 0 THEN 1 ELSE 0 END AS is_host"
            + " FROM org_flow_run r LEFT JOIN org_flow_process p ON p.flow_id = r.flow_id AND p.prcs_id = @prcs_id"
            + " JOIN org_user u ON NOT u.disabled AND u.user_status = 0 AND (p.process_id IS NULL OR instr(',' || COALESCE(p.prcs_user, '') || ',', ',' || u.id || ',') > 0"
            + " OR instr(',' || COALESCE(p.prcs_dept, '') || ',', ',' || u.dept_id || ',') > 0 OR instr(',' || COALESCE(p.prcs_dept, '') || ',', ',0,') > 0)"
            + " LEFT JOIN org_department d ON d.dept_id = u.dept_id WHERE r.run_id = @run_id";

        public static DataTable RunProcessByUser(long runId, int prcsId)
        {
            // Candidates keeps enabled users with user_status 0 who are listed in prcs_user, whose
            // department is in prcs_dept, or any such user when prcs_dept contains 0; ids are
            // matched as ",id," inside the comma-wrapped lists. For an undesigned step process_id
            // is null, so everyone qualifies. is_host marks users listed in auto_user_op.
            return Query(Candidates + " ORDER BY u.dept_id, u.id", Run(runId), Prcs(prcsId));
        }

        public static bool RunProcessByUserVerify(long runId, int prcsId, string userId)
        {
            // Wraps the same candidate query with a filter on one user id, so verification follows
            // exactly the rules used for the list.
            return Convert.ToInt64(Scalar("SELECT count(*) FROM (" + Candidates + " AND u.id::text = @user_id) c", Run(runId), Prcs(prcsId), User(userId))) > 0;
        }

        public static DataTable RunProcessByDept(long runId, int prcsId)
        {
            // Each candidate department appears once.
            return Query("SELECT DISTINCT c.dept_id, c.dept_name FROM (" + Candidates + ") c ORDER BY c.dept_id", Run(runId), Prcs(prcsId));
        }

        /// <summary>
        /// 按人员：每位经办人的步骤数与最后到达时间
        /// </summary>
        public static DataTable ByUser(long runId)
        {
            // prcs_count counts every row of the user in this work, transferred and closed ones
            // included.
            return Query("SELECT p.user_id, u.user_name, d.dept_name, count(*) AS prcs_count, max(p.create_time) AS last_time FROM org_flow_run_prcs p"
                + " LEFT JOIN org_user u ON u.id::text = p.user_id LEFT JOIN org_department d ON d.dept_id = u.dept_id WHERE p.run_id = @run_id"
                + " GROUP BY p.user_id, u.user_name, d.dept_name ORDER BY min(p.turn_id)", Run(runId));
        }

        /// <summary>
        /// 该用户所在（在办，否则最近）步骤的隐藏字段
        /// </summary>
        public static string HiddenItem(long runId, string userId)
        {
            // Prefers a live row, then the latest turn. The inner join skips rows whose step is
            // not designed, and the result is empty when nothing matches.
            return Convert.ToString(Scalar("SELECT fp.hidden_item FROM org_flow_run_prcs p JOIN org_flow_run r ON r.run_id = p.run_id"
                + " JOIN org_flow_process fp ON fp.flow_id = r.flow_id AND fp.prcs_id = p.prcs_id WHERE p.run_id = @run_id AND " + ByUserOrPriv
                + " ORDER BY p.op_flag DESC, p.turn_id DESC LIMIT 1", Run(runId), User(userId))) ?? string.Empty;
        }

        #endregion

        #region 转交、回退、办理完毕、结束

        /// <summary>
        /// 转交：当前步骤在办的行转出（to_prcs = flowPrcs），toId（人员编号的逗号列表）在下一步各得一行；
        /// hostFlag 1 时列表中第一位为主办人，topFlag 为主办方式，ruleUser 为委托给他们的人员。flowPrcs 为 0 时结束工作。
        /// 只有当前步骤的主办人（没有主办人时任一经办人）可以转交
        /// </summary>
        public static void RunProcessForward(long runId, int prcsId, string userId, string toId, int flowPrcs, int hostFlag, int topFlag, string ruleUser)
        {
            // flowPrcs 0 ends the work, still subject to the CanPassOn check inside
            // RunProcessFixedStepsComplete.
            if (flowPrcs == 0)
            {
                RunProcessFixedStepsComplete(runId, prcsId, userId);
                return;
            }
            // A user who may not pass on is ignored without an error.
            if (CanPassOn(runId, prcsId, userId))
                Forward(runId, prcsId, toId, flowPrcs, hostFlag, topFlag, ruleUser, false);
        }

        /// <summary>
        /// 转到下一步（或回退到 flowPrcs）：当前步骤在办的行转出，新的一次到达给 toId 中的人员。没有有效人员时不转
        /// </summary>
        private static void Forward(long runId, int prcsId, string toId, int flowPrcs, int hostFlag, int topFlag, string ruleUser, bool isBack)
        {
            // toId is normalised and must contain at least one enabled user before anything
            // changes, so an invalid list leaves the current step live.
            string[] arrId = Ids(toId);
            if (arrId.Length == 0 || Convert.ToInt64(Scalar("SELECT count(*) FROM org_user WHERE NOT disabled AND id::text = ANY (string_to_array(@to_id, ','))",
                Param("@to_id", string.Join(",", arrId)))) == 0)
                return;
            // Delegates are stored comma-wrapped, so 7;9 becomes ,7,9,, matching the ",id," search
            // of ByUserOrPriv; having no delegates stores NULL.
            string[] arrRule = Ids(ruleUser);
            // c closes every live row of the current step, whoever holds it, recording back and
            // the target step. n is the work's highest turn plus one, so closing turn 3 inserts
            // turn-4 rows. One unopened live row is added per enabled user in toId order, with
            // host_flag 1 for list position 1 when hostFlag is 1. EXISTS (SELECT 1 FROM c) stops
            // the insert when nothing was closed, for example in an ended work.
            Execute("WITH c AS (UPDATE org_flow_run_prcs p SET op_flag = '0', prcs_flag = 3, back = @back, to_prcs = @flow_prcs, deliver_time = localtimestamp"
                + " FROM org_flow_run r WHERE r.run_id = p.run_id AND " + Running + " AND p.run_id = @run_id AND p.prcs_id = @prcs_id AND p.op_flag = '1' RETURNING p.turn_id),"
                + " n AS (SELECT COALESCE((SELECT max(x.turn_id) FROM org_flow_run_prcs x WHERE x.run_id = @run_id), 0) + 1 AS turn_id)"
                + " INSERT INTO org_flow_run_prcs (run_id, prcs_id, prcs_id1, flow_prcs, flow_id, user_id, role_id, dept_id, turn_id, prcs_flag, op_flag, top_flag, host_flag,"
                + " top_mode, to_prcs, priv_user, time_out, create_time)"
                + " SELECT r.run_id, @flow_prcs, @flow_prcs, fp.process_id, r.flow_id, u.id::text, u.role_id, u.dept_id, n.turn_id, 1, '1', '1',"
                + " CASE WHEN @host_flag = 1 AND x.ord = 1 THEN '1' ELSE '0' END, @top_flag, @flow_prcs, @priv_user, COALESCE(fp.time_out, 0), localtimestamp"
                + " FROM org_flow_run r CROSS JOIN n CROSS JOIN unnest(string_to_array(@to_id, ',')) WITH ORDINALITY AS x(uid, ord)"
                + " JOIN org_user u ON u.id::text = x.uid AND NOT u.disabled LEFT JOIN org_flow_process fp ON fp.flow_id = r.flow_id AND fp.prcs_id = @flow_prcs"
                + " WHERE r.run_id = @run_id AND EXISTS (SELECT 1 FROM c) ORDER BY x.ord",
                Run(runId), Prcs(prcsId), Param("@flow_prcs", flowPrcs), Param("@to_id", string.Join(",", arrId)), Param("@host_flag", hostFlag), Param("@top_flag", topFlag),
                Param("@priv_user", arrRule.Length == 0 ? null : "," + string.Join(",", arrRule) + ","), Param("@back", isBack ? "1" : "0"));
        }

        /// <summary>
        /// 回退：当前步骤在办的行转出（back），工作回到 toPrcsId 最近一次（未移交的）经办人手中，主办标记照旧
        /// </summary>
        public static void RunProcessTurnBack(long runId, int prcsId, string userId, int toPrcsId)
        {
            // Only a user who may pass on can send the work back.
            if (!CanPassOn(runId, prcsId, userId))
                return;
            // Picks the latest arrival at toPrcsId whose rows were closed without transfer, taking
            // all of its rows with the host first. If step 2 was reached at turns 2 and 5, the
            // turn-5 handlers are chosen.
            DataTable dtb = Query("SELECT p.user_id, p.host_flag, p.top_mode, p.priv_user FROM org_flow_run_prcs p WHERE p.run_id = @run_id AND p.prcs_id = @to_prcs AND p.transfer = '0'"
                + " AND p.op_flag = '0' AND p.turn_id = (SELECT max(x.turn_id) FROM org_flow_run_prcs x WHERE x.run_id = @run_id AND x.prcs_id = @to_prcs AND x.transfer = '0' AND x.op_flag = '0')"
                + " ORDER BY p.host_flag DESC, p.id", Run(runId), Param("@to_prcs", toPrcsId));
            // Nothing is done when the step has no such earlier arrival.
            if (dtb.Rows.Count == 0)
                return;
            DataRow drFirst = dtb.Rows[0];
            // The earlier handlers are passed to Forward with the host row first, so its
            // position-1 rule gives the host flag back. The mode and delegates come from that
            // first row, and the closed rows are marked back.
            Forward(runId, prcsId, string.Join(",", dtb.Rows.Cast<DataRow>().Select(dr => Convert.ToString(dr["user_id"]))), toPrcsId,
                Convert.ToString(drFirst["host_flag"]) == "1" ? 1 : 0, Convert.ToInt32(drFirst["top_mode"]), Convert.ToString(drFirst["priv_user"]), true);
        }

        /// <summary>
        /// 办理完毕：该用户在该步骤的那部分已办完（仍可由主办人转交）
        /// </summary>
        public static void RunProcessFixupCommentDone(long runId, int prcsId, string userId)
        {
            // Clears top_flag so the row leaves the pending lists while staying live (op_flag 1),
            // and keeps any existing start time. It applies to every live, pending row of the user
            // in that step.
            Execute("UPDATE org_flow_run_prcs p SET top_flag = '0', prcs_flag = 2, prcs_time = COALESCE(p.prcs_time, localtimestamp) FROM org_flow_run r"
                + " WHERE r.run_id = p.run_id AND " + Running + " AND p.run_id = @run_id AND p.prcs_id = @prcs_id AND p.op_flag = '1' AND p.top_flag = '1' AND " + ByUserOrPriv,
                Run(runId), Prcs(prcsId), User(userId));
        }

        /// <summary>
        /// 结束工作：全部在办的行结束（prcs_flag 4），工作记下结束时间
        /// </summary>
        private static void Complete(long runId)
        {
            // The CTE closes all live rows with prcs_flag 4 and to_prcs 0. end_time is set only
            // when at least one row was closed, so a work without live rows, or one that has
            // already ended, is left unchanged.
            Execute("WITH c AS (UPDATE org_flow_run_prcs p SET op_flag = '0', prcs_flag = 4, to_prcs = 0, deliver_time = localtimestamp WHERE p.run_id = @run_id AND p.op_flag = '1'"
                + " AND EXISTS (SELECT 1 FROM org_flow_run r WHERE r.run_id = p.run_id AND " + Running + ") RETURNING p.run_id)"
                + " UPDATE org_flow_run r SET end_time = localtimestamp WHERE r.run_id = @run_id AND r.end_time IS NULL AND EXISTS (SELECT 1 FROM c)", Run(runId));
        }

        public static void RunProcessFixedStepsComplete(long runId, int prcsId, string userId)
        {
            // The fixed, free and one-step variants all end the work the same way once CanPassOn
            // allows it.
            if (CanPassOn(runId, prcsId, userId))
                Complete(runId);
        }

        public static void RunProcessFreeStepsComplete(long runId, int prcsId, string userId)
        {
            RunProcessFixedStepsComplete(runId, prcsId, userId);
        }

        public static void RunProcessOneStepComplete(long runId, int prcsId, string userId)
        {
            RunProcessFixedStepsComplete(runId, prcsId, userId);
        }

        /// <summary>
        /// 流程管理的转交：不论操作人，转出该步骤在办的行
        /// </summary>
        public static void RunProcessForwardByManager(long runId, int prcsId, string userId, string toId, int flowPrcs, int hostFlag, int topFlag, string ruleUser, bool isAdministrator)
        {
            // No CanPassOn check is made here; the step's live rows are closed whoever holds them.
            if (flowPrcs == 0)
                Complete(runId);
            else
                Forward(runId, prcsId, toId, flowPrcs, hostFlag, topFlag, ruleUser, false);
        }

        public static void RunProcessFixedStepsCompleteByManager(long runId, int prcsId, string userId)
        {
            // Ends the work without checking who is asking.
            Complete(runId);
        }

        public static void RunProcessFreeStepsCompleteByManager(long runId, int prcsId, string userId)
        {
            Complete(runId);
        }

        #endregion

        #region 附件、表单、流程图

        /// <summary>
        /// 公共附件（文件行）；isFlowDoc 为流程的文档设置是否启用，attachmentId 为工作的附件编码
        /// </summary>
        public static DataTable PublicAttachInfo(long runId, ref bool isFlowDoc, ref string attachmentId)
        {
            // A missing work gives a disabled flow_doc and an empty attachment code, which is
            // still passed to FlowFilesDao.
            DataTable dtb = Query("SELECT r.attachment_id, t.flow_doc FROM org_flow_run r LEFT JOIN org_flow_type t ON t.flow_id = r.flow_id WHERE r.run_id = @run_id", Run(runId));
            string strFlowDoc = dtb.Rows.Count > 0 ? Convert.ToString(dtb.Rows[0]["flow_doc"]) : "";
            isFlowDoc = strFlowDoc != "" && strFlowDoc != "0";
            attachmentId = dtb.Rows.Count > 0 ? Convert.ToString(dtb.Rows[0]["attachment_id"]) : "";
            return FlowFilesDao.SelectByAttachmentId(attachmentId);
        }

        /// <summary>
        /// 工作所属流程的表单 1-3（form_no 为 1、2、3）
        /// </summary>
        public static DataTable Forms(long runId)
        {
            // form_no is 1 for the flow's main form and 2 for the second, otherwise 3. A form set
            // in more than one slot appears once, with the first matching number.
            return Query("SELECT f.*, CASE f.form_id WHEN t.form_id THEN 1 WHEN t.form_id2 THEN 2 ELSE 3 END AS form_no FROM org_flow_run r JOIN org_flow_type t ON t.flow_id = r.flow_id"
                + " JOIN org_flow_form f ON f.form_id IN (t.form_id, t.form_id2, t.form_id3) WHERE r.run_id = @run_id ORDER BY form_no", Run(runId));
        }

        /// <summary>
        /// 经过的每个步骤一行（该步骤最近一次到达）
        /// </summary>
        public static DataTable DiagramAllRunPrcsDistinct(long runId)
        {
            // For each step, DISTINCT ON keeps the row of its latest turn, preferring the host row
            // and then the lowest id. The outer query attaches the RunPrcs columns to those ids.
            return Query("SELECT * FROM (" + RunPrcs + " WHERE p.run_id = @run_id) s WHERE s.id IN (SELECT DISTINCT ON (x.prcs_id) x.id FROM org_flow_run_prcs x"
                + " WHERE x.run_id = @run_id ORDER BY x.prcs_id, x.turn_id DESC, x.host_flag DESC, x.id) ORDER BY s.prcs_id", Run(runId));
        }

        /// <summary>
        /// 流程的全部步骤连同在该工作中的情况：last_turn 最近一次到达（未到达为空），is_current 1 为当前步骤
        /// </summary>
        public static DataTable DiagramAllRunPrcsInfo(long runId)
        {
            // The list starts from the design, so steps the work passed through that are not
            // designed do not appear; is_current is 1 while any row of the step is live.
            return Query("SELECT fp.*, (SELECT max(x.turn_id) FROM org_flow_run_prcs x WHERE x.run_id = r.run_id AND x.prcs_id = fp.prcs_id) AS last_turn,"
                + " CASE WHEN EXISTS (SELECT 1 FROM org_flow_run_prcs x WHERE x.run_id = r.run_id AND x.prcs_id = fp.prcs_id AND x.op_flag = '1') THEN 1 ELSE 0 END AS is_current"
                + " FROM org_flow_run r JOIN org_flow_process fp ON fp.flow_id = r.flow_id WHERE r.run_id = @run_id ORDER BY fp.prcs_id", Run(runId));
        }

        public static DataTable GetAllRunPrcs(long runId)
        {
            return RunProcessFixupPassed(runId, null);
        }

        /// <summary>
        /// 工作的全部会签意见（连同人员、步骤名称）
        /// </summary>
        public static DataTable GetAllRunComment(long runId)
        {
            // Comments are ordered by turn, then edit time, then id.
            return Query("SELECT c.*, u.user_name, d.dept_name, fp.prcs_name FROM org_flow_run_comment c JOIN org_flow_run r ON r.run_id = c.run_id"
                + " LEFT JOIN org_flow_process fp ON fp.flow_id = r.flow_id AND fp.prcs_id = c.prcs_id LEFT JOIN org_user u ON u.id::text = c.user_id"
                + " LEFT JOIN org_department d ON d.dept_id = u.dept_id WHERE c.run_id = @run_id ORDER BY c.turn_id, c.edit_time, c.comment_id", Run(runId));
        }

        /// <summary>
        /// 可以查阅：创建人、经办过的人员（含委托人）、流程的查询人员与管理人员、系统管理员
        /// </summary>
        public static bool IsView(long runId, string userId)
        {
            // A deleted work is viewable by no one, administrators included. List membership in
            // query_user and manage_user uses the ",id," match.
            return Convert.ToInt64(Scalar("SELECT count(*) FROM org_flow_run r JOIN org_flow_type t ON t.flow_id = r.flow_id WHERE r.run_id = @run_id AND r.delete_flag = 0 AND"
                + " (r.begin_user = @user_id OR EXISTS (SELECT 1 FROM org_flow_run_prcs p WHERE p.run_id = r.run_id AND " + ByUserOrPriv + ")"
                + " OR instr(',' || COALESCE(t.query_user, '') || ',', ',' || @user_id || ',') > 0 OR instr(',' || COALESCE(t.manage_user, '') || ',', ',' || @user_id || ',') > 0"
                + " OR " + Administrator + ")", Run(runId), User(userId))) > 0;
        }

        /// <summary>
        /// 监控：该用户管理的流程（系统管理员为全部流程）的工作，每个在办的行一行，已结束的工作一行（步骤为空）
        /// </summary>
        public static DataTable Monitor(string userId)
        {
            // The LEFT JOIN on live rows gives one row per live step row, and a single row with
            // null step columns for a work that has none, such as an ended one; a null time_out
            // becomes 0.
            return Query("SELECT r.run_id, r.run_name, r.flow_id, t.flow_name, r.begin_user, bu.user_name AS begin_user_name, bd.dept_name AS begin_dept_name, r.create_time,"
                + " r.end_time, p.turn_id, p.prcs_id, fp.prcs_name, p.user_id, u.user_name, d.dept_name, p.prcs_flag, p.host_flag, p.create_time AS receive_time, p.prcs_time,"
                + " COALESCE(p.time_out, 0) AS time_out"
                + " FROM org_flow_run r JOIN org_flow_type t ON t.flow_id = r.flow_id LEFT JOIN org_flow_run_prcs p ON p.run_id = r.run_id AND p.op_flag = '1'"
                + " LEFT JOIN org_flow_process fp ON fp.flow_id = r.flow_id AND fp.prcs_id = p.prcs_id LEFT JOIN org_user u ON u.id::text = p.user_id"
                + " LEFT JOIN org_department d ON d.dept_id = u.dept_id LEFT JOIN org_user bu ON bu.id::text = r.begin_user LEFT JOIN org_department bd ON bd.dept_id = bu.dept_id"
                + " WHERE r.delete_flag = 0 AND (instr(',' || COALESCE(t.manage_user, '') || ',', ',' || @user_id || ',') > 0 OR " + Administrator + ")"
                + " ORDER BY r.run_id DESC, p.turn_id, p.id", User(userId));
        }

        #endregion

        #region 我的工作

        /// <summary>
        /// 我的工作：该用户创建或经办过的工作（未删除），最新的在前；pageIndex 从 1 起，pageSize 不大于 0 时不分页；
        /// isCountNumber 时返回一行 records（总数）
        /// </summary>
        public static DataTable MyWork(long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            // The shared filter makes the count and the page select the same works.
            const string strWhere = " WHERE r.delete_flag = 0 AND (r.begin_user = @user_id OR EXISTS (SELECT 1 FROM org_flow_run_prcs p WHERE p.run_id = r.run_id AND " + ByUserOrPriv + "))";
            if (isCountNumber)
                return Query("SELECT count(*) AS records FROM org_flow_run r" + strWhere, User(userId));
            // prcs_name lists the distinct names of the live steps, or null when there are none.
            // The offset is (pageIndex − 1) × pageSize, with pageIndex raised to at least 1:
            // pageSize 20 and pageIndex 3 give OFFSET 40, and page 0 is treated as page 1.
            return Query("SELECT r.run_id, r.run_name, r.flow_id, t.flow_name, t.flow_type, r.begin_user, bu.user_name AS begin_user_name, bd.dept_name AS begin_dept_name, r.create_time, r.end_time,"
                + " (SELECT string_agg(DISTINCT fp.prcs_name, ',') FROM org_flow_run_prcs c JOIN org_flow_process fp ON fp.flow_id = r.flow_id AND fp.prcs_id = c.prcs_id"
                + " WHERE c.run_id = r.run_id AND c.op_flag = '1') AS prcs_name"
                + " FROM org_flow_run r JOIN org_flow_type t ON t.flow_id = r.flow_id LEFT JOIN org_user bu ON bu.id::text = r.begin_user"
                + " LEFT JOIN org_department bd ON bd.dept_id = bu.dept_id" + strWhere + " ORDER BY r.run_id DESC"
                + (pageSize > 0 ? " LIMIT @limit OFFSET @offset" : ""), User(userId), Param("@limit", pageSize), Param("@offset", (Math.Max(pageIndex, 1) - 1) * Math.Max(pageSize, 0)));
        }

        public static DataTable MyWorkPostgreSQL(long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            return MyWork(pageSize, pageIndex, isCountNumber, userId);
        }

        public static DataTable MyWorkMySQL(long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            return MyWork(pageSize, pageIndex, isCountNumber, userId);
        }

        #endregion
    }
}

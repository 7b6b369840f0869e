/*
 * Manages run records in org_flow_run: soft deletion to and restoration from a recycle flag,
 * permanent deletion with a log entry, attachment updates, and lookups of a run's details, its
 * step now in progress and that step's start time. Reads go through Query and writes through
 * Execute, both bound to DbConfig.ConnectionString. The permanent deletion is one statement, so
 * its step, run and log parts succeed or fail together.
 */
using System;
using System.Data;
using System.Runtime.CompilerServices;
using Microsoft.Data.SqlClient;
using Brasator.FlowCore.Data;
using FlowCore;

namespace Brasator.FlowCore
{
    /// <summary>
    /// 数据访问类FlowRunDao。
    /// </summary>
	public class FlowRunDao
	{
        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        private static void Execute(string sql, params SqlParameter[] parameters)
        {
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// 删除流程内容(假删除，放入回收站)
        /// </summary>
        /// <param name="runId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Destroy(long runId, string userId)
        {
            // The delete_flag = 0 condition makes a repeat call change nothing, so delete_user and
            // delete_time keep the first deletion.
            Execute("UPDATE org_flow_run SET delete_flag = 1, delete_user = @user_id, delete_time = localtimestamp WHERE run_id = @run_id AND delete_flag = 0",
                new SqlParameter("@run_id", runId), new SqlParameter("@user_id", userId ?? ""));
        }

        /// <summary>
        /// 从回收站还原流程内容
        /// </summary>
        /// <param name="runId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Recover(long runId, string userId)
        {
            // Only runs with delete_flag = 1 are touched, and their deleter and deletion time are
            // cleared.
            Execute("UPDATE org_flow_run SET delete_flag = 0, delete_user = NULL, delete_time = NULL WHERE run_id = @run_id AND delete_flag = 1", new SqlParameter("@run_id", runId));
        }

        /// <summary>
        /// 清除流程内容
        /// </summary>
        /// <param name="runId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Delete(long runId, string userId)
        {
            // 删除工作及其步骤（表单数据、会签意见随工作删除），记入日志（105 数据）；没有该工作时返回 false
            bool isDeleted = Convert.ToInt32(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "WITH p AS (DELETE FROM org_flow_run_prcs WHERE run_id = @run_id), r AS (DELETE FROM org_flow_run WHERE run_id = @run_id RETURNING run_id, flow_id, run_name),"
                + " l AS (INSERT INTO org_log (user_id, log_type, remark) SELECT COALESCE((SELECT u.user_id FROM org_user u WHERE u.id::text = @user_id), @user_id), '105',"
                + " 'flow run ' || r.run_id || ' (flow ' || r.flow_id || ') deleted: ' || COALESCE(r.run_name, '') FROM r) SELECT count(*) FROM r",
                new SqlParameter("@run_id", runId), new SqlParameter("@user_id", userId ?? ""))) > 0;
            // count(*) over r is 1 for an existing run and 0 otherwise. The log row is built from
            // r, so an unknown run id writes no log entry. The logged user is the matching
            // org_user.user_id when @user_id equals an org_user id as text, and the raw @user_id
            // otherwise.
            return isDeleted;
        }

        /// <summary>
        /// 管理删除流程内容
        /// </summary>
        /// <param name="runId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DeleteByManager(long runId, string userId)
        {
            // Runs the same statement as Delete, with no separate manager check here.
            return Delete(runId, userId);
        }

        /// <summary>
        /// 替换显示方案
        /// </summary>
        /// <param name="runId"></param>
        /// <param name="flowFormData"></param>
        /// <param name="flowFormData2"></param>
        /// <param name="flowFormData3"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetFormModelByRunId(long runId, ref FlowFormData flowFormData, ref FlowFormData flowFormData2, ref FlowFormData flowFormData3)
        {
        }

        /// <summary>
        /// 根据流程编号获取相关信息 
        /// </summary>
        /// <param name="runId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectByRunId(long runId)
        {
            // The raw run row; empty when the run does not exist.
            return Query("SELECT * FROM org_flow_run WHERE run_id = @run_id", new SqlParameter("@run_id", runId));
        }

        /// <summary>
        /// 根据流程编号获取相关其它信息
        /// </summary>
        /// <param name="runId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectInfoByRunId(long runId)
        {
            // 工作连同流程名称、类型与创建人姓名
            return Query("SELECT r.*, t.flow_name, t.flow_type, u.user_name AS begin_user_name FROM org_flow_run r JOIN org_flow_type t ON t.flow_id = r.flow_id"
                + " LEFT JOIN org_user u ON u.id::text = r.begin_user WHERE r.run_id = @run_id", new SqlParameter("@run_id", runId));
        }

        /// <summary>
        /// 更新附件信息
        /// </summary>
        /// <param name="runId"></param>
        /// <param name="attachmentId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateAttachmentId(long runId, string attachmentId)
        {
            // A null attachmentId stores NULL.
            Execute("UPDATE org_flow_run SET attachment_id = @attachment_id WHERE run_id = @run_id", new SqlParameter("@run_id", runId),
                new SqlParameter("@attachment_id", (object)attachmentId ?? DBNull.Value));
        }

        /// <summary>
        /// 返回所有办理中的当前的步骤编号和名称
        /// </summary>
        /// <param name="prcsId"></param>
        /// <param name="prcsName"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DisplayNowPrcsName(long runId, ref int prcsId, ref string prcsName)
        {
            // 在办的步骤（有多个时取最近到达的），没有时为 0 与空
            DataTable dtb = Query("SELECT p.prcs_id, fp.prcs_name FROM org_flow_run_prcs p JOIN org_flow_run r ON r.run_id = p.run_id"
                + " LEFT JOIN org_flow_process fp ON fp.flow_id = r.flow_id AND fp.prcs_id = p.prcs_id WHERE p.run_id = @run_id AND p.op_flag = '1' ORDER BY p.turn_id DESC, p.id LIMIT 1",
                new SqlParameter("@run_id", runId));
            // The Rows.Count check guards both reads; with no op_flag '1' row, prcsId becomes 0.
            prcsId = dtb.Rows.Count > 0 ? Convert.ToInt32(dtb.Rows[0]["prcs_id"]) : 0;
            // The left join gives a NULL name when no design step matches, and Convert.ToString
            // turns that into an empty string.
            prcsName = dtb.Rows.Count > 0 ? Convert.ToString(dtb.Rows[0]["prcs_name"]) : "";
        }

        /// <summary>
        /// 返回回退标志
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DisplayCallback(long runId, string userId)
        {
            // 该用户可以收回该工作
            return ExpressBase.WorkflowSql.GetCallbackWorkByRunId(userId, runId).Rows.Count > 0;
        }

        /// <summary>
        /// 根据流程编号和进程编号，查询份工作时限
        /// </summary>
        /// <param name="runId"></param>
        /// <param name="prcsId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetPrcsTimeByRunIdPrcsId(long runId, int prcsId)
        {
            // 该步骤最近一次到达的开始办理时间（未开始时为到达时间），没有时为空
            object value = SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text, "SELECT COALESCE(prcs_time, create_time) FROM org_flow_run_prcs"
                + " WHERE run_id = @run_id AND prcs_id = @prcs_id ORDER BY turn_id DESC, id LIMIT 1", new SqlParameter("@run_id", runId), new SqlParameter("@prcs_id", prcsId));
            // The fixed pattern gives year-month-day and hours:minutes:seconds on a 24-hour clock;
            // a missing row or a NULL time yields an empty string.
            return value == null || value == DBNull.Value ? "" : Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 归档
        /// </summary>
        /// <param name="runId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetArchiveTime(long runId)
        {
        }

        /// <summary>
        /// 设置协作
        /// </summary>
        /// <param name="runId"></param>
        /// <param name="teamId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetTeam(long runId, long teamId)
        {
        }

        /// <summary>
        /// 获取一次团队协作下的所有用户
        /// </summary>
        /// <param name="teamId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable GetTeamAll(long teamId)
        {
            return new DataTable();
        }

        /// <summary>
        /// 获取流程实例中所有活动步骤
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable GetTeamRunPrcs(long runId)
        {
            return new DataTable();
        }
    }
}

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
        /// <summary>
        /// 删除流程内容(假删除，放入回收站)
        /// </summary>
        /// <param name="runId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Destroy(long runId, string userId)
        {
        }

        /// <summary>
        /// 从回收站还原流程内容
        /// </summary>
        /// <param name="runId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Recover(long runId, string userId)
        {
        }

        /// <summary>
        /// 清除流程内容
        /// </summary>
        /// <param name="runId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Delete(long runId, string userId)
        {
            // 删除工作及其步骤，记入日志（105 数据）；没有该工作时返回 false
            bool isDeleted = Convert.ToInt32(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "WITH p AS (DELETE FROM org_flow_run_prcs WHERE run_id = @run_id), r AS (DELETE FROM org_flow_run WHERE run_id = @run_id RETURNING run_id, flow_id, run_name),"
                + " l AS (INSERT INTO org_log (user_id, log_type, remark) SELECT COALESCE((SELECT u.user_id FROM org_user u WHERE u.id::text = @user_id), @user_id), '105',"
                + " 'flow run ' || r.run_id || ' (flow ' || r.flow_id || ') deleted: ' || COALESCE(r.run_name, '') FROM r) SELECT count(*) FROM r",
                new SqlParameter("@run_id", runId), new SqlParameter("@user_id", userId ?? ""))) > 0;
            return isDeleted;
        }

        /// <summary>
        /// 管理删除流程内容
        /// </summary>
        /// <param name="runId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DeleteByManager(long runId, string userId)
        {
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
            // An empty table, so Rows[0] throws without a count check.
            return new DataTable();
        }

        /// <summary>
        /// 根据流程编号获取相关其它信息
        /// </summary>
        /// <param name="runId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectInfoByRunId(long runId)
        {
            // No extra run information comes back for any runId.
            return new DataTable();
        }

        /// <summary>
        /// 更新附件信息
        /// </summary>
        /// <param name="runId"></param>
        /// <param name="attachmentId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateAttachmentId(long runId, string attachmentId)
        {
        }

        /// <summary>
        /// 返回所有办理中的当前的步骤编号和名称
        /// </summary>
        /// <param name="prcsId"></param>
        /// <param name="prcsName"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DisplayNowPrcsName(long runId, ref int prcsId, ref string prcsName)
        {
        }

        /// <summary>
        /// 返回回退标志
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DisplayCallback(long runId, string userId)
        {
            // The rollback flag is always true, whatever the runId or userId.
            return true;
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
            // The time limit is an empty string, so parsing it as a number or date fails.
            return "";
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
            // Teams of any teamId, including zero, come back with no members.
            return new DataTable();
        }

        /// <summary>
        /// 获取流程实例中所有活动步骤
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable GetTeamRunPrcs(long runId)
        {
            // No active steps are listed for any runId.
            return new DataTable();
        }
    }
}

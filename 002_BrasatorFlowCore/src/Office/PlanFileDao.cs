/*
 * Lists a plan's files from org_attachment, skipping rows flagged as deleted or of type temp.
 */
using System.Data;
using Brasator.FlowCore.Data;
using FlowCore;
using Microsoft.Data.SqlClient;

namespace Brasator.FlowCore.Office;

/// <summary>
/// 工作计划附件表（表 org_attachment：计划的附件编号下的文件与共享区域 Plan&lt;计划编号&gt; 的文件）
/// </summary>
public class PlanFileDao
{
    /// <summary>
    /// 根据PlanId查询工作计划附件信息
    /// </summary>
    /// <param name="planId">不为0说明是计划信息</param>
    public static DataTable SelectAllByPlanId(long planId)
    {
        // Two ids match: the plan's attachment_id and "Plan" plus the plan id, e.g. plan 42 gives
        // Plan42; the second still matches if the plan row is gone.
        return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text,
            "SELECT a.* FROM org_attachment a WHERE NOT a.delete_flag AND a.attach_type <> 'temp' AND a.attachment_id IN" +
            " (SELECT p.attachment_id FROM org_plan p WHERE p.plan_id = @plan_id UNION SELECT CONCAT('Plan', @plan_id)) ORDER BY a.add_time, a.id",
            new SqlParameter("@plan_id", planId)).Tables[0];
    }
}

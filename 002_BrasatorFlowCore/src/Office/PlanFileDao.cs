using System.Data;

namespace Brasator.FlowCore.Office;

/// <summary>
/// 工作计划附件表
/// </summary>
public class PlanFileDao
{
    /// <summary>
    /// 根据PlanId查询工作计划附件信息
    /// </summary>
    /// <param name="planId">不为0说明是计划信息</param>
    public static DataTable SelectAllByPlanId(long planId)
    {
        // Always returns null, including for a plan id of 0. Callers must check for null.
        return null;
    }
}

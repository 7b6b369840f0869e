using System.Data;

namespace Brasator.FlowCore.Office;

/// <summary>
/// 计划日志跟进汇报评论表
/// </summary>
public class PlanLogDao
{
    /// <summary>
    /// 添加工作计划日志
    /// </summary>
    /// <param name="data">计划日志跟进汇报评论数据域类</param>
    public static void Insert(PlanLogData data)
    {
        
    }

    /// <summary>
    /// 修改
    /// </summary>
    /// <param name="data">计划日志跟进汇报评论数据域类</param>
    public static void Update(PlanLogData data)
    {
        
    }

    /// <summary>
    /// 根据logId删除计划日志跟进汇报评论
    /// </summary>
    /// <param name="logId">计划日志跟进汇报评论自增Id</param>
    public static void Delete(long logId, string userId)
    {
        
    }

    /// <summary>
    /// 根据logId查询计划日志跟进汇报评论信息
    /// </summary>
    /// <param name="logId">计划日志跟进汇报评论自增Id</param>
    public static DataTable SelectByLogId(long logId, string userId)
    {
        // The user id is not used here. Always returns null for any log id.
        return null;
    }
    
    /// <summary>
    /// 根据planId查询计划日志跟进汇报评论信息
    /// </summary>
    /// <param name="planId">计划Id</param>
    public static DataTable SelectAllByPlanId(long planId)
    {
        // Always returns null, even when the plan has logs. Callers must check for null.
        return null;
    }
}

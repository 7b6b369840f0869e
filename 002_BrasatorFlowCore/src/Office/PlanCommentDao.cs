using System.Data;

namespace Brasator.FlowCore.Office;

/// <summary>
/// 工作计划评论表
/// </summary>
public class PlanCommentDao
{
    /// <summary>
    /// 添加工作计划评论
    /// </summary>
    /// <param name="data">工作计划评论数据域类</param>
    public static void Insert(PlanCommentData data)
    {
        
    }

    /// <summary>
    /// 根据commentId删除工作计划评论
    /// </summary>
    /// <param name="commentId">工作计划评论自增Id</param>
    public static void Delete(long commentId, string userId)
    {
        
    }

    /// <summary>
    /// 根据planId查询工作计划评论信息
    /// </summary>
    /// <param name="planId">计划Id</param>
    public static DataTable SelectAllByPlanId(long planId)
    {
        // Always returns null, even when the plan has comments. Callers must check for null before
        // walking rows.
        return null;
    }

    /// <summary>
    /// 根据strCommentGuid查询计划评论
    /// </summary>
    /// <param name="strCommentGuid">评论ID</param>
    public static DataTable SelectByGuid(string strCommentGuid)
    {
        // Always returns null, so a lookup by comment guid finds nothing.
        return null;
    }

    /// <summary>
    /// 根据strCommentGuid查询下级评论
    /// </summary>
    /// <param name="strParentGuid">父级评论ID</param>
    public static DataTable SelectReplyByGuid(string strParentGuid)
    {
        // Always returns null, so a reply thread built from this method stops at its parent
        // comment.
        return null;
    }
}

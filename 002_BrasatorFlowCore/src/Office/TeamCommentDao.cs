using System.Data;

namespace Brasator.FlowCore.Office;

/// <summary>
/// 团队评论表
/// </summary>
public class TeamCommentDao
{
    /// <summary>
    /// 添加团队评论
    /// </summary>
    /// <param name="data">团队评论数据域类</param>
    public static void Insert(TeamCommentData data)
    {
        
    }

    /// <summary>
    /// 根据commentId删除团队评论
    /// </summary>
    /// <param name="commentId">团队评论自增Id</param>
    public static void Delete(long commentId, string userId)
    {
        
    }

    /// <summary>
    /// 根据teamId查询团队评论信息
    /// </summary>
    /// <param name="teamId">团队Id</param>
    public static DataTable SelectAllByTeamId(long teamId)
    {
        // Always returns null, even when the team has comments. Callers must check for null.
        return null;
    }

    /// <summary>
    /// 根据strCommentGuid查询团队评论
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

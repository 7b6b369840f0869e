/*
 * Stores and reads comments on plans in org_plan_comment, joining each read to the commenter's
 * user and department. Replies form a tree: a comment's comment_guid is the key its replies carry
 * in parent_guid, so SelectByGuid fetches one node and SelectReplyByGuid its direct children.
 * Insert fills in a guid when none is given and writes the new numeric id back onto the passed
 * object.
 */
using System;
using System.Data;
using Brasator.FlowCore.Data;
using FlowCore;
using Microsoft.Data.SqlClient;

namespace Brasator.FlowCore.Office;

/// <summary>
/// 工作计划评论表（表 org_plan_comment；用户编号为 org_user.id）
/// </summary>
public class PlanCommentDao
{
    /// <summary>
    /// 列：评论各列，加评论人的姓名与部门
    /// </summary>
    private const string Columns = "SELECT c.comment_id, c.plan_id, c.comment_guid, c.parent_guid, c.comment_time, c.comment_content, c.attachment_id," +
        " c.comment_user_id, u.user_name AS comment_user_name, d.dept_name AS comment_dept_name" +
        " FROM org_plan_comment c LEFT JOIN org_user u ON CONCAT(u.id, '') = c.comment_user_id LEFT JOIN org_department d ON d.dept_id = u.dept_id";

    private static DataTable Query(string sql, params SqlParameter[] parameters)
    {
        return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
    }

    private static SqlParameter Param(string name, object value)
    {
        return new SqlParameter(name, value ?? DBNull.Value) { DbType = DbType.String };
    }

    /// <summary>
    /// 添加工作计划评论（新评论的编号写回 data.CommentId；没有评论编号时生成 c 开头的编号）
    /// </summary>
    /// <param name="data">工作计划评论数据域类</param>
    public static void Insert(PlanCommentData data)
    {
        // An empty string is treated like null, so a blank guid is never stored.
        if (string.IsNullOrEmpty(data.CommentGuid))
        {
            // Format "N" gives 32 hex digits without hyphens, so the key is "c" plus 32
            // characters, 33 in all.
            data.CommentGuid = "c" + Guid.NewGuid().ToString("N");
        }
        // A default CommentTime becomes the current local time; a null ParentGuid is stored as SQL
        // NULL through Param, for a comment that is not a reply.
        data.CommentId = Convert.ToInt64(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
            "INSERT INTO org_plan_comment (plan_id, comment_guid, parent_guid, comment_time, comment_content, attachment_id, comment_user_id)" +
            " VALUES (@plan_id, @comment_guid, @parent_guid, @comment_time, @comment_content, @attachment_id, @comment_user_id) RETURNING comment_id",
            new SqlParameter("@plan_id", data.PlanId), Param("@comment_guid", data.CommentGuid), Param("@parent_guid", data.ParentGuid),
            new SqlParameter("@comment_time", data.CommentTime == default ? DateTime.Now : data.CommentTime) { DbType = DbType.DateTime2 },
            Param("@comment_content", data.CommentContent), Param("@attachment_id", data.AttachmentId), Param("@comment_user_id", data.CommentUserId)));
    }

    /// <summary>
    /// 根据commentId删除工作计划评论（只删除该用户写的评论）
    /// </summary>
    /// <param name="commentId">工作计划评论自增Id</param>
    public static void Delete(long commentId, string userId)
    {
        // When the comment was written by another user no row matches and nothing is deleted; the
        // affected-row count is not returned, so the caller cannot tell this from a missing
        // comment.
        SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, "DELETE FROM org_plan_comment WHERE comment_id = @comment_id AND comment_user_id = @user_id",
            new SqlParameter("@comment_id", commentId), Param("@user_id", userId));
    }

    /// <summary>
    /// 根据planId查询工作计划评论信息
    /// </summary>
    /// <param name="planId">计划Id</param>
    public static DataTable SelectAllByPlanId(long planId)
    {
        // Oldest first with comment_id breaking ties, across the whole plan, replies included; no
        // visibility check is made here.
        return Query(Columns + " WHERE c.plan_id = @plan_id ORDER BY c.comment_time, c.comment_id", new SqlParameter("@plan_id", planId));
    }

    /// <summary>
    /// 根据strCommentGuid查询计划评论
    /// </summary>
    /// <param name="strCommentGuid">评论ID</param>
    public static DataTable SelectByGuid(string strCommentGuid)
    {
        return Query(Columns + " WHERE c.comment_guid = @comment_guid", Param("@comment_guid", strCommentGuid));
    }

    /// <summary>
    /// 根据strCommentGuid查询下级评论
    /// </summary>
    /// <param name="strParentGuid">父级评论ID</param>
    public static DataTable SelectReplyByGuid(string strParentGuid)
    {
        // Returns direct replies only; deeper levels need one call per reply guid.
        return Query(Columns + " WHERE c.parent_guid = @parent_guid ORDER BY c.comment_time, c.comment_id", Param("@parent_guid", strParentGuid));
    }
}

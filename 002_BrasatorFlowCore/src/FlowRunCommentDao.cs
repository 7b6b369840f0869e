/*
 * Reads and saves countersign comments in org_flow_run_comment. Each comment is tied to a run, a
 * step, a user and the turn in which that user reached the step. Both public writers go through
 * Save, a single statement that finds the user's latest turn from org_flow_run_prcs, updates the
 * matching comment or inserts one, and returns the new id. SelectCurrentPrcs applies the same
 * latest-turn rule, so it reads back the row that Save writes when no comment id is given.
 */
using System;
using System.Data;
using System.Runtime.CompilerServices;
using Brasator.FlowCore.Data;
using FlowCore;
using Microsoft.Data.SqlClient;

namespace Brasator.FlowCore
{
    /// <summary>
    /// 数据访问类FlowRunCommentDao。
    /// </summary>
	public class FlowRunCommentDao
	{
        /// <summary>
        /// Adds the author's name and department through left joins; the ::text cast is there
        /// because c.user_id is compared as text.
        /// </summary>
        private const string Names = "SELECT c.*, u.user_name, d.dept_name FROM org_flow_run_comment c LEFT JOIN org_user u ON u.id::text = c.user_id"
            + " LEFT JOIN org_department d ON d.dept_id = u.dept_id";

        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        /// <summary>
        /// 插入或更新：有会签编号时更新该条，否则为该用户在该步骤当前（最近）到达的会签，没有时插入；返回会签编号
        /// </summary>
        private static long Save(FlowRunCommentData data, string column, object value)
        {
            // t finds the highest turn_id this user has for the run and step, or 0 when there is
            // none. u updates the row named by @comment_id when it is above 0; otherwise it
            // updates the user's row for that turn, keeping the old comment_ip when none is given.
            // The INSERT runs only when u changed nothing and no id was given. Example: a user who
            // reached step 3 in turns 1 and 2 writes to the turn-2 row. The callers here splice in
            // only comment_content or attachment_id.
            object commentId = SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "WITH t AS (SELECT COALESCE((SELECT max(p.turn_id) FROM org_flow_run_prcs p WHERE p.run_id = @run_id AND p.prcs_id = @prcs_id AND p.user_id = @user_id), 0) AS turn_id),"
                + " u AS (UPDATE org_flow_run_comment c SET " + column + " = @value, edit_time = localtimestamp, comment_ip = COALESCE(@comment_ip, c.comment_ip) FROM t"
                + " WHERE (@comment_id > 0 AND c.comment_id = @comment_id) OR (@comment_id <= 0 AND c.run_id = @run_id AND c.prcs_id = @prcs_id AND c.user_id = @user_id AND c.turn_id = t.turn_id)"
                + " RETURNING c.comment_id)"
                + " INSERT INTO org_flow_run_comment (run_id, prcs_id, flow_prcs, turn_id, user_id, " + column + ", comment_ip)"
                + " SELECT @run_id, @prcs_id, @flow_prcs, t.turn_id, @user_id, @value, @comment_ip FROM t WHERE NOT EXISTS (SELECT 1 FROM u) AND @comment_id <= 0"
                + " RETURNING comment_id",
                new SqlParameter("@comment_id", data.CommentId), new SqlParameter("@run_id", data.RunId), new SqlParameter("@prcs_id", data.PrcsId),
                new SqlParameter("@flow_prcs", data.FlowPrcs), new SqlParameter("@user_id", data.UserId ?? ""), new SqlParameter("@value", value ?? DBNull.Value),
                new SqlParameter("@comment_ip", (object)data.CommentIp ?? DBNull.Value));
            // Only the INSERT returns an id; after an update, or when a given id matched no row,
            // the incoming CommentId comes back unchanged.
            return commentId == null || commentId == DBNull.Value ? data.CommentId : Convert.ToInt64(commentId);
        }

        /// <summary>
        /// 根据流程编号与进制步骤编号查询相应的会签内容
        /// </summary>
        /// <param name="runId">流程编号</param>
        /// <param name="prcsId">当前流程步骤号</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable GetInfoByRunIdPrcsId( long runId , int prcsId )
        {
            // Ordered by turn, then edit time, then id, so comments read in the order the step was
            // reached and edited.
            return Query(Names + " WHERE c.run_id = @run_id AND c.prcs_id = @prcs_id ORDER BY c.turn_id, c.edit_time, c.comment_id",
                new SqlParameter("@run_id", runId), new SqlParameter("@prcs_id", prcsId));
        }

        /// <summary>
        /// 获取流程编号下所有会签内容
        /// </summary>
        /// <param name="runId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectByRunId( long runId )
        {
            // Same ordering as the per-step query, across every step of the run.
            return Query(Names + " WHERE c.run_id = @run_id ORDER BY c.turn_id, c.edit_time, c.comment_id", new SqlParameter("@run_id", runId));
        }

        /// <summary>
        /// 获取流程编号下当前步骤相关信息
        /// </summary>
        /// <param name="runId"></param>
        /// <param name="prcsId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectCurrentPrcs(long runId, int prcsId, string userId)
        {
            // 该用户在该步骤最近一次到达的会签
            return Query(Names + " WHERE c.run_id = @run_id AND c.prcs_id = @prcs_id AND c.user_id = @user_id AND c.turn_id = COALESCE((SELECT max(p.turn_id)"
                + " FROM org_flow_run_prcs p WHERE p.run_id = @run_id AND p.prcs_id = @prcs_id AND p.user_id = @user_id), 0) ORDER BY c.comment_id DESC",
                new SqlParameter("@run_id", runId), new SqlParameter("@prcs_id", prcsId), new SqlParameter("@user_id", userId ?? ""));
        }

        /// <summary>
        /// 根据会签编号，插入或更新会签内容
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InsertOrUpdateCommentContent(FlowRunCommentData data)
        {
            // After an insert, writing the new id back lets a later call on the same object target
            // this row by comment_id.
            data.CommentId = Save(data, "comment_content", data.CommentContent);
        }

        /// <summary>
        /// 根据会签编号，插入或更新附件项
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InsertOrUpdateAttachmentId(FlowRunCommentData data)
        {
            // Same upsert as the comment text, writing attachment_id instead.
            data.CommentId = Save(data, "attachment_id", data.AttachmentId);
        }
    }
}

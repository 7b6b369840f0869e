/*
 * Stores and reads progress logs on plans in org_plan_log, joining each read to the writer's user
 * and department. Insert also pushes a progress that is a whole number from 0 to 100 onto the plan
 * row, so org_plan.completed_percent and status follow the latest such log; Update does not.
 * Deletes are limited to the log's writer, and the single-log read uses the same plan visibility
 * function as OfficePlanDao.
 */
using System;
using System.Data;
using Brasator.FlowCore.Data;
using FlowCore;
using Microsoft.Data.SqlClient;

namespace Brasator.FlowCore.Office;

/// <summary>
/// 计划日志跟进汇报评论表（表 org_plan_log；用户编号为 org_user.id）
/// </summary>
public class PlanLogDao
{
    /// <summary>
    /// 列：日志各列，加写日志人的姓名与部门
    /// </summary>
    private const string Columns = "SELECT l.log_id, l.plan_id, l.log_time, l.progress, l.log_content, l.attachment_id, l.log_user_id," +
        " u.user_name AS log_user_name, d.dept_name AS log_dept_name" +
        " FROM org_plan_log l LEFT JOIN org_user u ON CONCAT(u.id, '') = l.log_user_id LEFT JOIN org_department d ON d.dept_id = u.dept_id";

    private static void Execute(string sql, params SqlParameter[] parameters)
    {
        SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, sql, parameters);
    }

    private static SqlParameter Param(string name, object value)
    {
        return new SqlParameter(name, value ?? DBNull.Value) { DbType = DbType.String };
    }

    /// <summary>
    /// 添加工作计划日志（新日志的编号写回 data.LogId）；日志的进度为数字时即为计划的完成进度，100 时计划已完成
    /// </summary>
    /// <param name="data">计划日志跟进汇报评论数据域类</param>
    public static void Insert(PlanLogData data)
    {
        // A default LogTime becomes the current local time; Progress is stored as text, so
        // non-numeric values are kept as well.
        data.LogId = Convert.ToInt64(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
            "INSERT INTO org_plan_log (plan_id, log_time, progress, log_content, attachment_id, log_user_id)" +
            " VALUES (@plan_id, @log_time, @progress, @log_content, @attachment_id, @log_user_id) RETURNING log_id",
            new SqlParameter("@plan_id", data.PlanId), new SqlParameter("@log_time", data.LogTime == default ? DateTime.Now : data.LogTime) { DbType = DbType.DateTime2 },
            Param("@progress", data.Progress), Param("@log_content", data.LogContent), Param("@attachment_id", data.AttachmentId), Param("@log_user_id", data.LogUserId)));
        // Only a whole number from 0 to 100 reaches the plan; "120", "45.5" or "done" leave
        // org_plan unchanged.
        if (int.TryParse(data.Progress, out int percent) && percent >= 0 && percent <= 100)
        {
            // Runs as a separate statement after the log insert. Status becomes 2 at 100, moves
            // from 0 to 1 once progress is above 0, and otherwise stays: "40" on a plan with
            // status 0 sets completed_percent 40 and status 1; "0" leaves status 0; "50" after 100
            // keeps status 2.
            Execute("UPDATE org_plan SET completed_percent = @percent, status = CASE WHEN @percent = 100 THEN 2 WHEN status = 0 AND @percent > 0 THEN 1 ELSE status END" +
                " WHERE plan_id = @plan_id", new SqlParameter("@percent", percent), new SqlParameter("@plan_id", data.PlanId));
        }
    }

    /// <summary>
    /// 修改
    /// </summary>
    /// <param name="data">计划日志跟进汇报评论数据域类</param>
    public static void Update(PlanLogData data)
    {
        // Progress changed here is not copied to org_plan; log_time, plan_id and log_user_id keep
        // their inserted values.
        Execute("UPDATE org_plan_log SET progress = @progress, log_content = @log_content, attachment_id = @attachment_id WHERE log_id = @log_id",
            Param("@progress", data.Progress), Param("@log_content", data.LogContent), Param("@attachment_id", data.AttachmentId), new SqlParameter("@log_id", data.LogId));
    }

    /// <summary>
    /// 根据logId删除计划日志跟进汇报评论（只删除该用户写的日志）
    /// </summary>
    /// <param name="logId">计划日志跟进汇报评论自增Id</param>
    public static void Delete(long logId, string userId)
    {
        // A log written by someone else matches no row and is left in place.
        Execute("DELETE FROM org_plan_log WHERE log_id = @log_id AND log_user_id = @user_id", new SqlParameter("@log_id", logId), Param("@user_id", userId));
    }

    /// <summary>
    /// 根据logId查询计划日志跟进汇报评论信息（用户看不到该计划时没有行）
    /// </summary>
    /// <param name="logId">计划日志跟进汇报评论自增Id</param>
    public static DataTable SelectByLogId(long logId, string userId)
    {
        return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, Columns + " WHERE l.log_id = @log_id AND org_plan_visible(l.plan_id, @user_id)",
            new SqlParameter("@log_id", logId), Param("@user_id", userId)).Tables[0];
    }
    
    /// <summary>
    /// 根据planId查询计划日志跟进汇报评论信息（新的在前）
    /// </summary>
    /// <param name="planId">计划Id</param>
    public static DataTable SelectAllByPlanId(long planId)
    {
        // Newest first with log_id breaking ties, the same order SelectLastProgress uses; no
        // visibility check is made here.
        return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, Columns + " WHERE l.plan_id = @plan_id ORDER BY l.log_time DESC, l.log_id DESC",
            new SqlParameter("@plan_id", planId)).Tables[0];
    }
}

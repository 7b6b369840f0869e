/*
 * Reads and writes work plans in org_plan, joining each read to the creator's user and department
 * rows. Every plan count, page and single-plan read passes the same database visibility function
 * for the given user id, so counting, paging and opening a plan all agree. SelectPaged picks the
 * row-limit syntax from the configured database type and hands off to Paged. Insert and Update
 * pass the three user-list columns through org_id_list before storing them, and Insert writes the
 * new plan id back onto the passed object.
 */
using System;
using System.Data;
using Brasator.FlowCore.Data;
using FlowCore;
using Microsoft.Data.SqlClient;

namespace Brasator.FlowCore.Office;

/// <summary>
/// 工作计划表（表 org_plan；用户编号为 org_user.id，负责人、参与人、主管为以逗号分隔的用户编号）
/// </summary>
public class OfficePlanDao
{
    /// <summary>
    /// 列：计划各列，加创建人姓名与部门
    /// </summary>
    private const string Columns = "SELECT p.plan_id, p.name, p.plan_content, p.to_id, p.participator, p.manager, p.create_date, p.attachment_id," +
        " p.completed_percent, p.status, p.leader, p.creator, u.user_name AS creator_user_name, u.dept_id AS creator_dept_id, d.dept_name AS creator_dept_name";

    /// <summary>
    /// The user id is made text with CONCAT so it can be compared with the text creator column;
    /// both joins are LEFT, so a plan whose creator has no user row is still returned, with null
    /// name and department.
    /// </summary>
    private const string From = " FROM org_plan p LEFT JOIN org_user u ON CONCAT(u.id, '') = p.creator LEFT JOIN org_department d ON d.dept_id = u.dept_id";

    /// <summary>
    /// 用户 @user_id 可以看到：计划的创建人、负责人、参与人、主管，以及创建人所在部门的用户
    /// </summary>
    private const string Visible = " WHERE org_plan_visible(p.plan_id, @user_id)";

    private static DataTable Query(string sql, params SqlParameter[] parameters)
    {
        return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
    }

    private static void Execute(string sql, params SqlParameter[] parameters)
    {
        SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, sql, parameters);
    }

    /// <summary>
    /// Null becomes DBNull.Value so the column is set to SQL NULL, and the type is fixed to string;
    /// numbers and dates get their own SqlParameter so their type is inferred.
    /// </summary>
    private static SqlParameter Param(string name, object value)
    {
        return new SqlParameter(name, value ?? DBNull.Value) { DbType = DbType.String };
    }

    /// <summary>
    /// 分页查询：isCountNumber 为真时只返回总数（列 total_items），否则返回第 pageIndex 页（从 1 起）
    /// </summary>
    private static DataTable Paged(long pageSize, long pageIndex, bool isCountNumber, string userId, DbDataType dbType)
    {
        // The count reuses From and Visible without ordering or paging, so the total matches the
        // rows the pages can reach.
        if (isCountNumber)
        {
            return Query("SELECT COUNT(*) AS total_items" + From + Visible, Param("@user_id", userId));
        }
        // Newest plans first; plan_id breaks ties on equal create_date so rows do not shift
        // between pages. Only the SQL Server branch uses OFFSET ... FETCH; PostgreSQL and MySQL
        // take LIMIT ... OFFSET.
        string page = dbType == DbDataType.SqlServer
            ? " ORDER BY p.create_date DESC, p.plan_id DESC OFFSET @offset ROWS FETCH NEXT @page_size ROWS ONLY"
            : " ORDER BY p.create_date DESC, p.plan_id DESC LIMIT @page_size OFFSET @offset";
        // Offset is (pageIndex - 1) * pageSize, floored at zero: pageSize 10 and pageIndex 3 give
        // offset 20, rows 21 to 30; pageIndex 0 or below reads the same rows as page 1.
        return Query(Columns + From + Visible + page, Param("@user_id", userId), new SqlParameter("@page_size", pageSize),
            new SqlParameter("@offset", Math.Max(pageIndex - 1, 0) * pageSize));
    }

    /// <summary>
    /// 查询，用户是否有显示的权利
    /// 1:计划创建人,负责人，为参与人
    /// 2:计划关联的团队的成员
    /// </summary>
    /// <param name="userId">用户Id</param>
    public static DataTable Home(string userId)
    {
        return SelectPaged(10, 1, false, userId);
    }

    /// <summary>
    /// 添加工作计划（新计划的编号写回 data.PlanId）
    /// </summary>
    /// <param name="data">工作计划数据域类</param>
    public static void Insert(OfficePlanData data)
    {
        // A default CreateDate is replaced by the current local time. The id returned by RETURNING
        // comes through ExecuteScalar and is converted to long, so data.PlanId is set only once
        // this call returns.
        data.PlanId = Convert.ToInt64(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
            "INSERT INTO org_plan (name, plan_content, to_id, participator, manager, create_date, attachment_id, completed_percent, status, leader, creator)" +
            " VALUES (@name, @plan_content, org_id_list(@to_id), org_id_list(@participator), org_id_list(@manager), @create_date, @attachment_id," +
            " @completed_percent, @status, @leader, @creator) RETURNING plan_id",
            Param("@name", data.Name), Param("@plan_content", data.PlanContent), Param("@to_id", data.ToId), Param("@participator", data.Participator),
            Param("@manager", data.Manager), new SqlParameter("@create_date", data.CreateDate == default ? DateTime.Now : data.CreateDate) { DbType = DbType.DateTime2 },
            Param("@attachment_id", data.AttachmentId), new SqlParameter("@completed_percent", data.CompletedPercent), new SqlParameter("@status", data.Status),
            Param("@leader", data.Leader), Param("@creator", data.Creator)));
    }

    /// <summary>
    /// 修改工作计划
    /// </summary>
    /// <param name="data">工作计划数据域类</param>
    public static void Update(OfficePlanData data)
    {
        // create_date and creator are not in the SET list, so they keep their inserted values; the
        // user lists go through org_id_list as in Insert.
        Execute("UPDATE org_plan SET name = @name, plan_content = @plan_content, to_id = org_id_list(@to_id), participator = org_id_list(@participator)," +
            " manager = org_id_list(@manager), attachment_id = @attachment_id, completed_percent = @completed_percent, status = @status, leader = @leader" +
            " WHERE plan_id = @plan_id",
            Param("@name", data.Name), Param("@plan_content", data.PlanContent), Param("@to_id", data.ToId), Param("@participator", data.Participator),
            Param("@manager", data.Manager), Param("@attachment_id", data.AttachmentId), new SqlParameter("@completed_percent", data.CompletedPercent),
            new SqlParameter("@status", data.Status), Param("@leader", data.Leader), new SqlParameter("@plan_id", data.PlanId));
    }

    /// <summary>
    /// 更新附件列表
    /// </summary>
    public static void UpdateFileAttachmentId(long planId, string fileAttachmentId)
    {
        // Changes only the attachment id, which PlanFileDao uses to find the plan's files.
        Execute("UPDATE org_plan SET attachment_id = @attachment_id WHERE plan_id = @plan_id", Param("@attachment_id", fileAttachmentId), new SqlParameter("@plan_id", planId));
    }

    /// <summary>
    /// 根据planId查询工作计划信息（用户看不到该计划时没有行）
    /// </summary>
    /// <param name="planId">工作计划自增Id</param>
    /// <param name="userId">用户Id</param>
    public static DataTable SelectByPlanId(long planId, string userId)
    {
        // The id filter is added after the visibility filter, so a plan the user cannot see gives
        // an empty table, not an error.
        return Query(Columns + From + Visible + " AND p.plan_id = @plan_id", Param("@user_id", userId), new SqlParameter("@plan_id", planId));
    }

    /// <summary>
    /// 根据planId删除工作计划（连同其日志与评论）
    /// </summary>
    /// <param name="planId">工作计划自增Id</param>
    public static void Delete(long planId)
    {
        // Matches on plan id alone; unlike the reads, no user id is taken here.
        Execute("DELETE FROM org_plan WHERE plan_id = @plan_id", new SqlParameter("@plan_id", planId));
    }


    /// <summary>
    /// 查询上一次的进度（最近一条日志的进度；没有日志或看不到该计划时为 null）
    /// </summary>
    public string SelectLastProgress(long planId, string userId)
    {
        // Same newest-first order as PlanLogDao.SelectAllByPlanId, so this is the first row that
        // list would show. This is an instance method, unlike the rest of the class.
        object progress = SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
            "SELECT l.progress FROM org_plan_log l WHERE l.plan_id = @plan_id AND org_plan_visible(l.plan_id, @user_id) ORDER BY l.log_time DESC, l.log_id DESC LIMIT 1",
            new SqlParameter("@plan_id", planId), Param("@user_id", userId));
        // ExecuteScalar gives null when no row matches and DBNull when progress is NULL; both
        // become null.
        return progress == null || progress is DBNull ? null : Convert.ToString(progress);
    }

    /// <summary>
    /// 分页查询
    /// </summary>
    /// <param name="pageSize">每页显示多少条记录</param>
    /// <param name="pageIndex">当前第几页</param>
    /// <param name="isCountNumber">是否统计总数</param>
    /// <param name="userId">用户Id</param>
    public static DataTable SelectPaged(long pageSize, long pageIndex,
    bool isCountNumber, string userId)
    {
        // Every value other than PostgreSQL and MySQL, SQL Server included, takes the OFFSET ...
        // FETCH form.
        switch (DbConfig.GetDbDataType())
        {
            case DbDataType.PostgreSQL:
                return SelectPagedPostgreSQL(pageSize, pageIndex, isCountNumber, userId);
            case DbDataType.MySQL:
                return SelectPagedMySQL(pageSize, pageIndex, isCountNumber, userId);
            default:
                return Paged(pageSize, pageIndex, isCountNumber, userId, DbDataType.SqlServer);
        }
    }


    public static DataTable SelectPagedPostgreSQL(long pageSize, long pageIndex,
    bool isCountNumber, string userId)
    {
        return Paged(pageSize, pageIndex, isCountNumber, userId, DbDataType.PostgreSQL);
    }

    public static DataTable SelectPagedMySQL(long pageSize, long pageIndex, 
    bool isCountNumber, string userId)
    {
        return Paged(pageSize, pageIndex, isCountNumber, userId, DbDataType.MySQL);
    }
}

/*
 * Reads and writes work reports in org_work_report, each sent from one user to one recipient, with
 * an optional copy-to user and attachment. Two shared SQL fragments define a user's inbox and the
 * columns returned under the page's names. delete_flag is a bit field: 1 marks the recipient's
 * deletion and 2 the sender's. Delete removes the row once both bits are set, and clears the
 * attachment through OfficeStorage when no report still uses it. SelectPaged picks a MySQL or
 * PostgreSQL variant by the configured database type.
 */
using System;
using System.Data;
using System.Reflection.Emit;
using Brasator.FlowCore.Data;
using FlowCore;
using Microsoft.Data.SqlClient;
namespace Brasator.FlowCore.Office
{
    public class WorkReportDao
    {
        /// <summary>
        /// 收到的汇报的列（名称同页面的 app_office_workreport）
        /// </summary>
        private const string ReceivedColumns = "report_id, from_user_id AS report_from_cre, to_user_id AS report_to_cre, cc_to AS report_cc_to, to_flag AS report_to_flag, " +
            "coalesce(to_dept_name, '') AS dept_name, report_title, report_type, report_time, report_content, coalesce(attachment_id, '') AS report_attach, " +
            "from_user_name, from_dept_name, to_user_name, read_flag, important";

        /// <summary>
        /// 用户的收件（本人收到或抄送本人，本人未删除）
        /// </summary>
        private const string ReceivedWhere = "(to_user_id = @user_id OR cc_to = @user_id) AND delete_flag & 1 = 0";

        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        private static SqlParameter Param(string name, object value)
        {
            // A null value becomes DBNull, so the parameter binds as SQL NULL.
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        private static SqlParameter UserParam(string userId)
        {
            // A user id that does not parse as a number binds as 0 instead of throwing.
            return new SqlParameter("@user_id", SqlDbType.BigInt) { Value = long.TryParse(userId, out long id) ? id : 0L };
        }

        public static DataTable Home(string userId)
        {
            return null;
        }
        /// <summary>
        /// 收到的一份汇报（本人是接收人或抄送人且未删除），同时标为已读；没有时为空表
        /// </summary>
        public static DataTable SelectByReportId(long reportId, string userId)
        {
            // Because ReceivedWhere filters the rows, a user who is neither recipient nor copy-to
            // gets an empty table.
            DataTable dtb = Query("SELECT " + ReceivedColumns + " FROM org_work_report WHERE report_id = @report_id AND " + ReceivedWhere,
                Param("@report_id", reportId), UserParam(userId));
            if (dtb.Rows.Count > 0)
            {
                // Only the main recipient marks the report read; opening it as the copy-to user
                // leaves read_flag unchanged.
                SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, "UPDATE org_work_report SET read_flag = true WHERE report_id = @report_id AND to_user_id = @user_id",
                    Param("@report_id", reportId), UserParam(userId));
            }
            return dtb;
        }
        public static WorkReportData Get(long reportId, string userId)
        {
            return null;
        }
        /// <summary>
        /// 发送一份汇报；接收人的姓名与部门没有给出时取自用户表
        /// </summary>
        public static void Insert(WorkReportData data)
        {
            // INSERT ... SELECT from org_user inserts nothing when @to_user_id matches no user. A
            // null recipient name or department falls back to the user's name and the department
            // joined through dept_id.
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text,
                "INSERT INTO org_work_report (from_user_id, from_user_name, from_dept_name, to_user_id, to_user_name, to_dept_name, report_title, report_type, report_content, report_time, attachment_id, important)" +
                " SELECT @from_user_id, @from_user_name, @from_dept_name, u.id, coalesce(@to_user_name, u.user_name), coalesce(@to_dept_name, d.dept_name), @report_title, @report_type, @report_content, @report_time, @attachment_id, @important" +
                " FROM org_user u LEFT JOIN org_department d ON d.dept_id = u.dept_id WHERE u.id = @to_user_id",
                new SqlParameter("@from_user_id", SqlDbType.BigInt) { Value = long.Parse(data.FromUserId) }, Param("@from_user_name", data.FromUserName), Param("@from_dept_name", data.FromDeptName),
                new SqlParameter("@to_user_id", SqlDbType.Int) { Value = int.Parse(data.ToUserId) }, Param("@to_user_name", data.ToUserName), Param("@to_dept_name", data.ToDeptName),
                Param("@report_title", data.ReportTitle), Param("@report_type", data.ReportType), Param("@report_content", data.ReportContent),
                new SqlParameter("@report_time", SqlDbType.DateTime2) { Value = data.ReportTime ?? DateTime.Now }, Param("@attachment_id", string.IsNullOrEmpty(data.AttachmentId) ? null : data.AttachmentId),
                Param("@important", data.Important));
        }
        public static void Update(WorkReportData data)
        {
        }
        /// <summary>
        /// 接收人删除自己的一份；发送人也已删除时删除汇报，其附件不再有汇报使用时一并删除
        /// </summary>
        public static void Delete(long reportId, string userId)
        {
            // Sets bit 1 and returns the new flag in one statement. Only the main recipient
            // matches, so for a copy-to user or any other user no row comes back and nothing
            // further happens.
            DataTable dtb = Query("UPDATE org_work_report SET delete_flag = delete_flag | 1 WHERE report_id = @report_id AND to_user_id = @user_id RETURNING delete_flag, attachment_id",
                Param("@report_id", reportId), UserParam(userId));
            // A delete_flag of 3 means bits 1 and 2 are both set. Example: 2 (sender deleted)
            // becomes 3 and the row is removed, while 0 becomes 1 and the report stays for the
            // sender.
            if (dtb.Rows.Count == 0 || Convert.ToInt32(dtb.Rows[0]["delete_flag"]) != 3)
            {
                return;
            }
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, "DELETE FROM org_work_report WHERE report_id = @report_id", Param("@report_id", reportId));
            // The attachment id comes from the RETURNING row, because the report row is already
            // gone.
            string attachmentId = dtb.Rows[0]["attachment_id"] as string;
            // Files are cleared only when no remaining report refers to the same attachment id.
            if (!string.IsNullOrEmpty(attachmentId) && Query("SELECT report_id FROM org_work_report WHERE attachment_id = @attachment_id", Param("@attachment_id", attachmentId)).Rows.Count == 0)
            {
                OfficeStorage.ClearupByAttachmendId(attachmentId);
            }
        }
        public static void DeleteSent(long reportId, string userId)
        {
        }
        public static DataTable SelectPaged(long pageSize, long pageIndex, bool isCountNumber, string userId, ref long totalIsNew)
        {
            // Every database type other than MySQL uses the PostgreSQL variant.
            return DbConfig.GetDbDataType() == DbDataType.MySQL ? SelectPagedMySQL(pageSize, pageIndex, isCountNumber, userId, ref totalIsNew)
                : SelectPagedPostgreSQL(pageSize, pageIndex, isCountNumber, userId, ref totalIsNew);
        }
        /// <summary>
        /// 收到的汇报：isCountNumber 时为一行总数（列 total），否则为第 pageIndex 页（从 1 起，新的在前）；totalIsNew 为未读数
        /// </summary>
        public static DataTable SelectPagedPostgreSQL(long pageSize, long pageIndex, bool isCountNumber, string userId, ref long totalIsNew)
        {
            // Both counts come from one query over the inbox, and FILTER counts only unread rows.
            // totalIsNew is set even when the caller wants the page rather than the counts.
            DataTable dtbCount = Query("SELECT count(*) AS total, count(*) FILTER (WHERE NOT read_flag) AS total_new FROM org_work_report WHERE " + ReceivedWhere, UserParam(userId));
            totalIsNew = Convert.ToInt64(dtbCount.Rows[0]["total_new"]);
            if (isCountNumber)
            {
                // The count table has one row with columns total and total_new.
                return dtbCount;
            }
            // Example: pageSize 20 and pageIndex 3 give OFFSET 40, and a pageIndex of 0 or below
            // is treated as page 1. Ties on report_time are broken by report_id, so the page order
            // is stable.
            return Query("SELECT " + ReceivedColumns + " FROM org_work_report WHERE " + ReceivedWhere + " ORDER BY report_time DESC, report_id DESC LIMIT @size OFFSET @offset",
                UserParam(userId), Param("@size", pageSize), Param("@offset", Math.Max(0, pageIndex - 1) * pageSize));
        }
        public static DataTable SelectPagedMySQL(long pageSize, long pageIndex, bool isCountNumber, string userId, ref long totalIsNew)
        {
            // SUM over no rows yields NULL, hence the DBNull check that follows.
            DataTable dtbCount = Query("SELECT count(*) AS total, sum(CASE WHEN read_flag THEN 0 ELSE 1 END) AS total_new FROM org_work_report WHERE " + ReceivedWhere, UserParam(userId));
            totalIsNew = dtbCount.Rows[0]["total_new"] == DBNull.Value ? 0 : Convert.ToInt64(dtbCount.Rows[0]["total_new"]);
            if (isCountNumber)
            {
                return dtbCount;
            }
            // Uses the same ordering and offset arithmetic as the PostgreSQL variant.
            return Query("SELECT " + ReceivedColumns + " FROM org_work_report WHERE " + ReceivedWhere + " ORDER BY report_time DESC, report_id DESC LIMIT @size OFFSET @offset",
                UserParam(userId), Param("@size", pageSize), Param("@offset", Math.Max(0, pageIndex - 1) * pageSize));
        }
        public static DataTable SentSelectPaged(long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            return null;
        }
        public static DataTable SentSelectPagedPostgreSQL(long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            return null;
        }
        public static DataTable SentSelectPagedMySQL(long pageSize, long pageIndex, bool isCountNumber, string userId)
        {
            return null;
        }
        /// <summary>
        /// 查询收到的（isSent 为 false）或发送的汇报：类型、已读（"0" 未读，"1" 已读）、时间范围（日期）、对方（以逗号分隔的编号）、
        /// 标题与附件文件名（包含），空的条件不用
        /// </summary>
        public static DataTable Search(string userId, bool isSent, string reportType, string readFlag, DateTime? beginDate, DateTime? endDate, string otherUserIds, string title, string attachmentName)
        {
            // A condition is appended only for a non-empty filter, while all parameters are always
            // passed, and the unused ones are ignored. For sent reports, bit 2 of delete_flag
            // hides those the sender deleted.
            string sql = "SELECT " + ReceivedColumns + " FROM org_work_report r WHERE " + (isSent ? "from_user_id = @user_id AND delete_flag & 2 = 0" : ReceivedWhere)
                + (string.IsNullOrEmpty(reportType) ? "" : " AND report_type = @report_type")
                + (readFlag == "0" || readFlag == "1" ? " AND read_flag = @read_flag" : "")
                + (beginDate.HasValue ? " AND report_time >= @begin_date" : "")
                + (endDate.HasValue ? " AND report_time < @end_date" : "")
                + (string.IsNullOrEmpty(otherUserIds) ? "" : " AND " + (isSent ? "to_user_id" : "from_user_id") + "::text = ANY (string_to_array(@other_ids, ','))")
                + (string.IsNullOrEmpty(title) ? "" : " AND report_title LIKE @title")
                + (string.IsNullOrEmpty(attachmentName) ? "" : " AND EXISTS (SELECT 1 FROM org_attachment a WHERE a.attachment_id = r.attachment_id AND NOT a.delete_flag AND a.name LIKE @attachment_name)")
                + " ORDER BY report_time DESC, report_id DESC";
            return Query(sql, UserParam(userId), Param("@report_type", reportType), Param("@read_flag", readFlag == "1"),
                new SqlParameter("@begin_date", SqlDbType.DateTime2) { Value = beginDate.HasValue ? beginDate.Value.Date : (object)DBNull.Value },
                new SqlParameter("@end_date", SqlDbType.DateTime2) { Value = endDate.HasValue ? endDate.Value.Date.AddDays(1) : (object)DBNull.Value },
                Param("@other_ids", string.Join(",", (otherUserIds ?? "").Split(',', ';')).Replace(" ", "")),
                Param("@title", "%" + title + "%"), Param("@attachment_name", "%" + attachmentName + "%"));
        }
    }
}

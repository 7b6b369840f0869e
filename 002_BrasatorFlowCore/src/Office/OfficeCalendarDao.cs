/*
 * Reads and writes rows of org_calendar through SqlHelper, using the connection string that
 * DbConfig reads on each call. Every statement is parameterized: Param turns a null into DBNull,
 * and Params builds the full parameter set from one OfficeCalendarData so that Insert and Update
 * share it. Insert lets the database fill event_id and add_time and returns the new id from the
 * RETURNING clause.
 */
using System;
using System.Data;
using Brasator.FlowCore.Data;
using FlowCore;
using Microsoft.Data.SqlClient;

namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// 日程数据访问类（表 org_calendar）
    /// </summary>
    public class OfficeCalendarDao
    {
        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            // Only the first result table is returned, since each query here is a single SELECT.
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        private static SqlParameter Param(string name, object value)
        {
            // A null value becomes DBNull.Value, so a missing field is written as SQL NULL.
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// 时间参数（timestamp without time zone）
        /// </summary>
        private static SqlParameter Param(string name, DateTime? value)
        {
            // Fixing the type to DateTime2 keeps the parameter typed even when the value is null
            // and sent as DBNull.
            return new SqlParameter(name, SqlDbType.DateTime2) { Value = value.HasValue ? value.Value : DBNull.Value };
        }

        private static SqlParameter[] Params(OfficeCalendarData data)
        {
            // There are sixteen parameters, one for every column. A statement that names only some
            // of them leaves the rest unused: Insert skips @event_id, and Update skips most
            // fields.
            return new[]
            {
                Param("@event_id", data.EventId), Param("@event_type", data.EventType), Param("@event_title", data.EventTitle),
                Param("@event_location", data.EventLocation), Param("@event_description", data.EventDescription), Param("@user_id", data.UserId),
                Param("@user_name", data.UserName), Param("@dept_name", data.DeptName), Param("@start_time", data.StartTime), Param("@end_time", data.EndTime),
                Param("@is_all_day", data.IsAllDay), Param("@recurrence_rule", data.RecurrenceRule), Param("@attachment_id", data.AttachmentId),
                Param("@manager_user_id", data.ManagerUserId), Param("@manager_user_name", data.ManagerUserName), Param("@manager_dept_name", data.ManagerDeptName)
            };
        }

        /// <summary>
        /// 用户的全部日程（按开始时间）
        /// </summary>
        public static DataTable SelectByUserId(string userId)
        {
            // event_id breaks ties between events that start at the same time, so the order is
            // repeatable.
            return Query("SELECT * FROM org_calendar WHERE user_id = @user_id ORDER BY start_time, event_id", Param("@user_id", userId));
        }

        /// <summary>
        /// 根据编号查询
        /// </summary>
        public static DataTable SelectByEventId(long eventId)
        {
            return Query("SELECT * FROM org_calendar WHERE event_id = @event_id", Param("@event_id", eventId));
        }

        /// <summary>
        /// 插入，返回新日程编号
        /// </summary>
        public static long Insert(OfficeCalendarData data)
        {
            // The scalar is the id from RETURNING, converted to long. add_time comes from now() on
            // the database side, not from data.
            return Convert.ToInt64(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "INSERT INTO org_calendar (event_type, event_title, event_location, event_description, user_id, user_name, dept_name, start_time, end_time," +
                " is_all_day, recurrence_rule, attachment_id, add_time, manager_user_id, manager_user_name, manager_dept_name)" +
                " VALUES (@event_type, @event_title, @event_location, @event_description, @user_id, @user_name, @dept_name, @start_time, @end_time," +
                " @is_all_day, @recurrence_rule, @attachment_id, now(), @manager_user_id, @manager_user_name, @manager_dept_name) RETURNING event_id", Params(data)));
        }

        /// <summary>
        /// 修改标题、时间与全天标志
        /// </summary>
        public static void Update(OfficeCalendarData data)
        {
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text,
                "UPDATE org_calendar SET event_title = @event_title, start_time = @start_time, end_time = @end_time, is_all_day = @is_all_day WHERE event_id = @event_id",
                Params(data));
        }

        /// <summary>
        /// 删除
        /// </summary>
        public static void Delete(long eventId)
        {
            // An id with no row deletes nothing and raises no error.
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, "DELETE FROM org_calendar WHERE event_id = @event_id", Param("@event_id", eventId));
        }
    }
}

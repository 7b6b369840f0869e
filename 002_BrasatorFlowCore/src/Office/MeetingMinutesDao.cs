/*
 * Reads and writes meeting-minutes rows with SQL through SqlHelper, using
 * DbConfig.ConnectionString for every call. Query, Scalar and Param wrap the helper calls and
 * parameter building, while ToData and ToList map result rows into MeetingMinutesData objects.
 * Reads join org_user so the author's current user name is preferred over the name saved on the
 * minutes row, and they skip rows whose delete_flag is set. InsertOrUpdate chooses between insert
 * and update from RecordId. IsEditable checks the meeting table to decide whether a user may write
 * minutes for a meeting.
 */
using Dapper;
using System;
using System.Data;
using System.Collections.Generic;
using Brasator.FlowCore.Data;
using FlowCore;
using Microsoft.Data.SqlClient;

namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// 会议纪要数据访问类（表 org_meeting_minutes；user_id 为作者的 org_user.id）
    /// </summary>
    public class MeetingMinutesDao
    {
        /// <summary>
        /// The join compares the user id, turned into text by CONCAT, with the text user_id column.
        /// When no user matches, coalesce falls back to the name stored on the minutes row.
        /// </summary>
        private const string Columns = "SELECT m.record_id, m.meeting_id, m.attachment_id, m.record_content, m.record_date, m.last_submit_time, m.user_id," +
            " coalesce(u.user_name, m.user_name) AS user_name, m.dept_name, m.delete_flag, m.crystal" +
            " FROM org_meeting_minutes m LEFT JOIN org_user u ON CONCAT(u.id, '') = m.user_id";

        /// <summary>
        /// 用户 @user_id 是会议的参会人、主持人或建会议者，且会议未删除
        /// </summary>
        private const string IsParty = "SELECT count(*) FROM org_meeting WHERE meeting_id = @meeting_id AND delete_flag = false AND (user_id = @user_id" +
            " OR ',' || regexp_replace(coalesce(attendee, ''), '\\s*[,;|]\\s*', ',', 'g') || ',' LIKE '%,' || @user_id || ',%'" +
            " OR ',' || regexp_replace(coalesce(to_id, ''), '\\s*[,;|]\\s*', ',', 'g') || ',' LIKE '%,' || @user_id || ',%')";

        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            // Only the first table of the returned DataSet is used.
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        private static object Scalar(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// DateTime values get an explicit DateTime2 type. Any other value keeps its inferred type,
        /// and null is sent as DBNull.
        /// </summary>
        private static SqlParameter Param(string name, object value)
        {
            // 时间不带时区（timestamp）
            if (value is DateTime)
                return new SqlParameter(name, SqlDbType.DateTime2) { Value = value };
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// NULL content and NULL user name become empty strings, and a NULL last_submit_time
        /// becomes null. Attachment id and department name stay null when NULL.
        /// </summary>
        private static MeetingMinutesData ToData(DataRow row)
        {
            return new MeetingMinutesData
            {
                RecordId = Convert.ToInt64(row["record_id"]),
                MeetingId = Convert.ToInt64(row["meeting_id"]),
                AttachmentId = row["attachment_id"] as string,
                RecordContent = row["record_content"] as string ?? "",
                RecordDate = Convert.ToDateTime(row["record_date"]),
                LastSubmitTime = row["last_submit_time"] is DateTime lastSubmitTime ? lastSubmitTime : null,
                UserId = Convert.ToString(row["user_id"]),
                UserName = row["user_name"] as string ?? "",
                DeptName = row["dept_name"] as string,
                DeleteFlag = Convert.ToBoolean(row["delete_flag"]),
                Crystal = Convert.ToInt32(row["crystal"])
            };
        }

        private static List<MeetingMinutesData> ToList(DataTable dtb)
        {
            List<MeetingMinutesData> list = new List<MeetingMinutesData>();
            foreach (DataRow row in dtb.Rows)
                list.Add(ToData(row));
            return list;
        }

        /// <summary>
        /// 查询会议纪要列表
        /// </summary>
        /// <param name="meetingId"></param>
        /// <returns></returns>
        public static List<MeetingMinutesData> GetAll(long meetingId)
        {
            // 按写入时间排列；没有纪要时为空列表
            return ToList(Query(Columns + " WHERE m.meeting_id = @meeting_id AND m.delete_flag = false ORDER BY m.record_date, m.record_id", Param("@meeting_id", meetingId)));
        }

        /// <summary>
        /// ORDER BY record_id DESC LIMIT 1 keeps only the highest record id. When the same user
        /// wrote several minutes for the meeting, only the newest is returned.
        /// </summary>
        public static MeetingMinutesData Get(long meetingId, string userId)
        {
            // 该用户在会上最后写的纪要；没有时为 null
            List<MeetingMinutesData> list = ToList(Query(Columns + " WHERE m.meeting_id = @meeting_id AND m.user_id = @user_id AND m.delete_flag = false ORDER BY m.record_id DESC LIMIT 1",
                Param("@meeting_id", meetingId), Param("@user_id", userId)));
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// 按纪要编号读取；没有时为 null
        /// </summary>
        internal static MeetingMinutesData GetByRecordId(long recordId)
        {
            // Unlike Get, this applies no meeting or user filter. A record flagged deleted reads
            // as not found.
            List<MeetingMinutesData> list = ToList(Query(Columns + " WHERE m.record_id = @record_id AND m.delete_flag = false", Param("@record_id", recordId)));
            return list.Count > 0 ? list[0] : null;
        }


        /// <summary>
        /// 保存会议纪要
        /// </summary>
        /// <param name="data"></param>
        public static void InsertOrUpdate(MeetingMinutesData data)
        {
            // RecordId 为 0 时新增（RecordId 取新编号），否则修改内容与附件
            if (data.RecordId > 0)
            {
                // The row count that Update returns is not passed on to the caller.
                Update(data);
                return;
            }
            // The INSERT returns the generated record_id, which is written back into
            // data.RecordId. A default RecordDate is replaced by the current time. The
            // last_submit_time parameter is built directly as DateTime2 so it keeps that type even
            // when the value is null, because Param would send an untyped DBNull.
            data.RecordId = Convert.ToInt64(Scalar("INSERT INTO org_meeting_minutes (meeting_id, attachment_id, record_content, record_date, last_submit_time, user_id, user_name, dept_name, crystal)" +
                " VALUES (@meeting_id, @attachment_id, @record_content, @record_date, @last_submit_time, @user_id, @user_name, @dept_name, @crystal) RETURNING record_id",
                Param("@meeting_id", data.MeetingId), Param("@attachment_id", data.AttachmentId), Param("@record_content", data.RecordContent),
                Param("@record_date", data.RecordDate == default ? DateTime.Now : data.RecordDate), new SqlParameter("@last_submit_time", SqlDbType.DateTime2) { Value = (object)data.LastSubmitTime ?? DBNull.Value },
                Param("@user_id", data.UserId), Param("@user_name", data.UserName), Param("@dept_name", data.DeptName), Param("@crystal", data.Crystal)));
        }

        /// <summary>
        /// 修改纪要内容、附件与修改时间，返回修改的行数
        /// </summary>
        internal static int Update(MeetingMinutesData data)
        {
            // The UPDATE runs inside a CTE that returns one row per changed record, and the outer
            // count gives the affected-row number. That number is 1 when the record exists and is
            // not deleted, and 0 otherwise. A null LastSubmitTime is stored as the current time.
            return Convert.ToInt32(Scalar("WITH u AS (UPDATE org_meeting_minutes SET record_content = @record_content, attachment_id = @attachment_id, last_submit_time = @last_submit_time" +
                " WHERE record_id = @record_id AND delete_flag = false RETURNING 1) SELECT count(*) FROM u",
                Param("@record_content", data.RecordContent), Param("@attachment_id", data.AttachmentId), Param("@last_submit_time", data.LastSubmitTime ?? DateTime.Now), Param("@record_id", data.RecordId)));
        }

        /// <summary>
        /// 删除纪要：只有管理员可以删除；没有删除时为 false
        /// </summary>
        public static bool Delete(long recordId, bool isAdministrator)
        {
            // Non-administrators get false before any database call.
            if (!isAdministrator)
                return false;
            // The row is removed from the table rather than flagged. The CTE count is 1 when the
            // record existed and 0 otherwise.
            return Convert.ToInt32(Scalar("WITH d AS (DELETE FROM org_meeting_minutes WHERE record_id = @record_id RETURNING 1) SELECT count(*) FROM d", Param("@record_id", recordId))) > 0;
        }

        /// <summary>
        /// 用户（org_user.id）可以为会议写纪要：是会议的参会人、主持人或建会议者，且会议未删除
        /// </summary>
        public static bool IsEditable(long meetingId, string userId)
        {
            // A null or empty user id returns false without a query. Otherwise IsParty counts the
            // meeting when it is not deleted and the user is its creator or appears in attendee or
            // to_id. In those lists, commas, semicolons or pipes with surrounding spaces become
            // commas, and the whole list is wrapped in commas. For example, attendee "12; 34 |56"
            // becomes ",12,34,56,", which matches user 34 through '%,34,%' but not user 3.
            return !string.IsNullOrEmpty(userId) && Convert.ToInt32(Scalar(IsParty, Param("@meeting_id", meetingId), Param("@user_id", userId))) > 0;
        }
    }
}

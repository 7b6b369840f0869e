/*
 * Stores a meeting's daily schedule in a table that keeps the day in a date column and the start
 * and end in separate time columns. Writes split each MeetingScheduleData into its date and the
 * time of day of StartTime and EndTime. Reads join them back into full DateTime values through
 * ToDate and ToTime. MeetingData.GetSchedule builds its text from GetAll and relies on GetAll's
 * ordering.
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
    /// 会议日程数据访问类（表 org_meeting_schedule：日期 start_date，时刻 start_time、end_time）
    /// </summary>
    public class MeetingScheduleDao
    {
        private const string Columns = "SELECT schedule_id, meeting_id, meeting_agenda, start_date, start_time, end_time FROM org_meeting_schedule";

        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        private static SqlParameter Param(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// 时刻参数（time）：取时间的时、分、秒；没有时为 NULL
        /// </summary>
        private static SqlParameter TimeParam(string name, DateTime? value)
        {
            // Only TimeOfDay is sent, so the date part of StartTime or EndTime is dropped. For
            // example, any DateTime at 14:30 is stored as 14:30:00.
            return new SqlParameter(name, SqlDbType.Time) { Value = value.HasValue ? value.Value.TimeOfDay : DBNull.Value };
        }

        /// <summary>
        /// 日期列的值（DateOnly 或 DateTime）
        /// </summary>
        public static DateTime ToDate(object value)
        {
            // A DateOnly value becomes a DateTime at midnight. Any other value goes through
            // Convert.ToDateTime.
            return value is DateOnly date ? date.ToDateTime(TimeOnly.MinValue) : Convert.ToDateTime(value);
        }

        /// <summary>
        /// 时刻列的值（TimeOnly 或 TimeSpan）；NULL 时为 null
        /// </summary>
        public static TimeSpan? ToTime(object value)
        {
            // DBNull, or any type other than TimeOnly and TimeSpan, gives null.
            return value is TimeOnly time ? time.ToTimeSpan() : value is TimeSpan span ? span : null;
        }

        private static MeetingScheduleData ToData(DataRow row)
        {
            // Read first because both time properties are built on its date.
            DateTime startDate = ToDate(row["start_date"]);
            // StartTime and EndTime are the row's date plus the stored time of day, so a time of
            // 09:30 gives that day at 09:30. Adding a null TimeSpan? yields null, so a missing
            // time stays null.
            return new MeetingScheduleData
            {
                ScheduleId = Convert.ToInt64(row["schedule_id"]),
                MeetingId = Convert.ToInt64(row["meeting_id"]),
                MeetingAgenda = row["meeting_agenda"] as string,
                StartDate = startDate,
                StartTime = startDate.Date + ToTime(row["start_time"]),
                EndTime = startDate.Date + ToTime(row["end_time"])
            };
        }

        /// <summary>
        /// 查询会议日程
        /// </summary>
        /// <param name="meetingId"></param>
        /// <returns></returns>
        public static List<MeetingScheduleData> GetAll(long meetingId)
        {
            // 按日期、开始时刻排列；没有日程时为空列表
            List<MeetingScheduleData> list = new List<MeetingScheduleData>();
            // schedule_id breaks ties between rows with the same date and start time, keeping the
            // order stable.
            foreach (DataRow row in Query(Columns + " WHERE meeting_id = @meeting_id ORDER BY start_date, start_time, schedule_id", Param("@meeting_id", meetingId)).Rows)
                list.Add(ToData(row));
            return list;
        }


        /// <summary>
        /// 保存会议日程
        /// </summary>
        /// <param name="data"></param>
        public static void Insert(MeetingScheduleData data)
        {
            // start_date is sent as a Date with the time cut off. The generated schedule_id is
            // written back into data.ScheduleId.
            data.ScheduleId = Convert.ToInt64(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "INSERT INTO org_meeting_schedule (meeting_id, meeting_agenda, start_date, start_time, end_time) VALUES (@meeting_id, @meeting_agenda, @start_date, @start_time, @end_time) RETURNING schedule_id",
                Param("@meeting_id", data.MeetingId), Param("@meeting_agenda", data.MeetingAgenda), new SqlParameter("@start_date", SqlDbType.Date) { Value = data.StartDate.Date },
                TimeParam("@start_time", data.StartTime), TimeParam("@end_time", data.EndTime)));
        }

        /// <summary>
        /// 更新会议日程
        /// </summary>
        /// <param name="data"></param>
        public static void Update(MeetingScheduleData data)
        {
            // meeting_id is not in the SET list, so a schedule stays with its meeting. active_date
            // gets the database time.
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text,
                "UPDATE org_meeting_schedule SET meeting_agenda = @meeting_agenda, start_date = @start_date, start_time = @start_time, end_time = @end_time, active_date = now() WHERE schedule_id = @schedule_id",
                Param("@meeting_agenda", data.MeetingAgenda), new SqlParameter("@start_date", SqlDbType.Date) { Value = data.StartDate.Date },
                TimeParam("@start_time", data.StartTime), TimeParam("@end_time", data.EndTime), Param("@schedule_id", data.ScheduleId));
        }

        /// <summary>
        /// 删除会议日程
        /// </summary>
        /// <param name="scheduleId"></param>
        /// <returns></returns>
        public static bool Delete(long scheduleId)
        {
            // 没有该日程时为 false
            return Convert.ToInt32(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "WITH d AS (DELETE FROM org_meeting_schedule WHERE schedule_id = @schedule_id RETURNING 1) SELECT count(*) FROM d", Param("@schedule_id", scheduleId))) > 0;
        }

        /// <summary>
        /// Reads by schedule id alone, without checking which meeting the schedule belongs to.
        /// </summary>
        public static MeetingScheduleData Get(long scheduleId)
        {
            // 没有该日程时为 null
            DataTable dtb = Query(Columns + " WHERE schedule_id = @schedule_id", Param("@schedule_id", scheduleId));
            return dtb.Rows.Count > 0 ? ToData(dtb.Rows[0]) : null;
        }
    }
}

/*
 * Reads and writes meeting-room rows with SQL through SqlHelper. ToData maps rows into
 * MeetingRoomData, and Params builds the parameter set that Insert and Update share. GetAll lists
 * only rooms whose delete_flag is false, ordered by room_id. Get and GetRoomName look up a room by
 * id whatever its flag, and Delete removes the row itself.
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
    /// 会议室数据访问类（表 org_meeting_room；已删除的会议室 delete_flag 为 true）
    /// </summary>
    public class MeetingRoomDao
    {
        private const string Columns = "SELECT room_id, room_name, capacity, opening_hours, city, location, equipment_checklist, description, usage_status, delete_flag FROM org_meeting_room";

        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        private static SqlParameter Param(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// room_name goes through Convert.ToString, so a NULL becomes an empty string. The other
        /// text columns use as string and stay null when NULL.
        /// </summary>
        private static MeetingRoomData ToData(DataRow row)
        {
            return new MeetingRoomData
            {
                RoomId = Convert.ToInt32(row["room_id"]),
                RoomName = Convert.ToString(row["room_name"]),
                Capacity = row["capacity"] as string,
                OpeningHours = row["opening_hours"] as string,
                City = row["city"] as string,
                Location = row["location"] as string,
                EquipmentChecklist = row["equipment_checklist"] as string,
                Description = row["description"] as string,
                UsageStatus = Convert.ToInt32(row["usage_status"]),
                DeleteFlag = Convert.ToBoolean(row["delete_flag"])
            };
        }

        private static SqlParameter[] Params(MeetingRoomData data)
        {
            return new[]
            {
                Param("@room_name", data.RoomName), Param("@capacity", data.Capacity), Param("@opening_hours", data.OpeningHours), Param("@city", data.City),
                Param("@location", data.Location), Param("@equipment_checklist", data.EquipmentChecklist), Param("@description", data.Description),
                Param("@usage_status", data.UsageStatus), Param("@room_id", data.RoomId)
            };
        }

        /// <summary>
        /// 获取所有会议室
        /// </summary>
        /// <returns></returns>
        public static List<MeetingRoomData> GetAll()
        {
            List<MeetingRoomData> list = new List<MeetingRoomData>();
            foreach (DataRow row in Query(Columns + " WHERE delete_flag = false ORDER BY room_id").Rows)
                list.Add(ToData(row));
            return list;
        }

        public static void Insert(MeetingRoomData data)
        {
            // The generated room_id returned by the INSERT is written back into data.RoomId.
            data.RoomId = Convert.ToInt32(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "INSERT INTO org_meeting_room (room_name, capacity, opening_hours, city, location, equipment_checklist, description, usage_status)" +
                " VALUES (@room_name, @capacity, @opening_hours, @city, @location, @equipment_checklist, @description, @usage_status) RETURNING room_id", Params(data)));
        }

        public static void Update(MeetingRoomData data)
        {
            // Overwrites every editable column from data and stamps active_date with the database
            // time. No affected-row count is returned, so a RoomId without a row gives the caller
            // no signal.
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text,
                "UPDATE org_meeting_room SET room_name = @room_name, capacity = @capacity, opening_hours = @opening_hours, city = @city, location = @location," +
                " equipment_checklist = @equipment_checklist, description = @description, usage_status = @usage_status, active_date = now() WHERE room_id = @room_id", Params(data));
        }

        /// <summary>
        /// 删除会议室；没有该会议室时为 false
        /// </summary>
        public static bool Delete(int roomId)
        {
            // Removes the row itself. The CTE counts deleted rows, so the result is true only when
            // the room existed.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "WITH d AS (DELETE FROM org_meeting_room WHERE room_id = @room_id RETURNING 1) SELECT count(*) FROM d", Param("@room_id", roomId))) > 0;
        }

        public static MeetingRoomData Get(int roomId)
        {
            // There is no delete_flag filter here, so a room flagged deleted is still returned.
            DataTable dtb = Query(Columns + " WHERE room_id = @room_id", Param("@room_id", roomId));
            return dtb.Rows.Count > 0 ? ToData(dtb.Rows[0]) : null;
        }

        /// <summary>
        /// 根据会议室Id查询会议室名称
        /// </summary>
        /// <param name="roomId"></param>
        /// <returns></returns>
        public static string GetRoomName(int roomId)
        {
            // 没有该会议室时为空字符串
            return Get(roomId)?.RoomName ?? "";
        }
    }
}

/*
 * Formats display text for meeting pages. It turns user ids, department ids and room ids into
 * names, and pairs of times into an "HH:mm - HH:mm" range. Name lookups go through the org and
 * meeting DAOs, and time text falls back to the raw input when it cannot be parsed.
 */
using System.Globalization;
using Brasator.FlowCore.Data;
using Brasator.FlowCore.Office;

namespace ExpressOA.Base
{
    /// <summary>
    /// 会议页面的公用显示方法：用户、部门与会议室名称，时间段
    /// </summary>
    public static class XCommon
    {
        /// <summary>
        /// 用户编号（org_user.id）列表中各用户的姓名，以逗号分隔
        /// </summary>
        public static string GetUserNames(string userIds)
        {
            // The id list is handed as is to SystemUser.GetTruename, which does the splitting and
            // lookup.
            return ExpressOA.Common.SystemUser.GetTruename(userIds);
        }

        /// <summary>
        /// 会议室名称；没有时为空
        /// </summary>
        public static string GetMeetingRoom(int roomId)
        {
            // Delegates to MeetingRoomDao.GetRoomName.
            return MeetingRoomDao.GetRoomName(roomId);
        }

        /// <summary>
        /// 部门编号列表中各部门的名称，以逗号分隔
        /// </summary>
        public static string GetDeptNames(string deptIds)
        {
            // Names are collected in input order.
            List<string> names = new();
            // Splits on comma, semicolon, pipe or space and drops empty parts, so "3;;7 |9" yields
            // 3, 7 and 9. A null list gives "".
            foreach (string part in (deptIds ?? "").Split(new[] { ',', ';', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Non-numeric parts and unknown departments are skipped silently.
                if (int.TryParse(part, out int deptId) && DepartmentDao.SelectByDeptId(deptId) is DataTable dtb && dtb.Rows.Count > 0)
                {
                    // Duplicate ids are not removed, so "3,3" lists the department name twice.
                    names.Add(Convert.ToString(dtb.Rows[0]["dept_name"]));
                }
            }
            // Returns "" when nothing matched.
            return string.Join(",", names);
        }

        /// <summary>
        /// 时间段 “时:分 - 时:分”；不能识别的时间原样显示
        /// </summary>
        public static string GetTimeFormat(string startTime, string endTime)
        {
            // Each end is formatted on its own, so one unreadable value does not affect the other.
            return FormatTime(startTime) + " - " + FormatTime(endTime);
        }

        /// <summary>
        /// Tries a time of day first, then a full date-time. Anything else is returned unchanged,
        /// and null becomes "".
        /// </summary>
        private static string FormatTime(string strTime)
        {
            // Invariant culture keeps parsing the same on any server locale. "8:05:00" parses as a
            // TimeSpan.
            if (TimeSpan.TryParse(strTime, CultureInfo.InvariantCulture, out TimeSpan time))
            {
                // Zero-padded hours and minutes; "8:05:00" becomes "08:05".
                return time.ToString(@"hh\:mm", CultureInfo.InvariantCulture);
            }
            // A full date-time string shows only its hour and minute in 24-hour form.
            return DateTime.TryParse(strTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateTime) ? dateTime.ToString("HH:mm", CultureInfo.InvariantCulture) : strTime ?? "";
        }
    }
}

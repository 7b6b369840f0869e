using Dapper;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;

namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// Data-access entry points for agenda items of a meeting; all methods are stubs that do not
    /// use the database.
    /// </summary>
    public class MeetingScheduleDao
    {
        /// <summary>
        /// 查询会议日程
        /// </summary>
        /// <param name="meetingId"></param>
        /// <returns></returns>
        public static List<MeetingScheduleData> GetAll(long meetingId)
        {
            // Returns null rather than an empty list, so callers iterating the result must check
            // for null first.
            return null;
        }


        /// <summary>
        /// 保存会议日程
        /// </summary>
        /// <param name="data"></param>
        public static void Insert(MeetingScheduleData data)
        {

        }

        /// <summary>
        /// 更新会议日程
        /// </summary>
        /// <param name="data"></param>
        public static void Update(MeetingScheduleData data)
        {
        }

        /// <summary>
        /// 删除会议日程
        /// </summary>
        /// <param name="scheduleId"></param>
        /// <returns></returns>
        public static bool Delete(long scheduleId)
        {
            // Always reports success, so a true result does not show that any item was removed.
            return true;
        }

        public static MeetingScheduleData Get(long scheduleId)
        {
            // Callers must handle null for every scheduleId.
            return null;
        }
    }
}

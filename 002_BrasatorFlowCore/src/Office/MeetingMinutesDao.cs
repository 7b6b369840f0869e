using Dapper;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;

namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// Data-access entry points for meeting minutes; every method currently returns a fixed value
    /// without touching the database.
    /// </summary>
    public class MeetingMinutesDao
    {
        /// <summary>
        /// 查询会议纪要列表
        /// </summary>
        /// <param name="meetingId"></param>
        /// <returns></returns>
        public static List<MeetingMinutesData> GetAll(long meetingId)
        {
            // Callers must handle null here, not an empty list.
            return null;
        }

        public static MeetingMinutesData Get(long meetingId, string userId)
        {
            return null;
        }


        /// <summary>
        /// 保存会议纪要
        /// </summary>
        /// <param name="data"></param>
        public static void InsertOrUpdate(MeetingMinutesData data)
        {

        }

        /// <summary>
        /// Always reports success for now, whatever recordId or isAdministrator is passed.
        /// </summary>
        public static bool Delete(long recordId, bool isAdministrator)
        {
            return true;
        }

        /// <summary>
        /// Always returns true, so every user is currently treated as able to edit.
        /// </summary>
        public static bool IsEditable(long meetingId, string userId)
        {
            return true;
        }
    }
}

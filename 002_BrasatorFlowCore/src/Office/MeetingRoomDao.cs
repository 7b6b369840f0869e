using Dapper;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;

namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// Data-access entry points for meeting rooms; all methods are stubs that ignore their
    /// arguments.
    /// </summary>
    public class MeetingRoomDao
    {
        /// <summary>
        /// 获取所有会议室
        /// </summary>
        /// <returns></returns>
        public static List<MeetingRoomData> GetAll()
        {
            // Returns null rather than an empty list, so callers must check for null.
            return null;
        }

        public static void Insert(MeetingRoomData data)
        {

        }

        public static void Update(MeetingRoomData data)
        {

        }

        public static bool Delete(int roomId)
        {
            // Always reports success, even for a roomId that does not exist.
            return true;
        }

        public static MeetingRoomData Get(int roomId)
        {
            return null;
        }

        /// <summary>
        /// 根据会议室Id查询会议室名称
        /// </summary>
        /// <param name="roomId"></param>
        /// <returns></returns>
        public static string GetRoomName(int roomId)
        {
            // Callers must handle a null name.
            return null;
        }
    }
}

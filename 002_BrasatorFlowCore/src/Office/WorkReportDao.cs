using System.Data;
using System.Reflection.Emit;
namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// Work report data access, keyed by report id and the acting user id in every call.
    /// </summary>
    public class WorkReportDao
    {
        public static DataTable Home(string userId)
        {
            return null;
        }
        public static DataTable SelectByReportId(long reportId, string userId)
        {
            return null;
        }
        public static WorkReportData Get(long reportId, string userId)
        {
            return null;
        }
        public static void Insert(WorkReportData data)
        {
        }
        public static void Update(WorkReportData data)
        {
        }
        public static void Delete(long reportId, string userId)
        {
        }
        /// <summary>
        /// Kept apart from Delete so a report can be removed from the sender's list and the
        /// receiver's list separately.
        /// </summary>
        public static void DeleteSent(long reportId, string userId)
        {
        }
        /// <summary>
        /// The PostgreSQL and MySQL variants below share this signature, so callers can switch
        /// engine without changing arguments.
        /// </summary>
        public static DataTable SelectPaged(long pageSize, long pageIndex, bool isCountNumber, string userId, ref long totalIsNew)
        {
            return null;
        }
        public static DataTable SelectPagedPostgreSQL(long pageSize, long pageIndex, bool isCountNumber, string userId, ref long totalIsNew)
        {
            return null;
        }
        public static DataTable SelectPagedMySQL(long pageSize, long pageIndex, bool isCountNumber, string userId, ref long totalIsNew)
        {
            return null;
        }
        /// <summary>
        /// Sent lists take no ref counter, unlike the received lists above.
        /// </summary>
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
    }
}

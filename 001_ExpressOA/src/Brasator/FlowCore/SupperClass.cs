/*
 * Turns the countersign comment rows of one work item into RunFeedback objects for display.
 */
namespace Brasator.FlowCore
{
    /// <summary>
    /// 工作的会签意见（批注）
    /// </summary>
    public static class SupperClass
    {
        /// <summary>
        /// 工作 runId 的全部会签意见（WorkflowCore.GetAllRunComment），按轮次与时间；prcsId 大于 0 时只取该步骤的
        /// </summary>
        public static List<RunFeedback> GetRunFeedback(int runId, int prcsId, object userId, string culture)
        {
            // Both filters are optional: prcsId 0 or less keeps every step, and a null userId
            // keeps every user. Ids are compared as strings, so 5 and "5" match. A non-DateTime
            // edit_time, such as DBNull, gives an empty date, and rows keep the order
            // GetAllRunComment returns.
            return WorkflowCore.GetAllRunComment(runId).AsEnumerable()
                .Where(dr => prcsId <= 0 || Convert.ToInt32(dr["prcs_id"]) == prcsId)
                .Where(dr => userId == null || Convert.ToString(dr["user_id"]) == Convert.ToString(userId))
                .Select(dr => new RunFeedback
                {
                    F_USER_NAME = Convert.ToString(dr["user_name"]),
                    F_EDIT_DATE = dr["edit_time"] is DateTime editTime ? editTime.ToString("yyyy-MM-dd HH:mm:ss") : "",
                    Contents = Convert.ToString(dr["comment_content"])
                }).ToList();
        }
    }

    /// <summary>
    /// 一条会签意见：填写人姓名、时间与内容（HTML）
    /// </summary>
    public class RunFeedback
    {
        public string F_USER_NAME { get; set; }

        public string F_EDIT_DATE { get; set; }

        public string Contents { get; set; }
    }
}

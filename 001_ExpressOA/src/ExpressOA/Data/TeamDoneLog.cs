/*
 * Holds a team log row whose department and creator are stored as text names, unlike the numeric
 * CreatedBy in TeamLog.
 */
namespace ExpressOA.Data
{
    /// <summary>
    /// 按原姓名保存的团队日志（视图 team_done_log）
    /// </summary>
    public class TeamDoneLog
    {
        public long Id { get; set; }
        public long TeamId { get; set; }
        public string Progress { get; set; }
        public string TeamLog { get; set; }
        public string DoneDept { get; set; }
        public string DoneCreator { get; set; }
        public DateTime? DoneTime { get; set; }
        public string EbDel { get; set; }
    }
}

/*
 * Holds a team log row. The log text sits in TeamLog1 because a C# member can't share its class's
 * name, and the creator is a numeric id.
 */
namespace ExpressOA.Data
{
    /// <summary>
    /// 团队日志（视图 team_log）
    /// </summary>
    public class TeamLog
    {
        public long Id { get; set; }
        public long TeamId { get; set; }
        public string Progress { get; set; }
        public string TeamLog1 { get; set; }
        public long CreatedBy { get; set; }
        public DateTime? Createtime { get; set; }
        public string AttachmentId { get; set; }
        public string EbDel { get; set; }
    }
}

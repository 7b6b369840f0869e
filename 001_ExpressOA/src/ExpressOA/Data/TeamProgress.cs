/*
 * Holds one progress row of a team, keyed by TeamId, with a whole-number CompletedPercent and an
 * optional creation time.
 */
namespace ExpressOA.Data
{
    /// <summary>
    /// 团队进度（视图 team_progress）
    /// </summary>
    public class TeamProgress
    {
        public long TeamId { get; set; }
        public string Title { get; set; }
        public string Remark { get; set; }
        public string Status { get; set; }
        public int CompletedPercent { get; set; }
        public DateTime? Createdtime { get; set; }
        public string EbDel { get; set; }
    }
}

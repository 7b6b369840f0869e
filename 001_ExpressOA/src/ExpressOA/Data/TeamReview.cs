/*
 * Holds a team's whole-number credit score, keyed by TeamId.
 */
namespace ExpressOA.Data
{
    /// <summary>
    /// 团队评价（视图 team_review）
    /// </summary>
    public class TeamReview
    {
        public long TeamId { get; set; }
        public int Credit { get; set; }
        public string EbDel { get; set; }
    }
}

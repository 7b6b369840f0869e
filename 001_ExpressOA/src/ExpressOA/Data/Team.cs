/*
 * Plain property bag for a team row. Createtime and Createdtime are separate nullable columns, and
 * EbDel is kept as a string.
 */
namespace ExpressOA.Data
{
    /// <summary>
    /// 团队（视图 team）
    /// </summary>
    public class Team
    {
        public long Id { get; set; }
        public string Subject { get; set; }
        public string TeamContent { get; set; }
        public long Creator { get; set; }
        public long Manager { get; set; }
        public string Participators { get; set; }
        public long CreatedBy { get; set; }
        public DateTime? Createtime { get; set; }
        public DateTime? Createdtime { get; set; }
        public DateTime? Modifiedtime { get; set; }
        public string EbDel { get; set; }
    }
}

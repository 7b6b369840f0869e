/*
 * Entity for a user row from the eb_users view in schema eb.
 */
namespace ExpressOA.Data
{
    /// <summary>
    /// 用户（视图 eb.eb_users）
    /// </summary>
    public class EBUsers
    {
        public long Id { get; set; }
        public string Fullname { get; set; }
        public string UserDeptId { get; set; }
    }
}

namespace ZalvaDex.Models
{
    /// <summary>
    /// 文章的回复（表 org_cms_comment；视图 OFFICE_CMS_COMMENT）；用户编号为 org_user.id
    /// </summary>
    public class CmsComment
    {
        /// <summary>
        /// 回复编号（comment_id）
        /// </summary>
        public long CommId { get; set; }
        /// <summary>
        /// 文章编号（post_id）
        /// </summary>
        public long ListId { get; set; }
        public string CommContent { get; set; }
        /// <summary>
        /// 1 为回复
        /// </summary>
        public int IsReply { get; set; }
        public DateTime PostTime { get; set; }
        public int DeptId { get; set; }
        public long UserId { get; set; }
        /// <summary>
        /// 回复人姓名（user_name）
        /// </summary>
        public string PostUser { get; set; }
        public string UserIp { get; set; }
        /// <summary>
        /// 所回复的回复编号（reply_to）
        /// </summary>
        public long CommIdReply { get; set; }
        /// <summary>
        /// 文章与回复人的链："文章编号,用户编号," 接上一条回复的链
        /// </summary>
        public string PostIdTree { get; set; }
    }
}

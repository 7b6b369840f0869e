namespace ZalvaDex.Models
{
    /// <summary>
    /// 文章（表 org_cms_post；视图 OFFICE_CMS_POST）：管理页只改其最后更新时间
    /// </summary>
    public class CmsPost
    {
        /// <summary>
        /// 文章编号（post_id）
        /// </summary>
        public long ListId { get; set; }
        /// <summary>
        /// 最后更新时间（修改或回复；last_modify_time）
        /// </summary>
        public DateTime? LastTime { get; set; }
    }
}

/*
 * Plain entity for one announcement row; MyDbContext maps each property to a lower-case
 * underscored column, so BeginDate is read from begin_date.
 */
namespace ZalvaDex.Models
{
    /// <summary>
    /// 公告（表 org_announcement；视图 OFFICE_ANNOUNCEMENT）；用户编号为 org_user.id
    /// </summary>
    public class OfficeAnnouncement
    {
        /// <summary>
        /// Configured as the key in MyDbContext, which leaves EF Core's default value generation
        /// for this numeric key.
        /// </summary>
        public long AnnouncementId { get; set; }
        /// <summary>
        /// 发布人
        /// </summary>
        public long UserId { get; set; }
        public string Subject { get; set; }
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
        public string AnnouncementContent { get; set; }
        public string AnnouncementRichtext { get; set; }
        /// <summary>
        /// 1 为重要公告
        /// </summary>
        public int IsComPriv { get; set; }
        public string Attachment { get; set; }
        public DateTime SendTime { get; set; }
        /// <summary>
        /// Both update fields are nullable, unlike SendTime, so a row may carry no update time or
        /// updater.
        /// </summary>
        public DateTime? LastUpdateTime { get; set; }
        public long? UpdateUserId { get; set; }
    }
}

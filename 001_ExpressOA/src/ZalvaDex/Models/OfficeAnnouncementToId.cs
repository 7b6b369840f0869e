using System.ComponentModel.DataAnnotations.Schema;

namespace ZalvaDex.Models
{
    /// <summary>
    /// 公告的阅读范围（表 org_announcement_to；视图 OFFICE_ANNOUNCEMENT_TO_ID），每条公告一行
    /// </summary>
    public class OfficeAnnouncementToId
    {
        public long AnnouncementId { get; set; }
        /// <summary>
        /// 部门编号，逗号分隔；"ALLDEPT_PRIV" 为全部部门
        /// </summary>
        public string ToId { get; set; }
        /// <summary>
        /// 人员编号，逗号分隔；"ALL_USER" 为全体人员
        /// </summary>
        public string ToUser { get; set; }
        /// <summary>
        /// 角色编号，逗号分隔
        /// </summary>
        public string PrivOtherId { get; set; }
        /// <summary>
        /// 所选部门（全部部门时为空）
        /// </summary>
        [NotMapped]
        public string DeptId => ToId == "ALLDEPT_PRIV" ? null : ToId;
        /// <summary>
        /// 所选人员（全体人员时为空）
        /// </summary>
        [NotMapped]
        public string UserId => ToUser == "ALL_USER" ? null : ToUser;
    }
}

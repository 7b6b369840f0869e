/*
 * Loads one recipient's receipt row from org_email_receipt, either by its own id or as the
 * lowest-id receipt of a given mail. Both paths share Load, which copies the first row into plain
 * properties.
 */
using Microsoft.Data.SqlClient;

namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// 收件记录（表 org_email_receipt）：每位收件人一行，即收件人的收件箱
    /// </summary>
    public class EmailReceiveData
    {
        public long Id { get; set; }
        public long ParentId { get; set; }
        public long ToUserid { get; set; }
        /// <summary>
        /// "0" means unread, matching the unread count in EmailService.
        /// </summary>
        public string ReadFlag { get; set; } = "0";
        /// <summary>
        /// "0" means not deleted; EmailService.DeleteUserEmail sets "1".
        /// </summary>
        public string DeleteFlag { get; set; } = "0";
        public int IsAllowForward { get; set; }

        /// <summary>
        /// 按收件记录编号读取；没有时 Id 为 0
        /// </summary>
        public void Get(long id)
        {
            Load(EmailService.Query("SELECT * FROM org_email_receipt WHERE id = @id", new SqlParameter("@id", id)));
        }

        /// <summary>
        /// 读取邮件的第一条收件记录；没有时 Id 为 0
        /// </summary>
        public void GetByEmailId(long emailId)
        {
            // ORDER BY id LIMIT 1 picks the receipt with the lowest id when a mail has several
            // recipients.
            Load(EmailService.Query("SELECT * FROM org_email_receipt WHERE parent_id = @id ORDER BY id LIMIT 1", new SqlParameter("@id", emailId)));
        }

        private void Load(DataTable dtb)
        {
            // Reset so that no row leaves Id at 0; the other properties keep their previous
            // values.
            Id = 0;
            if (dtb.Rows.Count == 0)
                return;
            DataRow row = dtb.Rows[0];
            Id = Convert.ToInt64(row["id"]);
            ParentId = Convert.ToInt64(row["parent_id"]);
            ToUserid = Convert.ToInt64(row["to_userid"]);
            ReadFlag = row["read_flag"].ToString();
            DeleteFlag = row["delete_flag"].ToString();
            IsAllowForward = Convert.ToInt32(row["is_allow_forward"]);
        }
    }
}

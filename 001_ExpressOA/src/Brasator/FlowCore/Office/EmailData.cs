/*
 * Holds one internal mail and loads it from org_email by id. Recipient names and the receiver text
 * fall back to the user table when the stored columns are empty. GetTotal counts the rows returned
 * by a supplied query.
 */
using Microsoft.Data.SqlClient;

namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// 邮件（表 org_email）：Uid 为发件人编号，ToId 为收件人编号列表，Attachment 为附件编号
    /// </summary>
    public class EmailData
    {
        public long Id { get; set; }
        public long Uid { get; set; }
        /// <summary>
        /// 发件人编号；保存为 0 表示发件人即 Uid，读出时为发件人编号
        /// </summary>
        public int FromId { get; set; }
        /// <summary>
        /// Passed to SystemUser.GetUsers to resolve the recipients, both here and in
        /// EmailService.Insert.
        /// </summary>
        public string ToId { get; set; } = "";
        /// <summary>
        /// Defaults to 1 when not set.
        /// </summary>
        public int ToTypes { get; set; } = 1;
        /// <summary>
        /// 收件人姓名（逗号分隔）
        /// </summary>
        public string ToName { get; set; } = "";
        /// <summary>
        /// 收件人（姓名 &lt;帐号&gt;，逗号分隔）
        /// </summary>
        public string Receiver { get; set; } = "";
        public string Title { get; set; } = "";
        public string Content { get; set; } = "";
        public string Attachment { get; set; } = "";
        public int IsAstrict { get; set; }
        /// <summary>
        /// 1 keeps the mail in the sender's outbox; EmailService.DeleteUserEmail sets it to 0.
        /// </summary>
        public int Status { get; set; } = 1;
        public DateTime CreateTime { get; set; }
        public DateTime UpdateTime { get; set; }
        public DateTime SendTime { get; set; }
        /// <summary>
        /// 签名值的密钥（MyCookie.DecryptNumber）
        /// </summary>
        public int Crystal { get; set; }

        /// <summary>
        /// 读取邮件；没有时 Id 为 0
        /// </summary>
        public void Get(long id)
        {
            // Reset first so a missing row leaves Id at 0; the other properties keep any earlier
            // values.
            Id = 0;
            DataTable dtb = EmailService.Query("SELECT * FROM org_email WHERE id = @id", new SqlParameter("@id", id));
            if (dtb.Rows.Count == 0)
                return;
            DataRow row = dtb.Rows[0];
            Id = Convert.ToInt64(row["id"]);
            Uid = Convert.ToInt64(row["uid"]);
            // A stored from_id of 0 or less is replaced by Uid, so from_id 0 with uid 15 gives
            // FromId 15.
            FromId = Convert.ToInt32(row["from_id"]) > 0 ? Convert.ToInt32(row["from_id"]) : (int)Uid;
            ToId = row["to_id"].ToString();
            ToTypes = Convert.ToInt32(row["to_types"]);
            Title = row["title"].ToString();
            Content = row["content"].ToString();
            Attachment = row["attachment"].ToString();
            IsAstrict = Convert.ToInt32(row["is_astrict"]);
            Status = Convert.ToInt32(row["status"]);
            CreateTime = Convert.ToDateTime(row["create_time"]);
            UpdateTime = Convert.ToDateTime(row["update_time"]);
            SendTime = Convert.ToDateTime(row["send_time"]);
            Crystal = Convert.ToInt32(row["crystal"]);
            // The user lookup runs even when both text columns are filled, since both fallbacks
            // share it.
            DataTable dtbUsers = ExpressOA.Common.SystemUser.GetUsers(ToId);
            // A NULL column arrives as DBNull, not a string, so it also takes the fallback; users
            // Ann and Bo give "Ann,Bo".
            ToName = row["to_name"] is string toName && toName != "" ? toName : string.Join(",", dtbUsers.Rows.Cast<DataRow>().Select(user => user["user_name"]));
            // The fallback joins "name <account>" entries with commas, for example "Ann <ann>,Bo
            // <bo>".
            Receiver = row["receiver"] is string receiver && receiver != "" ? receiver : string.Join(",", dtbUsers.Rows.Cast<DataRow>().Select(user => user["user_name"] + " <" + user["user_id"] + ">"));
        }

        /// <summary>
        /// 查询语句的记录数（queryKey 为页面的查询条件，不参与计数）
        /// </summary>
        public int GetTotal(long userId, string queryKey, string sql)
        {
            // userId and queryKey are not used. The supplied SQL is wrapped as a subquery and its
            // rows are counted.
            return Convert.ToInt32(EmailService.Scalar("SELECT count(*) FROM (" + sql + ") query_total"));
        }
    }
}

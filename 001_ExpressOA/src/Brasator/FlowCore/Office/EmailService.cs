/*
 * Stores and lists internal mail. Send copies uploaded temp files into the sender's staging
 * folder. Insert writes the mail row, turns the listed staging files into one attachment group and
 * adds one receipt per recipient. Inbox and outbox pages read these rows back. Deletion only sets
 * flags, and DeleteIllegalEmail later removes mails that no one keeps, along with their files. The
 * user for GetInbox and GetOutbox comes from the last GetTotal* call on the same instance,
 * otherwise from the signed-in user, so a count call must come before paging for another user.
 */
using ExpressOA.Common;
using FlowCore;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Data.SqlClient;
using SqlParameter = Microsoft.Data.SqlClient.SqlParameter;

namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// 内部邮件：发信写入邮件表 org_email 与每位收件人的收件记录 org_email_receipt，附件记入附件表 org_attachment
    /// （文件在 SystemConfig.AttachmentPath/attachment_email/发件人编号/file/附件编号/ 下）
    /// </summary>
    public class EmailService
    {
        /// <summary>
        /// Set by each GetTotal* call and read through UserId; 0 means not set.
        /// </summary>
        private long lngUserId;

        /// <summary>
        /// 每页邮件数
        /// </summary>
        public int PageSize { get; set; } = 20;

        /// <summary>
        /// Returns only the first table of the result; every query in this class passes its values
        /// as parameters.
        /// </summary>
        internal static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return Brasator.FlowCore.Data.SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        internal static object Scalar(string sql, params SqlParameter[] parameters)
        {
            return Brasator.FlowCore.Data.SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// 当前用户：先前统计时给出的用户，否则为登录用户
        /// </summary>
        private long UserId
        {
            get
            {
                // Once a GetTotal* call has set lngUserId, it wins over the signed-in user for all
                // later page calls on this instance.
                return lngUserId > 0 ? lngUserId : MyCookie.DecryptNumber(MyAuth.GetSignature("UserId"), 0);
            }
        }

        private static SqlParameter Param(string name, object value)
        {
            // 时间不带时区（timestamp）
            if (value is DateTime)
                return new SqlParameter(name, SqlDbType.DateTime2) { Value = value };
            // null becomes DBNull.Value so the parameter is sent as SQL NULL.
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// 收件箱邮件数
        /// </summary>
        public long GetTotalInbox(long userId)
        {
            lngUserId = userId;
            // delete_flag '0' counts only receipts the recipient has not deleted.
            return Convert.ToInt64(Scalar("SELECT count(*) FROM org_email_receipt WHERE to_userid = @uid AND delete_flag = '0'", Param("@uid", userId)));
        }

        /// <summary>
        /// 收件箱未读邮件数
        /// </summary>
        public long GetTotalNewMail(long userId)
        {
            lngUserId = userId;
            return Convert.ToInt64(Scalar("SELECT count(*) FROM org_email_receipt WHERE to_userid = @uid AND delete_flag = '0' AND read_flag = '0'", Param("@uid", userId)));
        }

        /// <summary>
        /// 收件箱一页：Id 为收件记录编号，EmailId 为邮件编号，FromId 为发件人编号
        /// </summary>
        public DataTable GetInbox(int page)
        {
            // A page below 1 is treated as 1, so with PageSize 20, page 3 gives OFFSET 40. Uid and
            // FromId both come from e.uid. Ties on send_time are ordered by receipt id, which
            // keeps paging stable.
            return Query("SELECT r.id AS \"Id\", e.id AS \"EmailId\", e.uid AS \"Uid\", e.uid AS \"FromId\", u.user_name AS \"FromName\", e.to_id AS \"ToId\"," +
                " e.title AS \"Title\", e.attachment AS \"Attachment\", e.send_time AS \"SendTime\", r.read_flag AS \"ReadFlag\", r.is_allow_forward AS \"IsAllowForward\"" +
                " FROM org_email_receipt r JOIN org_email e ON e.id = r.parent_id LEFT JOIN org_user u ON u.id = e.uid" +
                " WHERE r.to_userid = @uid AND r.delete_flag = '0' ORDER BY e.send_time DESC, r.id DESC LIMIT @size OFFSET @offset",
                Param("@uid", UserId), Param("@size", PageSize), Param("@offset", (long)(Math.Max(page, 1) - 1) * PageSize));
        }

        /// <summary>
        /// 发件箱邮件数
        /// </summary>
        public long GetTotalOutbox(long userId)
        {
            lngUserId = userId;
            return Convert.ToInt64(Scalar("SELECT count(*) FROM org_email WHERE uid = @uid AND status = 1", Param("@uid", userId)));
        }

        /// <summary>
        /// 发件箱一页：ToName 为收件人姓名，ReadCount 为已读的收件人数
        /// </summary>
        public DataTable GetOutbox(int page)
        {
            // ToName lists the users who actually have receipts, in receipt id order. ReadCount
            // counts receipts whose read_flag is not '0'.
            return Query("SELECT e.id AS \"Id\", e.id AS \"EmailId\", e.uid AS \"Uid\", e.to_id AS \"ToId\"," +
                " (SELECT string_agg(u.user_name, ',' ORDER BY r.id) FROM org_email_receipt r JOIN org_user u ON u.id = r.to_userid WHERE r.parent_id = e.id) AS \"ToName\"," +
                " e.title AS \"Title\", e.attachment AS \"Attachment\", e.send_time AS \"SendTime\"," +
                " (SELECT count(*) FROM org_email_receipt r WHERE r.parent_id = e.id AND r.read_flag <> '0') AS \"ReadCount\"" +
                " FROM org_email e WHERE e.uid = @uid AND e.status = 1 ORDER BY e.send_time DESC, e.id DESC LIMIT @size OFFSET @offset",
                Param("@uid", UserId), Param("@size", PageSize), Param("@offset", (long)(Math.Max(page, 1) - 1) * PageSize));
        }

        /// <summary>
        /// 发信：写入邮件、附件与每位收件人的收件记录，返回收件人数；没有有效的收件人时不发送，返回 0
        /// </summary>
        public int Insert(EmailData data)
        {
            // Recipients are resolved before anything is written, so an empty or unknown ToId ends
            // here.
            DataTable dtbUsers = SystemUser.GetUsers(data.ToId);
            if (dtbUsers.Rows.Count == 0)
            {
                // 不发送：为这封信暂存在发件人附件目录中的文件一并删除，不留给下一封
                foreach (string strName in FileNames(data.Attachment).Where(strName => File.Exists(StagingDir(data.Uid) + "/" + strName)))
                    File.Delete(StagingDir(data.Uid) + "/" + strName);
                // Nothing was written to the database, and the staged files named in Attachment
                // have been deleted.
                return 0;
            }
            // One timestamp serves as the send time, and also as the create and update time when
            // those are still DateTime.MinValue.
            data.SendTime = DateTime.Now;
            // RETURNING id hands back the new mail's id through Scalar. The attachment column is
            // set afterwards because the group id does not exist yet.
            data.Id = Convert.ToInt64(Scalar("INSERT INTO org_email (uid, from_id, to_id, to_types, to_name, receiver, title, content, is_astrict, status, crystal, create_time, update_time, send_time)" +
                " VALUES (@uid, @from_id, @to_id, @to_types, @to_name, @receiver, @title, @content, @is_astrict, @status, @crystal, @create_time, @update_time, @send_time) RETURNING id",
                Param("@uid", data.Uid), Param("@from_id", data.FromId), Param("@to_id", data.ToId ?? ""), Param("@to_types", data.ToTypes),
                Param("@to_name", data.ToName), Param("@receiver", data.Receiver), Param("@title", data.Title ?? ""), Param("@content", data.Content ?? ""),
                Param("@is_astrict", data.IsAstrict), Param("@status", data.Status), Param("@crystal", data.Crystal),
                Param("@create_time", data.CreateTime == DateTime.MinValue ? data.SendTime : data.CreateTime),
                Param("@update_time", data.UpdateTime == DateTime.MinValue ? data.SendTime : data.UpdateTime), Param("@send_time", data.SendTime)));

            // Files are moved only after the mail row exists. Attachment is replaced by the new
            // group id, or by "" when none of the listed files was found, so the caller's object
            // ends up holding the id rather than file names.
            data.Attachment = SaveAttachments(data.Uid, data.Attachment);
            // When no file was stored, no update is run.
            if (data.Attachment != "")
                Scalar("UPDATE org_email SET attachment = @attachment WHERE id = @id", Param("@attachment", data.Attachment), Param("@id", data.Id));

            // One receipt per resolved user; read and delete flags are not given here.
            foreach (DataRow user in dtbUsers.Rows)
                Scalar("INSERT INTO org_email_receipt (parent_id, to_userid) VALUES (@parent_id, @to_userid)", Param("@parent_id", data.Id), Param("@to_userid", Convert.ToInt64(user["id"])));
            // The count is of resolved users, not of entries in ToId.
            return dtbUsers.Rows.Count;
        }

        /// <summary>
        /// 发信：上传临时目录（OfficeStorage.GetTempPath，tempGuid 为临时编号）中的文件作为附件，返回收件人数
        /// </summary>
        public int Send(EmailData data, string tempGuid)
        {
            // tempGuid goes through MyIO.SafeFileName before the path is built, and an empty
            // result skips the copy.
            string strTempPath = OfficeStorage.GetTempPath(MyIO.SafeFileName(tempGuid ?? ""));
            if (!string.IsNullOrEmpty(MyIO.SafeFileName(tempGuid ?? "")) && Directory.Exists(strTempPath))
            {
                string strFileDir = SystemConfig.AttachmentPath + "/attachment_email/" + data.Uid + "/file";
                // Copies everything into the staging folder where SaveAttachments looks. The temp
                // folder's file names then replace any Attachment the caller set, and the temp
                // folder is removed.
                MyIO.CopyDir(strTempPath, strFileDir);
                data.Attachment = string.Join(",", Directory.GetFiles(strTempPath).Select(Path.GetFileName));
                Directory.Delete(strTempPath, true);
            }
            return Insert(data);
        }

        /// <summary>
        /// 发件人附件目录：发信前暂存附件文件之处
        /// </summary>
        private static string StagingDir(long uid)
        {
            // Same folder that Send copies into, so Insert finds the files there.
            return SystemConfig.AttachmentPath + "/attachment_email/" + uid + "/file";
        }

        /// <summary>
        /// 逗号分隔的附件文件名（去掉路径，不重复）
        /// </summary>
        private static IEnumerable<string> FileNames(string fileNames)
        {
            // Trimming and dropping empty entries turn " a.txt, ,b.txt,a.txt" into three names
            // after MyIO.SafeFileName; Distinct then keeps a single a.txt.
            return (fileNames ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(MyIO.SafeFileName).Distinct();
        }

        /// <summary>
        /// 把发件人附件目录（attachment_email/发件人编号/file）中列出的文件移入新的附件编号目录并记入附件表，返回附件编号
        /// </summary>
        private static string SaveAttachments(long uid, string fileNames)
        {
            string strFileDir = StagingDir(uid);
            // One group id is shared by all files of this mail; it names the subfolder and becomes
            // the attachment id stored on the mail.
            string strGroupId = Guid.NewGuid().ToString("N");
            // Uploader details are read once; if the user row is missing they are stored as NULL.
            DataTable dtbUser = Query("SELECT u.user_id, u.user_name, d.dept_name FROM org_user u LEFT JOIN org_department d ON d.dept_id = u.dept_id WHERE u.id = @id", Param("@id", uid));
            int intCount = 0;
            foreach (string strName in FileNames(fileNames))
            {
                string strSource = strFileDir + "/" + strName;
                // Names with no file in the staging folder are skipped without error.
                if (strName == "" || !File.Exists(strSource))
                    continue;
                // The group folder is created only once a file exists, so a mail with no found
                // files leaves no empty folder.
                Directory.CreateDirectory(strFileDir + "/" + strGroupId);
                string strTarget = strFileDir + "/" + strGroupId + "/" + strName;
                // An existing target is overwritten, and the staging copy is gone afterwards, so a
                // staged file goes to one mail only.
                File.Move(strSource, strTarget, true);
                // The content type is looked up from the extension, with application/octet-stream
                // for unknown ones.
                if (!new FileExtensionContentTypeProvider().TryGetContentType(strName, out string strContentType))
                    strContentType = "application/octet-stream";
                Scalar("INSERT INTO org_attachment (attachment_id, file_guid, attach_type, name, file_path, content_type, content_length, user_id, user_name, dept_name, add_ip)" +
                    " VALUES (@attachment_id, @file_guid, 'email', @name, @file_path, @content_type, @content_length, @user_id, @user_name, @dept_name, @add_ip)",
                    Param("@attachment_id", strGroupId), Param("@file_guid", Guid.NewGuid().ToString("N")), Param("@name", strName), Param("@file_path", strTarget),
                    Param("@content_type", strContentType), Param("@content_length", new FileInfo(strTarget).Length),
                    Param("@user_id", dtbUser.Rows.Count > 0 ? dtbUser.Rows[0]["user_id"] : null), Param("@user_name", dtbUser.Rows.Count > 0 ? dtbUser.Rows[0]["user_name"] : null),
                    Param("@dept_name", dtbUser.Rows.Count > 0 ? dtbUser.Rows[0]["dept_name"] : null), Param("@add_ip", MyHttpContext.Current?.Connection.RemoteIpAddress?.ToString()));
                intCount++;
            }
            // With no file moved, the group id is dropped and "" is returned.
            return intCount > 0 ? strGroupId : "";
        }

        /// <summary>
        /// 删除邮件：outbox 为发件人删除邮件（id 为邮件编号），其他为收件人删除收件记录（id 为收件记录编号）；返回删除的条数
        /// </summary>
        public int DeleteUserEmail(string boxType, long id)
        {
            // Deletion only sets a flag: status 0 for the sender, delete_flag '1' for a receipt.
            // The condition on the current flag makes a repeated call count 0.
            string sql = boxType == "outbox"
                ? "WITH d AS (UPDATE org_email SET status = 0, update_time = now() WHERE id = @id AND status = 1 RETURNING 1) SELECT count(*) FROM d"
                : "WITH d AS (UPDATE org_email_receipt SET delete_flag = '1' WHERE id = @id AND delete_flag = '0' RETURNING 1) SELECT count(*) FROM d";
            return Convert.ToInt32(Scalar(sql, Param("@id", id)));
        }

        /// <summary>
        /// 清除用户发出或收到的、已无人保留的邮件（发件人与全部收件人都已删除），连同其附件文件
        /// </summary>
        public void DeleteIllegalEmail(string userIdSignature)
        {
            long userId = MyCookie.DecryptNumber(userIdSignature, 0);
            // A mail is deleted only when the sender has set status 0, no receipt is still
            // undeleted, and the user is its sender or a recipient. This statement removes
            // org_email rows only.
            DataTable dtb = Query("DELETE FROM org_email e WHERE e.status = 0" +
                " AND NOT EXISTS (SELECT 1 FROM org_email_receipt r WHERE r.parent_id = e.id AND r.delete_flag = '0')" +
                " AND (e.uid = @uid OR EXISTS (SELECT 1 FROM org_email_receipt r WHERE r.parent_id = e.id AND r.to_userid = @uid)) RETURNING e.attachment", Param("@uid", userId));
            foreach (DataRow row in dtb.Rows)
            {
                // A mail without attachments needs no file work.
                if (row["attachment"].ToString() == "")
                    continue;
                // Attachment rows are flagged rather than removed, and each returned path is
                // deleted from disk if the file is still there.
                foreach (DataRow file in Query("UPDATE org_attachment SET delete_flag = true WHERE attachment_id = @attachment_id AND attach_type = 'email' RETURNING file_path",
                    Param("@attachment_id", row["attachment"].ToString())).Rows)
                {
                    if (File.Exists(file["file_path"].ToString()))
                        File.Delete(file["file_path"].ToString());
                }
            }
        }

        /// <summary>
        /// 附件编号下的文件：id, name, content_length
        /// </summary>
        public DataTable GetAttachments(string attachmentId)
        {
            // A null or empty id returns an empty table with no columns, without querying.
            if (string.IsNullOrEmpty(attachmentId))
                return new DataTable();
            return Query("SELECT id, name, content_length FROM org_attachment WHERE attachment_id = @attachment_id AND NOT delete_flag ORDER BY id", Param("@attachment_id", attachmentId));
        }

        /// <summary>
        /// 附件表的一个文件：id, attachment_id, name, file_path, content_type；没有时为 null
        /// </summary>
        public DataRow GetAttachmentFile(long id)
        {
            // Flagged rows are excluded, so files cleared by DeleteIllegalEmail are no longer
            // found.
            DataTable dtb = Query("SELECT id, attachment_id, attach_type, name, file_path, content_type FROM org_attachment WHERE id = @id AND NOT delete_flag", Param("@id", id));
            return dtb.Rows.Count > 0 ? dtb.Rows[0] : null;
        }

        /// <summary>
        /// 用户是否是邮件的发件人或收件人
        /// </summary>
        public bool IsParty(long emailId, long userId)
        {
            // Being the sender or any recipient counts, whatever the delete flags are.
            return Convert.ToInt64(Scalar("SELECT count(*) FROM org_email e WHERE e.id = @id AND (e.uid = @uid OR EXISTS (SELECT 1 FROM org_email_receipt r WHERE r.parent_id = e.id AND r.to_userid = @uid))",
                Param("@id", emailId), Param("@uid", userId))) > 0;
        }

        /// <summary>
        /// 用户能否读取附件：邮件的附件只有发件人与收件人能读取，其他附件登录用户都能读取
        /// </summary>
        public bool CanReadAttachment(string attachmentId, long userId)
        {
            // attachment <> '' stops an empty id from matching mails that have no attachments. An
            // id used by no mail is readable by any user; otherwise the user must be a party to at
            // least one mail carrying it.
            DataTable dtb = Query("SELECT id FROM org_email WHERE attachment = @attachment_id AND attachment <> ''", Param("@attachment_id", attachmentId ?? ""));
            return dtb.Rows.Count == 0 || dtb.Rows.Cast<DataRow>().Any(row => IsParty(Convert.ToInt64(row["id"]), userId));
        }

        /// <summary>
        /// 用户的邮箱容量（MB，0 为不限）
        /// </summary>
        public long GetCapacity(long userId)
        {
            // max over the user's row, wrapped in coalesce, turns a missing user into 0, which
            // means unlimited.
            return Convert.ToInt64(Scalar("SELECT coalesce(max(email_capacity), 0) FROM org_user WHERE id = @id", Param("@id", userId)));
        }

        /// <summary>
        /// 用户邮件附件的已用容量（字节）：发出且未删除的邮件的附件
        /// </summary>
        public long GetUsedStorage(long userId)
        {
            // Only attachments of the user's sent mails still in the outbox count; received mail
            // uses none of this total.
            return Convert.ToInt64(Scalar("SELECT coalesce(sum(a.content_length), 0) FROM org_attachment a JOIN org_email e ON e.attachment = a.attachment_id" +
                " WHERE e.uid = @uid AND e.status = 1 AND NOT a.delete_flag", Param("@uid", userId)));
        }
    }
}

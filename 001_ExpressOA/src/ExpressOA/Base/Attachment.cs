/*
 * Shows stored attachments as download links and moves uploaded files into permanent attachment
 * folders, each file recorded as a row through OfficeFilesDao. Showing files also records the
 * attachment id for the current user in OfficeFileAccessId. Uploads arrive under a temporary id.
 * MoveAttachment moves the current uploader's temporary files into the target attachment folder
 * and reports what it moved. Clear can remove those moved files again, and clear deletes whatever
 * remains under the temporary id. Files already saved elsewhere are described by
 * GetAttachmentSaveString and brought in later by AddSavedFiles, from the web directory or from
 * cloud storage.
 */
using System.Globalization;
using System.Net;
using System.Security.Claims;
using System.Text;
using Brasator.FlowCore.Data;
using Brasator.FlowCore.Office;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Data.SqlClient;

namespace ExpressOA.Base
{
    /// <summary>
    /// 附件显示（表 org_attachment，经 OfficeFilesDao）：每个文件一个下载链接 /office/attach/download?guid=，当前用户随之可打开；
    /// 附件的转储：临时上传（/office/attach/uploader?id=临时编号）与网站目录下保存的文件移入附件存储目录
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// 附件编码下的文件（列 file_guid, name）；没有时为空表
        /// </summary>
        private static DataRow[] Files(string attachmentId)
        {
            // A blank id returns no files without touching the database.
            if (string.IsNullOrWhiteSpace(attachmentId))
            {
                return Array.Empty<DataRow>();
            }
            DataTable dtbFiles = OfficeFilesDao.SelectByAttachmentId(attachmentId);
            // 显示过的附件，当前用户即可打开
            OfficeFileAccessId.Add(ExpressOA.Code.Context.HttpContext?.User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value, attachmentId);
            // A null table from the DAO is treated the same as no files.
            return dtbFiles == null ? Array.Empty<DataRow>() : dtbFiles.Select();
        }

        private static string Link(DataRow drFile, string strCss)
        {
            // The class and file name are HTML-encoded and the guid is URL-encoded, so stored text
            // cannot break the markup.
            return "<a" + (string.IsNullOrEmpty(strCss) ? "" : " class=\"" + WebUtility.HtmlEncode(strCss) + "\"") +
                " href=\"/office/attach/download?guid=" + WebUtility.UrlEncode(Convert.ToString(drFile["file_guid"])) + "\">" +
                WebUtility.HtmlEncode(Convert.ToString(drFile["name"])) + "</a>";
        }

        /// <summary>
        /// 只显示文件名（每个一链接，以空格分隔）
        /// </summary>
        public static string DisplayNameOnly(string attachmentId)
        {
            return string.Join(" ", Files(attachmentId).Select(drFile => Link(drFile, "")));
        }

        /// <summary>
        /// 附件图标加文件名；strCss 为链接的样式类
        /// </summary>
        public static string DisplayIconNameOnly(string attachmentId, string strCss)
        {
            StringBuilder sbFiles = new StringBuilder();
            foreach (DataRow drFile in Files(attachmentId))
            {
                // Each file gets a paperclip icon before its link. The TrimEnd below drops the
                // space after the last one, and no files give "".
                sbFiles.Append("<span class=\"bx bx-paperclip\"></span>").Append(Link(drFile, strCss)).Append(' ');
            }
            return sbFiles.ToString().TrimEnd();
        }

        /// <summary>
        /// 用户（org_user.id）的登录帐号、姓名与部门名称；没有时为 null
        /// </summary>
        private static DataRow GetUser(long userId)
        {
            DataTable dtbUser = SqlHelper.ExecuteDataset(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT u.user_id, u.user_name, d.dept_name FROM org_user u LEFT JOIN org_department d ON d.dept_id = u.dept_id WHERE u.id = @id",
                new SqlParameter("@id", userId)).Tables[0];
            // Returns null when no org_user row has this id.
            return dtbUser.Rows.Count > 0 ? dtbUser.Rows[0] : null;
        }

        /// <summary>
        /// 把用户在临时编号下上传的文件移入附件编号 attachment（为空时附件编号即临时编号）下：每个文件一行 org_attachment
        /// （类型为 module 的第一段），listAttachment 每个文件一项（文件名, 附件编号）；size 为移入的总字节数
        /// </summary>
        public void MoveAttachment(string module, string tempGuid, string attachment, long userId, List<SelectListItem> listAttachment, out string error, out string size)
        {
            error = null;
            // Preset results: when the method returns early, error stays null and size stays "0".
            size = "0";
            string strTempGuid = tempGuid ?? "";
            DataRow drUser = GetUser(userId);
            // An invalid temporary id or an unknown user ends the method quietly, with no error
            // text.
            if (!OfficeStorage.ValidateTempId(strTempGuid) || drUser == null)
            {
                return;
            }
            // Only temporary rows uploaded by this user's login account are taken. Single quotes
            // are doubled because the value goes into a DataTable filter expression.
            DataRow[] drTemps = OfficeFilesDao.SelectByAttachmentId(strTempGuid).Select("attach_type = 'temp' AND user_id = '" + Convert.ToString(drUser["user_id"]).Replace("'", "''") + "'");
            if (drTemps.Length == 0)
            {
                return;
            }
            // Without a target id, the files stay under the temporary id, which then becomes the
            // attachment id.
            string strAttachmentId = string.IsNullOrEmpty(attachment) ? strTempGuid : attachment;
            if (!OfficeStorage.ValidateTempId(strAttachmentId))
            {
                error = "附件编号无效!";
                return;
            }
            // A folder that exists for an id with no database rows is removed first, so stale
            // files do not mix with the new ones.
            if (!OfficeFilesDao.ExistsAttachmentId(strAttachmentId) && Directory.Exists(OfficeStorage.GetSavedPath(strAttachmentId)))
            {
                // 没有记录的旧文件（如重建数据库前同一案卷编号下的文件）
                Directory.Delete(OfficeStorage.GetSavedPath(strAttachmentId), true);
            }
            string strPath = Directory.CreateDirectory(OfficeStorage.GetSavedPath(strAttachmentId)).FullName;
            // This user's temporary rows are deleted before the moves. Each moved file gets a
            // fresh row below.
            SqlHelper.ExecuteNonQuery(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "DELETE FROM org_attachment WHERE attachment_id = @attachment_id AND attach_type = 'temp' AND user_id = @user_id",
                new SqlParameter("@attachment_id", strTempGuid), new SqlParameter("@user_id", Convert.ToString(drUser["user_id"])));
            long lngSize = 0;
            foreach (DataRow drTemp in drTemps)
            {
                string strSource = Path.Combine(OfficeStorage.GetTempPath(strTempGuid), Path.GetFileName(Convert.ToString(drTemp["name"])));
                // Rows whose file is no longer on disk are skipped and do not appear in
                // listAttachment or in size.
                if (!System.IO.File.Exists(strSource))
                {
                    continue;
                }
                // GetUniqueFileName picks the target name, so an existing file of the same name is
                // not overwritten.
                string strTarget = OfficeStorage.GetUniqueFileName(Path.Combine(strPath, Path.GetFileName(strSource)));
                System.IO.File.Move(strSource, strTarget);
                long lngLength = new FileInfo(strTarget).Length;
                OfficeFilesDao.Insert(new OfficeFilesData
                {
                    AttachmentId = strAttachmentId, AttachType = (module ?? "").Split('/')[0], Name = Path.GetFileName(strTarget),
                    UserId = Convert.ToString(drTemp["user_id"]), UserName = Convert.ToString(drTemp["user_name"]), DeptName = Convert.ToString(drTemp["dept_name"]),
                    AddTime = DateTime.Now, AddIp = Convert.ToString(drTemp["add_ip"]), ContentType = Convert.ToString(drTemp["content_type"]), ContentLength = lngLength
                });
                listAttachment.Add(new SelectListItem(Path.GetFileName(strTarget), strAttachmentId));
                lngSize += lngLength;
            }
            // size is the byte total as invariant text: files of 1000 and 2500 bytes give "3500".
            size = lngSize.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 附件编号可否用于用户（登录帐号）的新记录：合乎编号规则，其下没有别人的文件
        /// </summary>
        internal static bool IsFreeFor(string attachmentId, string loginId)
        {
            // An id is free when it passes the id rule and has no live, non-temporary file owned
            // by another account. IS DISTINCT FROM also counts rows with a NULL user_id as someone
            // else's. A null loginId is compared as "".
            return OfficeStorage.ValidateTempId(attachmentId) && Convert.ToInt64(SqlHelper.ExecuteScalar(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT count(*) FROM org_attachment WHERE attachment_id = @attachment_id AND attach_type <> 'temp' AND NOT delete_flag AND user_id IS DISTINCT FROM @user_id",
                new SqlParameter("@attachment_id", attachmentId), new SqlParameter("@user_id", loginId ?? ""))) == 0;
        }

        /// <summary>
        /// 撤销移入的文件（listAttachment 为 MoveAttachment 的结果：文件名, 附件编号）
        /// </summary>
        public void Clear(List<SelectListItem> listAttachment, string attachDir)
        {
            foreach (SelectListItem item in listAttachment)
            {
                // Each item holds the attachment id in Value and the file name in Text, as
                // MoveAttachment added them.
                OfficeStorage.ClearupSingleAttach(item.Value, item.Text);
            }
            // The list is emptied so that a second call removes nothing.
            listAttachment.Clear();
        }

        /// <summary>
        /// 清除当前登录用户在临时编号下余下的临时文件与其记录
        /// </summary>
        public void clear(string module, string tempGuid)
        {
            string strUserId = ExpressOA.Code.Context.HttpContext?.User.FindFirstValue(ClaimTypes.NameIdentifier) ?? "";
            // Runs only for a valid temporary id that OfficeTempId has registered to the current
            // user; otherwise it does nothing.
            if (!OfficeStorage.ValidateTempId(tempGuid) || !OfficeTempId.Contains(strUserId, tempGuid))
            {
                return;
            }
            if (Directory.Exists(OfficeStorage.GetTempPath(tempGuid)))
            {
                Directory.Delete(OfficeStorage.GetTempPath(tempGuid), true);
            }
            // Deletes every temporary row under this id, whichever user uploaded it, and then
            // drops the registration.
            SqlHelper.ExecuteNonQuery(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "DELETE FROM org_attachment WHERE attachment_id = @attachment_id AND attach_type = 'temp'", new SqlParameter("@attachment_id", tempGuid));
            OfficeTempId.Remove(strUserId, tempGuid);
        }

        /// <summary>
        /// 网站目录或对象存储中保存的附件（文件名, "路径;扩展名;日期"）与上传者，存为一个字符串（AddSavedFiles 读取）
        /// </summary>
        public static string GetAttachmentSaveString(IEnumerable<SelectListItem> attachments, long userId)
        {
            // Produces a JSON array of [name, "path;extension;date", uploader id] triples. For
            // example, one file gives [["a.pdf","/upload/a.pdf;.pdf;…","12"]].
            return System.Text.Json.JsonSerializer.Serialize(attachments.Select(item => new string[] { item.Text, item.Value, userId.ToString(CultureInfo.InvariantCulture) }));
        }

        /// <summary>
        /// 把 GetAttachmentSaveString 记下的文件取入附件编号 attachmentId 下（本地文件移入，对象存储中的取回一份），每个文件一行
        /// org_attachment；返回取入的文件数
        /// </summary>
        internal static int AddSavedFiles(string attachmentId, string attachType, string storage, string saveString)
        {
            string[][] items = System.Text.Json.JsonSerializer.Deserialize<string[][]>(saveString);
            Sys.SysData sysData = Sys.GetSys();
            string strPath = Directory.CreateDirectory(OfficeStorage.GetSavedPath(attachmentId)).FullName;
            int intCount = 0;
            foreach (string[] item in items)
            {
                // Only the part of the value before the first ';' is used, as the local path or
                // the object key.
                string strSaved = item[1].Split(';')[0];
                string strTarget = OfficeStorage.GetUniqueFileName(Path.Combine(strPath, Path.GetFileName(item[0])));
                switch (storage)
                {
                    case Sys.AWSS3_STORAGE:
                        // For cloud storage the object is downloaded to the target path; the
                        // stored copy is not removed.
                        File.AmazonS3Download(sysData.ActiveAWSS3Storage.Bucketname, strSaved, strTarget);
                        break;
                    case Sys.AZURE_STORAGE:
                        File.AzureStorageDownload(sysData.ActiveAzureStorage.Containername.Trim(), strSaved, strTarget);
                        break;
                    default:
                        string strSource = Path.GetFullPath(Path.Combine(sysData.WebRootPath, strSaved.TrimStart('/', '\\')));
                        // The source path is resolved under the web root and must lie inside the
                        // configured attachment directory there and exist. Otherwise the entry is
                        // skipped, is not counted and gets no row.
                        if (!strSource.StartsWith(Path.GetFullPath(Path.Combine(sysData.WebRootPath, sysData.fattachdir)), StringComparison.Ordinal) || !System.IO.File.Exists(strSource))
                        {
                            continue;
                        }
                        System.IO.File.Move(strSource, strTarget);
                        break;
                }
                // The uploader comes from the third element. When no user has that id the name
                // fields stay null, but the row is still written.
                DataRow drUser = GetUser(long.Parse(item[2], CultureInfo.InvariantCulture));
                OfficeFilesDao.Insert(new OfficeFilesData
                {
                    AttachmentId = attachmentId, AttachType = attachType, Name = Path.GetFileName(strTarget), UserId = Convert.ToString(drUser?["user_id"]),
                    UserName = Convert.ToString(drUser?["user_name"]), DeptName = Convert.ToString(drUser?["dept_name"]), AddTime = DateTime.Now,
                    AddIp = ExpressOA.Code.Context.HttpContext is HttpContext httpContext ? new HostConfig(httpContext).IpAddress : null,
                    ContentType = CommonBuilder.GetFileContentType(Path.GetExtension(strTarget)), ContentLength = new FileInfo(strTarget).Length
                });
                intCount++;
            }
            return intCount;
        }

        /// <summary>
        /// 附件列表（每个文件一个下载链接），同时允许当前登录用户打开这些文件
        /// </summary>
        public static string Display(string attachmentId)
        {
            string strUserId = ExpressOA.Code.Context.HttpContext?.User.FindFirstValue(ClaimTypes.NameIdentifier) ?? "";
            // Without a signed-in user, "" is passed as the user id. The current UI culture is
            // also passed to OfficeStorage.Display.
            return OfficeStorage.Display(strUserId, attachmentId, CultureInfo.CurrentUICulture.Name);
        }
    }
}

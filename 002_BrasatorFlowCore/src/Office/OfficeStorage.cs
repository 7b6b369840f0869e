/*
 * Maps attachment ids to folders and files under a configured storage root, renders HTML lists of
 * an attachment's files, and moves, copies and deletes those files. Each attachment id names one
 * folder under OfficeFilesPath, and temporary uploads live under its temp subfolder. File rows
 * come from OfficeFilesDao, and GetFilePath uses a row's stored relative path when it has one and
 * falls back to that folder layout otherwise. Display registers the attachment id with
 * OfficeFileAccessId for the user, and new temporary upload ids are registered with OfficeTempId.
 * Caller-supplied names pass through Path.GetFileName before they are joined to a path.
 */
using System.Reflection.Emit;
using System.Text.Json;
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using FlowCore;
namespace Brasator.FlowCore.Office
{
    public class OfficeStorage
    {
        /// <summary>
        /// 附件存储目录：设置 Storage:OfficeFilesPath，缺省为工作目录下的 office_files
        /// </summary>
        public static string OfficeFilesPath
        {
            get
            {
                // When Configuration is null the null-conditional yields null and the default
                // folder is used.
                string path = DbConfig.Configuration?["Storage:OfficeFilesPath"];
                // GetFullPath resolves a relative setting against the current directory, and the
                // default also sits under it, so the result depends on the process's working
                // directory.
                return Path.GetFullPath(string.IsNullOrWhiteSpace(path) ? Path.Combine(Directory.GetCurrentDirectory(), "office_files") : path);
            }
        }
        /// <summary>
        /// 文件已存在时在文件名后加 (1)、(2)……
        /// </summary>
        public static string GetUniqueFileName(string fullPath)
        {
            // Example: with a.txt and a(1).txt present, "dir/a.txt" is tested, then
            // "dir/a(1).txt", and "dir/a(2).txt" is returned. Each numbered name is built from the
            // original base name, so suffixes never stack.
            string dir = Path.GetDirectoryName(fullPath), name = Path.GetFileNameWithoutExtension(fullPath), ext = Path.GetExtension(fullPath);
            for (int i = 1; File.Exists(fullPath); i++)
                fullPath = Path.Combine(dir, name + "(" + i + ")" + ext);
            return fullPath;
        }
        /// <summary>
        /// 附件列表（下载链接），同时允许该用户打开这些文件
        /// </summary>
        public static string Display(string userId, string attachmentId, string currentCulture, bool isMobile = false)
        {
            // Renders the plain list without thumbnails through the private Display.
            return Display(userId, attachmentId, false);
        }
        /// <summary>
        /// 附件列表，图片另带缩略图（点击看原图）
        /// </summary>
        public static string DisplayWithImagePreview(string userId, string attachmentId, string currentCulture)
        {
            return Display(userId, attachmentId, true);
        }
        private static string Display(string userId, string attachmentId, bool isImagePreview)
        {
            // Returns an empty string both for an empty id and for an id with no file rows. Access
            // is registered only after rows are found, so an id with no files is never added for
            // the user.
            if (string.IsNullOrEmpty(attachmentId))
                return string.Empty;
            DataTable dtb = OfficeFilesDao.SelectByAttachmentId(attachmentId);
            if (dtb.Rows.Count == 0)
                return string.Empty;
            OfficeFileAccessId.Add(userId, attachmentId);
            StringBuilder sb = new StringBuilder();
            foreach (DataRow dr in dtb.Rows)
            {
                // The display name is HTML-encoded before it goes into the alt text and the link
                // text.
                string guid = Convert.ToString(dr["file_guid"]), name = WebUtility.HtmlEncode(Convert.ToString(dr["name"]));
                sb.Append("<div class=\"attachment\">");
                // Only rows whose content_type begins with "image/" get a thumbnail, and only in
                // preview mode. Every row still gets its download link and size.
                if (isImagePreview && Convert.ToString(dr["content_type"]).StartsWith("image/"))
                    sb.Append("<a href=\"/office/attach/images?id=" + guid + "\"><img src=\"/office/attach/thumbnail?guid=" + guid + "&amp;h=120&amp;w=160\" alt=\"" + name + "\" /></a> ");
                // Example: a content_length of 1536 shows as "(1.5 KB)".
                sb.Append("<a href=\"/office/attach/download?guid=" + guid + "\">" + name + "</a> (" + FormatSize(Convert.ToInt64(dr["content_length"])) + ")</div>");
            }
            return sb.ToString();
        }
        /// <summary>
        /// 附件编码的存储目录
        /// </summary>
        public static string GetSavedPath(string attachmentId)
        {
            // GetFileName keeps only the last segment, so an id such as "a/b" maps to folder b
            // directly under the root.
            return Path.Combine(OfficeFilesPath, Path.GetFileName(attachmentId));
        }
        /// <summary>
        /// 附件表 file_path：相对存储目录的路径（临时文件在 temp 目录下）
        /// </summary>
        internal static string GetRelativePath(string attachType, string attachmentId, string name)
        {
            // Example: attachType "temp", id "x1" and name "r.pdf" give "temp/x1/r.pdf", and any
            // other type gives "x1/r.pdf". Forward slashes are used on every platform.
            return (attachType == "temp" ? "temp/" : "") + Path.GetFileName(attachmentId) + "/" + Path.GetFileName(name);
        }
        /// <summary>
        /// 附件表一行对应的文件全路径
        /// </summary>
        public static string GetFilePath(DataRow dr)
        {
            string relativePath = dr["file_path"] as string;
            // Rows without file_path fall back to root/attachment_id/name. Otherwise the stored
            // path is resolved against the root.
            return string.IsNullOrEmpty(relativePath) ? Path.Combine(GetSavedPath(Convert.ToString(dr["attachment_id"])), Path.GetFileName(Convert.ToString(dr["name"])))
                : Path.GetFullPath(Path.Combine(OfficeFilesPath, relativePath));
        }
        public static string GenerateUniquePath(out string attachmentId)
        {
            do
            {
                // The id is the local time to the second followed by a random number from 100000
                // to 999998, because Next's upper bound is exclusive. The loop retries until
                // neither a folder nor a database row uses the id.
                attachmentId = DateTime.Now.ToString("yyyyMMddHHmmss") + Random.Shared.Next(100000, 999999);
            } while (Directory.Exists(GetSavedPath(attachmentId)) || OfficeFilesDao.ExistsAttachmentId(attachmentId));
            // The folder's absolute path is returned, while the id itself leaves through the out
            // parameter.
            return Directory.CreateDirectory(GetSavedPath(attachmentId)).FullName;
        }
        public static string GenerateUniqueTempPath()
        {
            // The temp folder is named by a new 32-character hex guid and is not registered with
            // OfficeTempId.
            return Directory.CreateDirectory(GetTempPath(Guid.NewGuid().ToString("N"))).FullName;
        }
        public static void GenerateUniqueTempId(string userId, ref string tempId)
        {
            // The incoming value is ignored and replaced by a new guid registered to the user. An
            // empty userId makes OfficeTempId.Add skip the registration.
            tempId = Guid.NewGuid().ToString("N");
            OfficeTempId.Add(userId, tempId);
        }
        public static void GenerateUniqueTempId(string userId, ref string tempId, ref string attachmentId)
        {
            GenerateUniqueTempId(userId, ref tempId);
            // An existing attachmentId is kept, so only a missing one gets a fresh folder.
            if (string.IsNullOrEmpty(attachmentId))
                GenerateUniquePath(out attachmentId);
        }
        public static bool ValidateTempId(string tempId)
        {
            // Example: "ab_12-x" passes, while "../x" or a 65-character string fails. Only
            // letters, digits, '-' and '_' are allowed, so an id can hold neither dots nor path
            // separators.
            return !string.IsNullOrEmpty(tempId) && tempId.Length <= 64 && tempId.All(c => char.IsAsciiLetterOrDigit(c) || c == '-' || c == '_');
        }
        public static void S3CompatibleUploadConfirmDone(string attachmentId, string attachType)
        {
            OfficeFilesDao.S3CompatibleUploadConfirmDone(attachmentId, attachType);
        }
        /// <summary>
        /// 临时上传目录（存储目录下的 temp）
        /// </summary>
        public static string GetTempPath(string tempId)
        {
            // A null tempId becomes "", which yields the temp folder itself.
            return Path.Combine(OfficeFilesPath, "temp", Path.GetFileName(tempId ?? ""));
        }
        /// <summary>
        /// 把目录下的文件移入目标目录（重名时改名），然后删除源目录
        /// </summary>
        public static void MoveFolder(string sourcePath, string destPath)
        {
            if (!Directory.Exists(sourcePath))
                return;
            // The source is deleted only after the copy completes, so an exception during the copy
            // leaves the source in place.
            CopyFolder(sourcePath, destPath);
            Directory.Delete(sourcePath, true);
        }
        public static void CopyFolder(string sourcePath, string destPath)
        {
            if (!Directory.Exists(sourcePath))
                return;
            Directory.CreateDirectory(destPath);
            foreach (string file in Directory.GetFiles(sourcePath))
                File.Copy(file, GetUniqueFileName(Path.Combine(destPath, Path.GetFileName(file))));
            foreach (string dir in Directory.GetDirectories(sourcePath))
                CopyFolder(dir, Path.Combine(destPath, Path.GetFileName(dir)));
        }
        public static void ClearupSingleAttach(string attachmentId, string fileName)
        {
            // The file is located by name under the attachment folder, not through a row's
            // file_path. A missing file is skipped, and the database cleanup runs either way.
            string path = Path.Combine(GetSavedPath(attachmentId), Path.GetFileName(fileName));
            if (File.Exists(path))
                File.Delete(path);
            OfficeFilesDao.ClearupSingleAttach(attachmentId, fileName);
        }
        public static void ClearupByAttachmendId(string attachmentId)
        {
            // Folder removal is skipped for an empty id or a missing folder, but the database
            // cleanup still runs.
            if (!string.IsNullOrEmpty(attachmentId) && Directory.Exists(GetSavedPath(attachmentId)))
                Directory.Delete(GetSavedPath(attachmentId), true);
            OfficeFilesDao.Clearup(attachmentId);
        }
        /// <summary>
        /// 文件大小（B、KB、MB、GB）
        /// </summary>
        public static string FormatSize(long size)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double value = size;
            int unit = 0;
            // Divides by 1024 until the value drops below 1024 or TB is reached. Example:
            // 5,000,000 bytes becomes 4882.8 KB and then 4.77 MB, while 500 stays "500 B".
            for (; value >= 1024 && unit < units.Length - 1; unit++)
                value /= 1024;
            // Bytes show no decimals, larger units show up to two, and the separator is a dot in
            // every culture.
            return value.ToString(unit == 0 ? "0" : "0.##", CultureInfo.InvariantCulture) + " " + units[unit];
        }
        public enum FileType
        {
            Email,
            Calendar,
            WorkReport,
            Announcement,
            News,
            Plan,
            Team,
            Meeting,
            RichtextImage,
            Temp
        }
    }
}

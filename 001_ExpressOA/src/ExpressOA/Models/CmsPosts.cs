/*
 * Reads and writes articles, comments and article files through static methods, each running its
 * own statement through SqlHelper, so no two calls share a transaction. Access rules live inside
 * the SQL: List and Read append ReaderCondition for readers, CanManage checks the manager lists,
 * and CanRead and ReadToManage combine these for the pages. File methods keep an org_attachment
 * row and a storage object under FileKey in step: SaveFile writes the object before the row,
 * DeleteFile removes the row before the object, and Delete removes each file before the article
 * row.
 */
using Brasator.FlowCore.Data;
using Brasator.FlowCore.Office;
using Microsoft.Data.SqlClient;
using ZalvaDex.Common;

namespace ExpressOA.Models
{
    /// <summary>
    /// 文章（org_cms_post）、评论（org_cms_comment）与文章文件（org_attachment，attach_type 'cms'，
    /// attachment_id 为文章编号，内容存于对象存储）的读写：各栏目（活动、画廊、学习、通知、规章）页面共用。
    /// </summary>
    public static class CmsPosts
    {
        /// <summary>
        /// 文章文件的附件类型
        /// </summary>
        public const string AttachType = "cms";

        /// <summary>
        /// Evaluated on every access; nothing is cached here.
        /// </summary>
        private static string Conn
        {
            get { return Base.Common.InitConnectString(); }
        }

        private static DataTable Table(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(Conn, CommandType.Text, sql, parameters).Tables[0];
        }

        private static object Scalar(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteScalar(Conn, CommandType.Text, sql, parameters);
        }

        private static void Execute(string sql, params SqlParameter[] parameters)
        {
            SqlHelper.ExecuteNonQuery(Conn, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// Maps a C# null to DBNull so the value is sent as SQL NULL; a SqlParameter whose Value is
        /// null is not sent at all.
        /// </summary>
        private static SqlParameter P(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// 栏目的类别编号（org_cms_type 中 post_type 为该栏目的第一个类别），没有时为 0
        /// </summary>
        public static int SectionTypeId(PostType section)
        {
            // ORDER BY type_id LIMIT 1 makes the lowest id win when a section has several types; a
            // missing row gives a null scalar, which ?? turns into 0.
            return Convert.ToInt32(Scalar("SELECT type_id FROM org_cms_type WHERE post_type = @post_type ORDER BY type_id LIMIT 1", P("@post_type", (int)section)) ?? 0);
        }

        /// <summary>
        /// 类别名称
        /// </summary>
        public static string TypeName(int typeId)
        {
            // Convert.ToString turns a null or DBNull scalar into empty text, so an unknown type
            // id yields "" rather than null.
            return Convert.ToString(Scalar("SELECT type_name FROM org_cms_type WHERE type_id = @type_id", P("@type_id", typeId)));
        }

        /// <summary>
        /// 当前用户可否管理该类别：系统管理员，或类别的管理人员（manage_user、type_chief）
        /// </summary>
        public static bool CanManage(int typeId)
        {
            Base.UserInfo user = Base.UserInfo.Current;
            // Admins skip the query. Otherwise manage_user and type_chief are comma lists split by
            // string_to_array, and the user id must equal one element exactly: with manage_user
            // '3,15', user '15' matches but '1' does not. Any returned row makes the scalar
            // non-null, which is the result.
            return user.IsAdmin || Scalar("SELECT 1 FROM org_cms_type WHERE type_id = @type_id AND (@user_id = ANY (string_to_array(manage_user, ',')) OR @user_id = ANY (string_to_array(type_chief, ',')))",
                P("@type_id", typeId), P("@user_id", user.strUserID)) != null;
        }

        private const string ReaderCondition = " AND p.is_published = 1 AND ((p.to_id = '' AND p.to_user = '') OR @dept_id = ANY (string_to_array(p.to_id, ','))" +
            " OR @user_id = ANY (string_to_array(p.to_user, ',')) OR p.user_id = @user_id)";

        /// <summary>
        /// 类别的文章一页：forReader 时只列已发布且当前用户可读的；标题、起止日期为空时不限
        /// </summary>
        public static DataTable List(int typeId, bool forReader, string title, string beginTime, string endTime, long page, int pageSize, out long totalItems)
        {
            Base.UserInfo user = Base.UserInfo.Current;
            // The clause is built once and shared by the count and the page query so both apply
            // the same filter. An empty title matches every post, a null date drops its bound, and
            // the end bound is end + 1 compared with <, so for end day D every post before D + 1,
            // all of day D included, is kept.
            string where = " FROM org_cms_post p WHERE p.type_id = @type_id AND p.delete_flag = 0" + (forReader ? ReaderCondition : "") +
                " AND (@title = '' OR p.post_title ILIKE '%' || @title || '%') AND (@begin_time::date IS NULL OR p.post_time >= @begin_time::date)" +
                " AND (@end_time::date IS NULL OR p.post_time < @end_time::date + 1)";
            // A factory rather than one array, so each of the two queries gets fresh SqlParameter
            // objects; a SqlParameter can belong to only one command's collection at a time.
            Func<SqlParameter[]> parameters = () => [P("@type_id", typeId), P("@dept_id", user.strDeptId), P("@user_id", user.strUserID), P("@title", title?.Trim() ?? ""),
                P("@begin_time", DateOrNull(beginTime)), P("@end_time", DateOrNull(endTime))];
            totalItems = Convert.ToInt64(Scalar("SELECT count(*)" + where, parameters()));
            // Paging is written into the SQL as numbers: pageSize is raised to at least 1 and page
            // to at least 1, so page 3 with size 15 gives LIMIT 15 OFFSET 30, and page 0 acts as
            // page 1. Pinned posts come first, then the newest, with post_id breaking ties.
            return Table("SELECT p.post_id, p.post_title, p.user_name, p.dept_name, p.post_time AS create_time, p.view_count, p.comment_count," +
                " p.attachment_id, p.home_picture, p.is_published, p.is_allow_comment AS allow_comment, p.to_id, p.to_user, p.user_id" + where +
                " ORDER BY p.is_top DESC, p.post_time DESC, p.post_id DESC LIMIT " + Math.Max(1, pageSize) + " OFFSET " + Math.Max(0, page - 1) * Math.Max(1, pageSize), parameters());
        }

        private static string DateOrNull(string value)
        {
            // Parses with the current culture and rewrites the date as yyyy-MM-dd for the ::date
            // casts; empty or unparseable text becomes null, which removes that bound.
            return DateTime.TryParse(value, out DateTime date) ? date.ToString("yyyy-MM-dd") : null;
        }

        /// <summary>
        /// 一篇文章（类别编号为 0 时不限类别）；forReader 时须已发布且当前用户可读；没有时返回 null
        /// </summary>
        public static DataRow Read(long postId, int typeId, bool forReader)
        {
            Base.UserInfo user = Base.UserInfo.Current;
            // @type_id = 0 disables the type filter; the department and user parameters are sent
            // even without ReaderCondition, and the SQL then does not use them.
            DataTable dtb = Table("SELECT p.*, p.post_time AS create_time FROM org_cms_post p WHERE p.post_id = @post_id AND p.delete_flag = 0" +
                " AND (@type_id = 0 OR p.type_id = @type_id)" + (forReader ? ReaderCondition : ""),
                P("@post_id", postId), P("@type_id", typeId), P("@dept_id", user.strDeptId), P("@user_id", user.strUserID));
            return dtb.Rows.Count == 0 ? null : dtb.Rows[0];
        }

        /// <summary>
        /// 当前用户可否阅读该文章（读者可读，或可管理其类别）
        /// </summary>
        public static bool CanRead(long postId)
        {
            DataRow drPost = Read(postId, 0, false);
            // The first read, without reader rules, confirms the post exists and gives its
            // type_id; the second applies reader rules, and only when that fails is management of
            // the type checked.
            return drPost != null && (Read(postId, 0, true) != null || CanManage(Convert.ToInt32(drPost["type_id"])));
        }

        /// <summary>
        /// 管理页面的一篇文章：当前用户须可管理该类别；不可管理或没有该文章时返回 null，strMessage 为给用户的提示
        /// </summary>
        public static DataRow ReadToManage(long postId, int typeId, out string strMessage)
        {
            strMessage = null;
            // Management is checked for the type passed in, and Read then requires the post to be
            // in that type, so a post of another type is reported as not found.
            if (!CanManage(typeId))
            {
                strMessage = "很抱歉！您没有管理此栏目的权限。";
                return null;
            }
            DataRow drPost = Read(postId, typeId, false);
            if (drPost == null)
                strMessage = "找不到文章。";
            return drPost;
        }

        /// <summary>
        /// 阅读次数加一
        /// </summary>
        public static void AddView(long postId)
        {
            // The increment happens inside the UPDATE, not as a read and write in C#.
            Execute("UPDATE org_cms_post SET view_count = view_count + 1 WHERE post_id = @post_id", P("@post_id", postId));
        }

        /// <summary>
        /// 文章的评论（content, create_time, user_name, dept_name, comment_id）
        /// </summary>
        public static DataTable Comments(long postId)
        {
            return Table("SELECT comment_id, comment_content AS content, comment_time AS create_time, user_id, user_name, dept_name FROM org_cms_comment" +
                " WHERE post_id = @post_id ORDER BY comment_time, comment_id", P("@post_id", postId));
        }

        /// <summary>
        /// 当前用户发表评论
        /// </summary>
        public static void AddComment(long postId, string content, string userIp)
        {
            // Both statements run in one command text, with @post_id used by each.
            Execute("INSERT INTO org_cms_comment (post_id, comment_content, user_id, user_ip) VALUES (@post_id, @content, @user_id, @user_ip);" +
                " UPDATE org_cms_post SET comment_count = comment_count + 1 WHERE post_id = @post_id",
                P("@post_id", postId), P("@content", content), P("@user_id", Base.UserInfo.Current.strUserID), P("@user_ip", userIp));
        }

        /// <summary>
        /// 删除文章的一条评论；返回删除的条数
        /// </summary>
        public static int DeleteComment(long postId, long commentId)
        {
            // The CTE deletes with RETURNING and counts the returned rows, giving 0 when the
            // comment id is not on that post.
            int intCount = Convert.ToInt32(Scalar("WITH d AS (DELETE FROM org_cms_comment WHERE post_id = @post_id AND comment_id = @comment_id RETURNING 1) SELECT count(*) FROM d",
                P("@post_id", postId), P("@comment_id", commentId)));
            // comment_count is recomputed from the remaining rows rather than decremented, so it
            // matches the table even when nothing was deleted.
            Execute("UPDATE org_cms_post SET comment_count = (SELECT count(*) FROM org_cms_comment WHERE post_id = @post_id) WHERE post_id = @post_id", P("@post_id", postId));
            return intCount;
        }

        /// <summary>
        /// 新增（postId 为 0）或修改文章，作者为当前用户；返回文章编号
        /// </summary>
        public static long Save(long postId, int typeId, string title, string content, string toId, string toUser, bool isPublished, bool isAllowComment, string postIp)
        {
            // One array serves both branches: the UPDATE never uses @type_id, so an existing post
            // keeps its type, and the INSERT never uses @post_id. Audiences are trimmed so
            // ReaderCondition's empty-string test treats a blank audience as none.
            SqlParameter[] parameters = [P("@post_id", postId), P("@type_id", typeId), P("@title", title ?? ""), P("@content", content ?? ""), P("@to_id", (toId ?? "").Trim()),
                P("@to_user", (toUser ?? "").Trim()), P("@published", isPublished ? 1 : 0), P("@allow_comment", isAllowComment ? 1 : 0), P("@ip", postIp),
                P("@user_id", Base.UserInfo.Current.strUserID)];
            // Any postId above 0 takes the update path and is returned as given.
            if (postId > 0)
            {
                Execute("UPDATE org_cms_post SET post_title = @title, post_content = @content, to_id = @to_id, to_user = @to_user, is_published = @published," +
                    " is_allow_comment = @allow_comment, last_modify_time = localtimestamp, last_modify_ip = @ip, last_modify_user = @user_id WHERE post_id = @post_id", parameters);
                return postId;
            }
            // RETURNING post_id makes the new key the scalar, converted to long.
            return Convert.ToInt64(Scalar("INSERT INTO org_cms_post (type_id, post_title, post_content, to_id, to_user, is_published, is_allow_comment, post_ip, user_id, publish_date)" +
                " VALUES (@type_id, @title, @content, @to_id, @to_user, @published, @allow_comment, @ip, @user_id, current_date) RETURNING post_id", parameters));
        }

        /// <summary>
        /// 删除文章及其评论、文件
        /// </summary>
        public static void Delete(long postId)
        {
            // Each file goes through DeleteFile so its storage object is removed too; the article
            // row is deleted only afterwards.
            foreach (DataRow row in Files(postId).Rows)
                DeleteFile(postId, Convert.ToString(row["file_guid"]));
            Execute("DELETE FROM org_cms_post WHERE post_id = @post_id", P("@post_id", postId));
        }

        /// <summary>
        /// 对象存储中的文件键
        /// </summary>
        public static string FileKey(long postId, string fileGuid)
        {
            // The key depends only on post id and guid; for post 42 and guid g it is
            // upload/cms/party/42/files/g, and this same text is stored as file_path.
            return "upload/cms/party/" + postId + "/files/" + fileGuid;
        }

        /// <summary>
        /// 保存一个文件为文章的附件；返回文件 guid
        /// </summary>
        public static string SaveFile(long postId, string fileName, string contentType, byte[] content)
        {
            // A new guid per upload keeps keys distinct even when two files share a name.
            string fileGuid = Guid.NewGuid().ToString();
            string key = FileKey(postId, fileGuid);
            // The object is stored before the row is inserted, so if the insert throws, the object
            // stays in storage with no row.
            GAliyunOSS.Instance.PutObject(key, contentType, content);
            Base.UserInfo user = Base.UserInfo.Current;
            // attachment_id is stored as postId.ToString(), the same text form Files, DeleteFile
            // and SetHomePicture compare against. Only the file-name part of fileName is kept, and
            // a missing content type becomes application/octet-stream.
            Execute("INSERT INTO org_attachment (attachment_id, file_guid, attach_type, name, file_path, content_type, content_length, user_id, user_name)" +
                " VALUES (@attachment_id, @file_guid, @attach_type, @name, @file_path, @content_type, @content_length, @user_id, @user_name)",
                P("@attachment_id", postId.ToString()), P("@file_guid", fileGuid), P("@attach_type", AttachType), P("@name", Path.GetFileName(fileName)), P("@file_path", key),
                P("@content_type", contentType ?? "application/octet-stream"), P("@content_length", (long)content.Length), P("@user_id", user.strUserID), P("@user_name", user.strUserName));
            return fileGuid;
        }

        /// <summary>
        /// 保存上传的文件（可限定只收图片）；返回保存的个数
        /// </summary>
        public static int SaveFiles(long postId, IEnumerable<IFormFile> files, bool imagesOnly = false)
        {
            int intCount = 0;
            // Null and empty uploads are skipped and not counted.
            foreach (IFormFile file in files.Where(f => f != null && f.Length > 0))
            {
                using Stream stream = file.OpenReadStream();
                // With imagesOnly, Code.Misc.FileFormat.GetRightImage supplies the bytes; a null
                // result skips the file, so the count covers only stored files.
                byte[] content = imagesOnly ? Code.Misc.FileFormat.GetRightImage(stream) : ReadAll(stream);
                if (content == null)
                    continue;
                SaveFile(postId, file.FileName, file.ContentType, content);
                intCount++;
            }
            return intCount;
        }

        private static byte[] ReadAll(Stream stream)
        {
            using MemoryStream memoryStream = new MemoryStream();
            // Copies the whole upload into memory.
            stream.CopyTo(memoryStream);
            return memoryStream.ToArray();
        }

        /// <summary>
        /// 文章的文件（id, file_guid, name, content_type, content_length, file_path）
        /// </summary>
        public static DataTable Files(long postId)
        {
            // Rows flagged delete_flag are left out; ordering by id gives every caller the same
            // file order.
            return Table("SELECT id, file_guid, name, content_type, content_length, file_path FROM org_attachment WHERE attach_type = @attach_type AND attachment_id = @attachment_id" +
                " AND NOT delete_flag ORDER BY id", P("@attach_type", AttachType), P("@attachment_id", postId.ToString()));
        }

        /// <summary>
        /// 文件内容
        /// </summary>
        public static byte[] FileContent(string filePath)
        {
            return GAliyunOSS.Instance.GetObject(filePath);
        }

        /// <summary>
        /// 删除文章的一个文件；返回是否找到
        /// </summary>
        public static bool DeleteFile(long postId, string fileGuid)
        {
            // RETURNING file_path yields null when no row matched, so a guid from another post
            // returns false without touching storage; the stored path is used rather than
            // recomputing FileKey.
            object objPath = Scalar("DELETE FROM org_attachment WHERE attach_type = @attach_type AND attachment_id = @attachment_id AND file_guid = @file_guid RETURNING file_path",
                P("@attach_type", AttachType), P("@attachment_id", postId.ToString()), P("@file_guid", fileGuid ?? ""));
            if (objPath == null)
                return false;
            GAliyunOSS.Instance.DeleteObject(Convert.ToString(objPath));
            // A home picture pointing at the removed file is cleared.
            Execute("UPDATE org_cms_post SET home_picture = NULL WHERE post_id = @post_id AND home_picture = @file_guid", P("@post_id", postId), P("@file_guid", fileGuid));
            return true;
        }

        /// <summary>
        /// 设文章的首页图片（文章的一个文件）；返回是否找到该文件
        /// </summary>
        public static bool SetHomePicture(long postId, string fileGuid)
        {
            // EXISTS limits the guid to this post's own cms files; RETURNING post_id makes the
            // scalar non-null only when a row was updated.
            return Scalar("UPDATE org_cms_post SET home_picture = @file_guid WHERE post_id = @post_id AND EXISTS (SELECT 1 FROM org_attachment" +
                " WHERE attach_type = @attach_type AND attachment_id = @attachment_id AND file_guid = @file_guid) RETURNING post_id",
                P("@file_guid", fileGuid ?? ""), P("@post_id", postId), P("@attach_type", AttachType), P("@attachment_id", postId.ToString())) != null;
        }

        /// <summary>
        /// 文章文件清单（HTML），各文件链接到附件下载 /attachment/{附件编号}/{文件名}
        /// </summary>
        public static string FileListHtml(long postId)
        {
            DataTable dtb = Files(postId);
            if (dtb.Rows.Count == 0)
                return "";
            // Links are built from the attachment row id and the URL-escaped name; the visible
            // name is HTML-encoded, and the guid goes into a data attribute.
            return "<ul>" + string.Concat(dtb.Rows.Cast<DataRow>().Select(r => "<li data-fileguid=\"" + r["file_guid"] + "\"><a href=\"/attachment/" + r["id"] + "/" +
                Uri.EscapeDataString(Convert.ToString(r["name"])) + "\" target=\"_blank\">" + System.Net.WebUtility.HtmlEncode(Convert.ToString(r["name"])) + "</a></li>")) + "</ul>";
        }

        /// <summary>
        /// 文章的图片，作为可直接显示的 data URL
        /// </summary>
        public static List<string> Images(long postId)
        {
            // Reads every image's content from storage and inlines it as base64, so the cost grows
            // with the total size of the post's images.
            return Files(postId).Rows.Cast<DataRow>().Where(r => Convert.ToString(r["content_type"]).StartsWith("image/"))
                .Select(r => "data:" + r["content_type"] + ";base64," + Convert.ToBase64String(FileContent(Convert.ToString(r["file_path"])))).ToList();
        }
        /// <summary>
        /// 文章的一张图片（首页图片，没有时为第一张）的 img 标记；没有图片时为空
        /// </summary>
        public static string ImageTag(long postId, string fileGuid)
        {
            // Ordering by whether the guid equals fileGuid puts the chosen picture first; OrderBy
            // is stable, so with no match the first image by id wins.
            DataRow row = Files(postId).Rows.Cast<DataRow>().Where(r => Convert.ToString(r["content_type"]).StartsWith("image/"))
                .OrderBy(r => Convert.ToString(r["file_guid"]) == fileGuid ? 0 : 1).FirstOrDefault();
            return row == null ? "" : "<img src=\"data:" + row["content_type"] + ";base64," + Convert.ToBase64String(FileContent(Convert.ToString(row["file_path"]))) +
                "\" alt=\"" + System.Net.WebUtility.HtmlEncode(Convert.ToString(row["name"])) + "\" />";
        }
        /// <summary>
        /// 对象存储中缺少的文章文件（文件名，逗号分隔）；都在时为空
        /// </summary>
        public static string MissingInStorage(long postId)
        {
            // Makes one storage existence check per file, by file_path; a post with no files gives
            // empty text.
            return string.Join(",", Files(postId).Rows.Cast<DataRow>().Where(r => !GAliyunOSS.Instance.ExistObject(Convert.ToString(r["file_path"]))).Select(r => r["name"]));
        }
    }
}

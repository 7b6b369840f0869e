/*
 * Reads upload settings from org_sys_para, stages form files in a per-guid folder under
 * wwwroot/templates/cms/post, and saves them into an article through CmsPosts. strGetTempDir fills
 * the staging folder; MoveFile empties it into an article with the article id and then deletes it.
 * File lists travel as comma-joined "guid*name" entries, which DelPublicPrivateAttachFile splits
 * back into guids.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.Primitives;
using ExpressOA.Models;

namespace ZalvaDex.Utils
{
    /// <summary>
    /// 上传设置与文章文件的处理。表单上传的文件先放入临时目录 templates/cms/post/{临时 guid}，保存文章时移入文章的文件
    /// （org_attachment 与对象存储，见 ExpressOA.Models.CmsPosts）。
    /// </summary>
    public static class GlobalUtils
    {
        private static string Setting(string strName, string strDefault)
        {
            object objValue = Brasator.FlowCore.Data.SqlHelper.ExecuteScalar(GVariable.strOaDbConnection, CommandType.Text,
                "SELECT para_value FROM org_sys_para WHERE para_name = @para_name", new Microsoft.Data.SqlClient.SqlParameter("@para_name", strName));
            // A missing row, a NULL value or an empty value all return strDefault.
            return string.IsNullOrEmpty(Convert.ToString(objValue)) ? strDefault : Convert.ToString(objValue);
        }

        /// <summary>
        /// 允许上传的扩展名：[0] 为 "|" 分隔的清单（系统参数 UPLOAD_FILE_EXT）
        /// </summary>
        public static string[] InitUploadFileExt()
        {
            // Returns a one-element array because UploadFile reads only index 0 of its extension
            // argument.
            return [Setting("UPLOAD_FILE_EXT", "jpg|jpeg|png|gif|bmp|webp|pdf|txt|doc|docx|xls|xlsx|ppt|pptx|zip")];
        }

        /// <summary>
        /// 上传文件大小上限（MB，系统参数 UPLOAD_FILE_MAX_SIZE）
        /// </summary>
        public static int InitUploadFileMaxSize()
        {
            // A setting that is not a whole number gives -1.
            return int.TryParse(Setting("UPLOAD_FILE_MAX_SIZE", "20"), out int intSize) ? intSize : -1;
        }

        /// <summary>
        /// 去掉脚本标记
        /// </summary>
        public static string ReplaceHtmlScriptTag(string strValue)
        {
            // Removes only the tags, opening or closing, including any spaces and attributes, and
            // keeps the text between them: "<script>x</script>" becomes "x".
            return Regex.Replace(strValue ?? "", @"<\s*/?\s*script[^>]*>", "", RegexOptions.IgnoreCase);
        }

        private static string TempDir(string strGuid)
        {
            // Path.GetFileName keeps only the last path segment of the guid, so "a/b" maps to
            // folder "b"; the base is the current directory's wwwroot, not the host's WebRootPath.
            return Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "templates", "cms", "post", Path.GetFileName(strGuid ?? ""));
        }

        /// <summary>
        /// 临时目录：[0] 为 "1" 表示有待保存的文件，[1] 为目录。当前请求表单中的文件先存入该目录。
        /// </summary>
        public static string[] strGetTempDir(string strGuid)
        {
            // A blank guid gets a fresh one, which the caller can only see as the last segment of
            // the returned folder path.
            if (string.IsNullOrWhiteSpace(strGuid))
                strGuid = Guid.NewGuid().ToString();
            string strDir = TempDir(strGuid);
            HttpRequest request = ExpressOA.Code.Context.HttpContext?.Request;
            if (request != null && request.HasFormContentType && request.Form.Files.Count > 0)
            {
                Directory.CreateDirectory(strDir);
                // Empty files are skipped; File.Create truncates, so a file named like one already
                // staged replaces it.
                foreach (IFormFile file in request.Form.Files.Where(f => f.Length > 0))
                {
                    using FileStream stream = File.Create(Path.Combine(strDir, Path.GetFileName(file.FileName)));
                    file.CopyTo(stream);
                }
            }
            // The flag counts every file in the folder, including files staged by earlier requests
            // with the same guid.
            bool blnHasFiles = Directory.Exists(strDir) && Directory.EnumerateFiles(strDir).Any();
            return [blnHasFiles ? "1" : "", strDir];
        }

        /// <summary>
        /// 把临时目录中的文件存为文章的文件；返回错误信息（成功为空），strFiles 为 "guid*文件名,..."
        /// </summary>
        public static string UploadFile(string strDir, string strId, long intMaxSize, string[] strFileExt, out string strFiles)
        {
            strFiles = "";
            // Extensions are compared lower-case and without the dot, so the list needs that form:
            // "jpg|png" accepts "A.JPG" but not "a.jpeg".
            string[] strAllowExt = (strFileExt?[0] ?? "").Split('|');
            List<string> listFiles = new List<string>();
            // The first pass checks every file before any is saved, so a single bad file rejects
            // the whole batch with nothing stored.
            foreach (string strFile in Directory.Exists(strDir) ? Directory.GetFiles(strDir) : [])
            {
                if (!strAllowExt.Contains(Path.GetExtension(strFile).TrimStart('.').ToLowerInvariant()))
                    return "unrecognized-file-extension: " + Path.GetFileName(strFile);
                // intMaxSize is in MB: 20 allows at most 20971520 bytes.
                if (new FileInfo(strFile).Length > intMaxSize * 1048576)
                    return "too-big-source-file: " + Path.GetFileName(strFile);
            }
            foreach (string strFile in Directory.Exists(strDir) ? Directory.GetFiles(strDir) : [])
            {
                string strName = Path.GetFileName(strFile);
                // strId must parse as a long; otherwise long.Parse throws after the checks have
                // passed.
                string strFileGuid = CmsPosts.SaveFile(long.Parse(strId), strName, ContentType(strName), File.ReadAllBytes(strFile));
                listFiles.Add(strFileGuid + "*" + strName);
            }
            // Two files give "g1*a.pdf,g2*b.png"; an empty or missing folder gives "".
            strFiles = string.Join(",", listFiles);
            return "";
        }

        private static string ContentType(string strName)
        {
            return new Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider().TryGetContentType(strName, out string strType) ? strType : "application/octet-stream";
        }

        /// <summary>
        /// 临时 guid 下已上传的文件移入文章；返回公开附件清单 "guid*文件名,..."
        /// </summary>
        public static string MoveFile(string strId, string strModule, string strFunc, string strTempGuid)
        {
            string strDir = TempDir(strTempGuid);
            // Returns "" when nothing was staged for the guid or the guid is blank.
            if (!Directory.Exists(strDir) || string.IsNullOrWhiteSpace(strTempGuid))
                return "";
            // The allowed list is built from the staged files' own extensions, and the cap is
            // long.MaxValue / 1048576 MB, which keeps intMaxSize * 1048576 from overflowing, so
            // every staged file passes both checks.
            UploadFile(strDir, strId, long.MaxValue / 1048576, [string.Join("|", Directory.GetFiles(strDir).Select(f => Path.GetExtension(f).TrimStart('.').ToLowerInvariant()))], out string strFiles);
            // The staging folder is deleted only after every file has been saved.
            helper.DelDir(strDir);
            return strFiles;
        }

        /// <summary>
        /// 文章文件在存储中的目录
        /// </summary>
        public static string strGetUploadPathByFunc(string strFunc, long id)
        {
            // Id 42 gives upload/cms/party/42/files/; PostIdOfPath reads 42 back from such a path.
            return "upload/cms/party/" + id + "/files/";
        }

        /// <summary>
        /// 删除文章原有的公开、私有附件
        /// </summary>
        public static void DelPublicPrivateAttachFile(long id, string strModule, string strFunc, string strPublicAttach, string strPrivateAttach)
        {
            // Joins both lists and keeps the guid before "*" in each entry; the empty entries a
            // missing list leaves behind are dropped.
            foreach (string strFile in ((strPublicAttach ?? "") + "," + (strPrivateAttach ?? "")).Split(',', StringSplitOptions.RemoveEmptyEntries))
                CmsPosts.DeleteFile(id, strFile.Split('*')[0]);
        }

        private static long PostIdOfPath(string strPath)
        {
            // Takes the first numeric path segment: "upload/cms/party/42/files/" gives 42, and a
            // path with no numeric segment gives 0.
            long.TryParse(strPath.Split('/', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(s => long.TryParse(s, out _)), out long id);
            return id;
        }

        /// <summary>
        /// 删除文章的一个文件（strPath 为文章文件目录）
        /// </summary>
        public static void RemoveFile(string strPath, string strFileGuid, int intIsPublic)
        {
            // Relies on the folder path having the post id as its first number, as paths from
            // strGetUploadPathByFunc do.
            CmsPosts.DeleteFile(PostIdOfPath(strPath), strFileGuid);
        }

        /// <summary>
        /// 设文章的首页图片
        /// </summary>
        public static void SetHomePicture(string strPath, string strFileGuid)
        {
            // The post id is taken from the folder path the same way as in RemoveFile.
            CmsPosts.SetHomePicture(PostIdOfPath(strPath), strFileGuid);
        }

        /// <summary>
        /// 分页链接：URL 中换上参数值，末尾接 pager=
        /// </summary>
        public static string PagerUrl(string strUrl, string strName, StringValues values)
        {
            // StringValues.ToString joins several values with commas before escaping, and the
            // result ends in "pager=" so a page number can be appended: ("list?x=1", "q", "a b")
            // gives "list?x=1&q=a%20b&pager=".
            string strValue = Uri.EscapeDataString(values.ToString());
            return (strUrl.Contains('?') ? strUrl + "&" : strUrl + "?") + strName + "=" + strValue + "&pager=";
        }
    }
}

/*
 * Rewrites the src addresses of img tags in workflow HTML. FormatImagesSrc and FormatImagesSrcToDo
 * find each tag with the same regex and pass the trimmed address to GetImageSrc or
 * GetImageSrcToDo. Those two turn an underscore-separated attachment key of at least six parts
 * into a download or preview URL under CommonRepository.AttachRootPath, and return any other
 * address unchanged. GetImageSrc also records a fresh uppercase GUID with the file details through
 * WorkflowSql.InsertTempTable, and that GUID becomes the attachmentId in the URL.
 * ConvertImagesToEmbed works the other way: it reads the bytes of each image whose address has a
 * '?' past the root-path offset from CloudStorage.Blobs and inlines them as a base64 data URI.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using ExpressBase.Common.Structures;
using ExpressBase;
using System.Data;

namespace Brasator.FlowCore
{
    public class WorkflowImages
    {
        public string FormatImagesSrc(string userId, string htmlSource)
        {
            // 正则将img标签的src地址替换为自己服务器上的地址
            var imgRegex = new Regex(@"<img\b([^>]*?)\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<url>[^\s\t\r\n""'<>]*)[^>]*?[\s\t\r\n]*>", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            // The url group takes everything after src= and an optional quote, up to the first
            // whitespace, quote or angle bracket. IgnoreCase lets the pattern match upper-case
            // tags such as <IMG SRC=...>.
            var ms = imgRegex.Matches(htmlSource);

            foreach (Match m in ms)
            {
                var oldUrl = m.Groups["url"].Value.Trim();
                if (oldUrl.Length == 0)
                    continue;

                // string.Replace swaps every occurrence of the address anywhere in the HTML, not
                // only inside this tag. An address repeated in several tags is therefore rewritten
                // at its first match, yet GetImageSrc still runs, and still writes a temp row, for
                // each match.
                htmlSource = htmlSource.Replace(oldUrl, this.GetImageSrc(oldUrl, userId));
            }
            return htmlSource;
        }

        /// <summary>
        /// 处理工作流程待办部分
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="htmlSource">html</param>
        /// <param name="currentCulture">当前语言</param>
        /// <returns>处理后的html</returns>
        public string FormatImagesSrcToDo(string userId, string htmlSource, string currentCulture)
        {
            var imgRegex = new Regex(@"<img\b([^>]*?)\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<url>[^\s\t\r\n""'<>]*)[^>]*?[\s\t\r\n]*>", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            var ms = imgRegex.Matches(htmlSource);

            foreach (Match m in ms)
            {
                var oldUrl = m.Groups["url"].Value.Trim();
                if (oldUrl.Length == 0)
                    continue;

                // This is the same whole-document replacement as FormatImagesSrc, but
                // GetImageSrcToDo writes no temp row.
                htmlSource = htmlSource.Replace(oldUrl, this.GetImageSrcToDo(oldUrl, currentCulture));
            }
            return htmlSource;
        }

        /// <summary>
        /// 将html中的图片直接嵌入html文件中，用于导出
        /// </summary>
        /// <param name="htmlSource">html文件</param>
        /// <returns>处理后的html</returns>
        public string ConvertImagesToEmbed(string htmlSource)
        {
            string embedImagesSrc;
            int beginIndex;
            int endIndex;
            string src;
            byte[] img;

            string webRootPath;
            // 正则匹配img标签的src地址
            var imgRegex = new Regex(@"<img\b([^>]*?)\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<url>[^\s\t\r\n""'<>]*)[^>]*?[\s\t\r\n]*>", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            var ms = imgRegex.Matches(htmlSource);
            foreach (Match m in ms)
            {
                var oldUrl = m.Groups["url"].Value.Trim();

                //计算起始结束点
                webRootPath = CommonRepository.AttachRootPath;
                // Example: a 12-character root gives beginIndex 10, and a root shorter than 2
                // characters gives 0. With the '?' at index 40, src is the 30 characters from
                // index 10 to 39.
                beginIndex = webRootPath.Length >= 2 ? (webRootPath.Length - 2) : 0;
                endIndex = oldUrl.LastIndexOf("?");
                // Addresses without a '?' (LastIndexOf returns -1), or with it before beginIndex,
                // are left as they are.
                if (endIndex < beginIndex)
                    continue;

                src = oldUrl.Substring(beginIndex, endIndex - beginIndex);
                //根据文件地址获取到文件byte[]
                img = CloudStorage.Blobs.Img(src);
                //编码处理
                embedImagesSrc = $"data:image/png;base64,{Convert.ToBase64String(img)}";
                //替换html
                htmlSource = htmlSource.Replace(oldUrl, embedImagesSrc);
            }

            return htmlSource;
        }

        /// <summary>
        /// 获取图片Src
        /// </summary>
        /// <param name="attachmentId">附件Id，也可能是Guid</param>
        /// <param name="userId">用户ID</param>
        /// <returns>图片地址</returns>
        private string GetImageSrc(string attachmentId, string userId)
        {
            // An address with a query string is returned as is. The rewritten URLs below contain
            // one, so running the method over its own output leaves it unchanged.
            if (attachmentId.IndexOf("?") != -1)
                return attachmentId;

            string[] strAttachments = attachmentId.Split('_');
            // Example: 'a_b_c' has three parts and passes through unchanged.
            if (strAttachments.Length < 6)
                return attachmentId; // 图片地址传进来也有可能是Guid

            // The first five parts are rejoined as the attachment key and the rest are dropped, so
            // 'db_p1_p2_p3_p4_p5' gives 'db_p1_p2_p3_p4'.
            string strAttachmentId = strAttachments[0] + @"_" + strAttachments[1] + @"_" + strAttachments[2] + @"_" + strAttachments[3] + @"_" + strAttachments[4];
            long size = 0;
            string fileType = string.Empty;
            string fileName = string.Empty;
            string contentType = string.Empty;

            // Only the 'db' prefix (in any case) looks up stored file details. A missing record
            // falls back to deleted.png with size 0. For other prefixes, name, type and content
            // type stay empty unless the 'file' branch fills them.
            if (strAttachments[0].ToLower() == @"db")
            {
                GroupingByFile fileInfo = WorkflowAttachmentFile.GetFileInfoById(strAttachmentId);
                if (fileInfo != null)
                {
                    size = fileInfo.Size;
                    fileType = fileInfo.FileType;
                    fileName = fileInfo.FileName;
                }
                else
                {
                    fileType = ".png";
                    fileName = "deleted.png";
                }
                contentType = ExpressBase.Common.MimeTypeMap.FromExtension(fileType);
            }

            // If the first GUID already exists in the temp table, one more is drawn; the second
            // GUID is not checked.
            string tempAttachmentId = Guid.NewGuid().ToString().ToUpper();
            if (WorkflowSql.IsExistsTableTemp(tempAttachmentId))
                tempAttachmentId = Guid.NewGuid().ToString().ToUpper();

            // A 'file' key maps to the disk path UploadDirectory/attachment/part1/part2/part4, and
            // part 3 is not used. The address changes only when that file exists; otherwise the
            // original is returned, but the temp row is still written.
            if (strAttachments[0].ToLower() == @"file")
            {
                string strPath = CommonRepository.UploadDirectory + @"/attachment/" + strAttachments[1] + @"/" + strAttachments[2] + @"/" + strAttachments[4];
                string strFilePath = CommonRepository.AttachRootPath + @"attachment/" + strAttachments[1] + @"/" + strAttachments[2] + @"/" + strAttachments[4];
                if (File.Exists(strPath))
                {
                    fileName = Path.GetFileName(strPath);
                    fileType = Path.GetExtension(strPath);
                    contentType = ExpressBase.Common.MimeTypeMap.FromExtension(fileType);
                    // UrlEncode turns spaces into '+', and Replace turns them back into spaces in
                    // the URL.
                    fileName = System.Web.HttpUtility.UrlEncode(fileName).Replace("+", " ");
                    attachmentId = strFilePath + @"?attachmentId=" + tempAttachmentId + @"&fileName=" + fileName + @"&fileType=" + fileType + @"&contentType=" + contentType;
                }
            }
            else
                attachmentId = CommonRepository.AttachRootPath + @"workflow/preview?attachmentId=" + tempAttachmentId + @"&attachmentId1=" + strAttachmentId + @"&fileName=" + fileName + @"&fileType=" + fileType + @"&contentType=" + contentType;

            // This runs for every key that gets this far, whichever branch was taken. size is cast
            // to int, so in the default unchecked context a value above int.MaxValue wraps.
            WorkflowSql.InsertTempTable(tempAttachmentId, strAttachmentId, (int)size, fileName, fileType, contentType, userId);
            return attachmentId;
        }

        /// <summary>
        /// 取图片Src路径。（待办部分使用）
        /// </summary>
        /// <param name="attachmentId">附件Id，也可能是Guid</param>
        /// <param name="currentCulture">当前语言</param>
        /// <returns>图片地址</returns>
        private string GetImageSrcToDo(string attachmentId, string currentCulture)
        {
            if (attachmentId.IndexOf("?") != -1)
                return attachmentId;
            var strAttachments = attachmentId.Split('_');
            if (strAttachments.Length < 6)
                return attachmentId;

            var strAttachmentId = strAttachments[0] + @"_" + strAttachments[1] + @"_" + strAttachments[2] + @"_" + strAttachments[3] + @"_" + strAttachments[4];
            // Parts 3 and 2 of the key go to the attachment query as user codes and run id. 'as
            // DataTable' yields null for a result of any other type, and the next check treats
            // that the same as no row.
            var userCodes = strAttachments[3];
            var runId = strAttachments[2];
            DataTable dt = WorkflowSql.GetAttachInfoAsync(strAttachmentId, userCodes, runId, currentCulture) as DataTable;
            long size = 0;
            string fileType = string.Empty;
            string fileName = string.Empty;
            string contentType = string.Empty;
            if (dt != null && dt.Rows.Count > 0)
            {
                // Column _5 must hold a boxed long, because the direct cast throws for any other
                // type, DBNull included.
                size = (long)dt.Rows[0][@"_5"];
                fileName = DataHelper.GetString(dt.Rows[0], @"_2");
                fileType = DataHelper.GetString(dt.Rows[0], @"_3");
                contentType = ExpressBase.Common.MimeTypeMap.FromExtension(fileType);
            }
            var tempAttachmentId = string.Empty;
            // Only 'prcs' keys carry a temp id, taken from part 1. Every other prefix leaves
            // attachmentId= empty in the URL.
            if (strAttachments[0].ToLower() == "prcs")
            {
                tempAttachmentId = strAttachments[1];
            }
            // This builds the same disk path and URL as in GetImageSrc. A missing file leaves the
            // original address in place.
            if (strAttachments[0].ToLower() == "file")
            {
                var strPath = CommonRepository.UploadDirectory + @"/attachment/" + strAttachments[1] + @"/" + strAttachments[2] + @"/" + strAttachments[4];
                var strFilePath = CommonRepository.AttachRootPath + @"attachment/" + strAttachments[1] + @"/" + strAttachments[2] + @"/" + strAttachments[4];
                if (File.Exists(strPath))
                {
                    fileName = Path.GetFileName(strPath);
                    fileType = Path.GetExtension(strPath);
                    contentType = ExpressBase.Common.MimeTypeMap.FromExtension(fileType);
                    fileName = System.Web.HttpUtility.UrlEncode(fileName).Replace("+", " ");
                    attachmentId = strFilePath + @"?attachmentId=" + tempAttachmentId + @"&fileName=" + fileName + @"&fileType=" + fileType + @"&contentType=" + contentType;
                }
            }
            else
            {
                attachmentId = CommonRepository.AttachRootPath + @"workflow/preview?attachmentId=" + tempAttachmentId + @"&attachmentId1=" + strAttachmentId + @"&fileName=" + fileName + @"&fileType=" + fileType + @"&contentType=" + contentType;
            }
            return attachmentId;
        }
    }
}

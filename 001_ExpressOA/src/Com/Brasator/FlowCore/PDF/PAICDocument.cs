/*
 * Finds a stored attachment by its file GUID and hands its bytes to a user. DocMainInfoGet reads
 * the attachment row and resolves the file path through OfficeStorage. GetContent builds on it: it
 * checks that the file exists and that OfficeFileAccessId lists the attachment for this user, then
 * reads the whole file into memory.
 */
using Brasator.FlowCore.Office;

namespace Com.Brasator.FlowCore.PDF
{
    /// <summary>
    /// 文档：本程序附件表 org_attachment 中的一个文件，文档编号即其 file_guid。
    /// 用户只能取得已在页面上向他显示过的附件（OfficeFileAccessId）
    /// </summary>
    public class PAICDocument
    {
        /// <summary>
        /// 文档的基本信息
        /// </summary>
        public class DocMainInfo
        {
            public string DocId { get; set; }

            public string AttachmentId { get; set; }

            public string FileName { get; set; }

            public string ContentType { get; set; }

            public long ContentLength { get; set; }

            /// <summary>
            /// 文件全路径
            /// </summary>
            public string FilePath { get; set; }
        }

        /// <summary>
        /// 文档的基本信息；没有时为 null
        /// </summary>
        public DocMainInfo DocMainInfoGet(string docId)
        {
            if (string.IsNullOrEmpty(docId))
                return null;
            // If several rows share the GUID, only the first one is used.
            DataTable dtb = OfficeFilesDao.SelectByFileGuid(docId);
            if (dtb.Rows.Count == 0)
                return null;
            DataRow dr = dtb.Rows[0];
            return new DocMainInfo
            {
                DocId = docId,
                AttachmentId = Convert.ToString(dr["attachment_id"]),
                FileName = Convert.ToString(dr["name"]),
                ContentType = Convert.ToString(dr["content_type"]),
                ContentLength = Convert.ToInt64(dr["content_length"]),
                FilePath = OfficeStorage.GetFilePath(dr)
            };
        }

        /// <summary>
        /// 用户（帐号 userId）可取得的文档内容；没有该文档、文件不在或用户无权取得时为 null，error 为原因
        /// </summary>
        public byte[] GetContent(string userId, string docId, out string error)
        {
            DocMainInfo info = DocMainInfoGet(docId);
            // Existence is checked before permission, so an unknown document reports "文档不存在" even
            // to a user without access. error is set on every path and is empty on success.
            if (info == null || !File.Exists(info.FilePath))
            {
                error = "文档不存在";
                return null;
            }
            if (!OfficeFileAccessId.Contains(userId, info.AttachmentId))
            {
                error = "没有取得该文档的权限";
                return null;
            }
            error = "";
            return File.ReadAllBytes(info.FilePath);
        }
    }
}

/*
 * Handles a sign-off document stored as a file at blobs/{UploadInfoId}/{document id} in the
 * archive folder. The usual order of calls is: set UploadInfoId, call WordInit to fix
 * TempFilePath, call DbFileBlobSelect and DbFileBlobDownload to copy the stored file to that path,
 * collect signing text and stamps with ToolsServlet, PutWord and InsertExcel, then copy the temp
 * file back with DbFileBlobUpload. Missing files are reported through ErrorReason, but the copy
 * methods throw when their source is absent.
 */
using Microsoft.Extensions.Options;

namespace ExpressOA
{
    /// <summary>
    /// 签批文档（正文与手写签名）：文档按上传编号与文档号存为归档目录下 blobs/{UploadInfoId}/{文档号} 的文件，
    /// 编辑时下载到临时文件；签章与签批文字记入 Stamps、Content（不改动文档内容）
    /// </summary>
    public class Word5
    {
        /// <summary>
        /// 插入文档的签章
        /// </summary>
        public class Stamp
        {
            public string SignPersonName { get; set; }
            public string PictureFile { get; set; }
            public string Content { get; set; }
        }

        /// <summary>
        /// DbFileBlobSelect remembers this id for DbFileBlobDownload(null).
        /// </summary>
        private string _selectedId;

        public int UploadInfoId { get; set; }
        public string TempFilePath { get; set; }
        public string SignPersonName { get; set; }
        public bool IsInputContentDigital { get; set; }
        /// <summary>
        /// ToolsServlet sets this to the length of the text it generates. Questions, and
        /// ToolsServlet when there is no signer, reset it to 0.
        /// </summary>
        public int SignCertificateLength { get; private set; }
        public string ErrorReason { get; private set; } = "";
        /// <summary>
        /// This stays 2052 until LanguageChoice replaces it.
        /// </summary>
        public int Language { get; private set; } = 2052;
        public string Content { get; private set; } = "";
        public List<Stamp> Stamps { get; } = new List<Stamp>();

        /// <summary>
        /// FileNameRectify keeps the id a single file name inside the upload folder: "a/b" becomes
        /// "a_b". UserPdfPath is joined without adding a separator, so it must already end with
        /// one.
        /// </summary>
        private string BlobPath(string id)
        {
            return exBase.serviceProvider!.GetRequiredService<IOptionsMonitor<BsafOption>>().CurrentValue.UserPdfPath
                + "blobs" + Path.DirectorySeparatorChar + UploadInfoId + Path.DirectorySeparatorChar + PdfDigitalSignature.FileNameRectify(id);
        }

        /// <summary>
        /// 准备：未指定临时文件时用当前用户临时目录下的 word5_{UploadInfoId}.docx
        /// </summary>
        public void WordInit()
        {
            // An empty path is filled; a path the caller already set is kept. CommonTempPath also
            // creates the user's temp folder.
            if (string.IsNullOrEmpty(TempFilePath))
                TempFilePath = SimDiySet.CommonTempPath() + "word5_" + UploadInfoId + ".docx";
        }

        /// <summary>
        /// 选定文档；不存在时 ErrorReason 说明
        /// </summary>
        public void DbFileBlobSelect(string id)
        {
            _selectedId = id;
            // A missing file only sets ErrorReason; the id is remembered either way.
            if (!File.Exists(BlobPath(id)))
                ErrorReason = "文档不存在：" + id;
        }

        /// <summary>
        /// 文档下载到临时文件
        /// </summary>
        public void DbFileBlobDownload(string id)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(TempFilePath)));
            // A null id falls back to the id from DbFileBlobSelect. An existing temp file is
            // overwritten, and a missing stored file makes File.Copy throw.
            File.Copy(BlobPath(id ?? _selectedId), TempFilePath, true);
        }

        /// <summary>
        /// 读取临时文件的大小作为已有内容的判断
        /// </summary>
        public void Questions()
        {
            // The length is reset before the check, so a later ToolsServlet call is needed to set
            // it again.
            SignCertificateLength = 0;
            if (!File.Exists(TempFilePath))
                ErrorReason = "临时文件不存在：" + TempFilePath;
        }

        public void LanguageChoice(int intLanguage)
        {
            Language = intLanguage;
        }

        /// <summary>
        /// 文档已有内容（临时文件非空）
        /// </summary>
        public bool WordSelectIsInput()
        {
            // A zero-length temp file counts as having no content.
            return File.Exists(TempFilePath) && new FileInfo(TempFilePath).Length > 0;
        }

        public void InsertExcel(Stamp stamp)
        {
            // Stamps are only collected in the list.
            Stamps.Add(stamp);
        }

        /// <summary>
        /// 生成签批文字（签名人、时间）；无签名人时返回空，SignCertificateLength 为 0
        /// </summary>
        public string ToolsServlet()
        {
            if (string.IsNullOrEmpty(SignPersonName))
            {
                ErrorReason = "没有签名人";
                SignCertificateLength = 0;
                return "";
            }
            // The time is server local time to the second. For signer "Signer", the text has 6 + 1
            // + 19 = 26 characters, so SignCertificateLength becomes 26.
            string strInfo = SignPersonName + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            SignCertificateLength = strInfo.Length;
            return strInfo;
        }

        public void PutWord(string strText)
        {
            // Text is appended, so repeated calls build up in call order.
            Content += strText;
        }

        /// <summary>
        /// 临时文件存回文档
        /// </summary>
        public void DbFileBlobUpload(string id)
        {
            // The UploadInfoId folder is created when missing, and an existing stored file is
            // replaced.
            string strPath = BlobPath(id);
            Directory.CreateDirectory(Path.GetDirectoryName(strPath));
            File.Copy(TempFilePath, strPath, true);
        }

        /// <summary>
        /// 文档替换：values = [原名, 新归档路径（相对于归档目录）, 临时文件, 文档号, 类别, 原名]；
        /// 临时文件存为新归档文件并存回文档
        /// </summary>
        public void DbFileBlobReplace(string[] values)
        {
            // Only values[1] to values[3] are used. values[1] is joined to the archive path by
            // plain concatenation.
            string strNewPath = SimDiySet.UserPdfPath() + values[1];
            Directory.CreateDirectory(Path.GetDirectoryName(strNewPath));
            File.Copy(values[2], strNewPath, true);
            // TempFilePath is switched to the given file before the upload, so DbFileBlobUpload
            // copies this file, and later calls on the object use it too.
            TempFilePath = values[2];
            DbFileBlobUpload(values[3]);
        }
    }
}

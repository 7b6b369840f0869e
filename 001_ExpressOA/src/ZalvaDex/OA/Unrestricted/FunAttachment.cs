/*
 * Saves one uploaded editor file under the web root in upload/news/{deptId}/, choosing a file name
 * not yet used. In "OSS" mode it copies the file to object storage under the same relative key,
 * then inserts an org_attachment row and returns the saved name. The local file is written before
 * the copy and the insert.
 */
using Brasator.FlowCore.Data;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Data.SqlClient;
using ZalvaDex.Code;
using ZalvaDex.Define;

namespace ZalvaDex.OA.Unrestricted
{
    /// <summary>
    /// 文章编辑器上传的文件：存于网站根目录下的上传目录（SYS_PARA.UPLOAD_PATH + SYS_PARA.NEWS/部门编号/），
    /// 对象存储启用时另存一份（同一 key），并记入附件表 org_attachment（视图 OFFICE_CMS_ATTACHMENT）
    /// </summary>
    public static class FunAttachment
    {
        /// <summary>
        /// 上传方式：启用了对象存储时为 "OSS"，否则为 "LOCAL"
        /// </summary>
        public static string GetUploadMode()
        {
            return Tools.UploadStorage;
        }

        /// <summary>
        /// 保存上传的文件，返回保存的文件名（目录中已有同名文件时在名称后加序号）。
        /// 附件记录的类型为 officeType，attachment_id 为所属文章 lngListId（0 为尚未归属文章）；
        /// module、typeName、subject、intIsPublic 与 intUploadModule 只说明来源，不另记录
        /// </summary>
        public static string FileAttach(string module, int deptId, long userId, string postUser, string uploadMode, string officeType, string typeName, string subject,
            int intIsPublic, int intUploadModule, long lngListId, Stream stream, string fileName)
        {
            // Needs a live HTTP context to resolve the web root; outside a request, HttpContext is
            // null and this line throws.
            IWebHostEnvironment environment = new HttpContextAccessor().HttpContext.RequestServices.GetRequiredService<IWebHostEnvironment>();
            // One relative path serves as the disk folder, the storage key prefix and file_path:
            // deptId 5 gives upload/news/5/.
            string strDir = SYS_PARA.UPLOAD_PATH + SYS_PARA.NEWS + "/" + deptId + "/";
            string strPhyDir = Path.Combine(environment.WebRootPath, strDir);
            Directory.CreateDirectory(strPhyDir);

            // Tries name_1, name_2 and so on until no file has that name: if report.pdf exists,
            // the file becomes report_1.pdf, and if that also exists, report_2.pdf.
            string strName = Tools.GetFileName(fileName);
            for (int i = 1; File.Exists(Path.Combine(strPhyDir, strName)); i++)
            {
                strName = Path.GetFileNameWithoutExtension(Tools.GetFileName(fileName)) + "_" + i + Path.GetExtension(fileName);
            }
            string strPath = Path.Combine(strPhyDir, strName);
            // CreateNew throws, rather than overwriting, if a file with this name appeared after
            // the existence check.
            using (FileStream fileStream = new FileStream(strPath, FileMode.CreateNew))
            {
                stream.CopyTo(fileStream);
            }

            // Only the exact string "OSS" triggers the storage copy; the client is disposed after
            // this single upload.
            if (uploadMode == "OSS")
            {
                using Amazon.S3.AmazonS3Client client = Tools.GetOssClient();
                new OSS().OssUploadDir(client, SYS_PARA.OSS_BUCKET, strDir + strName, strPath);
            }

            // Extensions the provider does not know are recorded as application/octet-stream.
            if (!new FileExtensionContentTypeProvider().TryGetContentType(strName, out string strContentType))
            {
                strContentType = "application/octet-stream";
            }
            // attachment_id and user_id are sent as strings, and content_length is read back from
            // the file just written.
            SqlHelper.ExecuteNonQuery(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "INSERT INTO org_attachment (attachment_id, file_guid, attach_type, name, file_path, content_type, content_length, user_id, user_name)" +
                " VALUES (@attachment_id, @file_guid, @attach_type, @name, @file_path, @content_type, @content_length, @user_id, @user_name)",
                new SqlParameter("@attachment_id", lngListId.ToString()), new SqlParameter("@file_guid", Guid.NewGuid().ToString()),
                new SqlParameter("@attach_type", officeType), new SqlParameter("@name", strName), new SqlParameter("@file_path", strDir + strName),
                new SqlParameter("@content_type", strContentType), new SqlParameter("@content_length", new FileInfo(strPath).Length),
                new SqlParameter("@user_id", userId.ToString()), new SqlParameter("@user_name", postUser ?? ""));
            return strName;
        }
    }
}

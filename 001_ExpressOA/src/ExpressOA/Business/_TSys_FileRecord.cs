/*
 * Records a file uploaded by the system as a row in org_attachment. Each row gets a new guid, the
 * file name stripped of directories, a path under "files/", the lower-cased content type and size,
 * and the uploader's login, name and IP from the current HTTP request. Without a request, those
 * three user columns are stored as NULL.
 */
using System.Security.Claims;
using Brasator.FlowCore.Data;
using FlowCore;
using Microsoft.Data.SqlClient;

namespace ExpressOA.Business
{
    /// <summary>
    /// 系统上传的文件（_Directory.SYS_FILE_UPLOAD 下）记入附件表 org_attachment（类型 richtext，附件编码 sys_file）
    /// </summary>
    public class _TSys_FileRecord
    {
        /// <summary>
        /// 记入一个文件：strUrl 为其相对上传目录的路径，strFileName 为上传时的文件名，strFileType 为其类型（MIME）；
        /// 用户为当前登录的用户
        /// </summary>
        public void Add(string strUrl, string strFileName, long lngLength, string strFileType)
        {
            // May be null outside a request; the parameters below use ?. so that the insert still
            // runs.
            HttpContext httpContext = ExpressOA.Code.Context.HttpContext;
            // The attachment_id and attach_type columns are fixed literals for every row.
            // file_guid is a fresh 32-hex-digit guid. The file name is reduced with
            // Path.GetFileName, and file_path gets the "files/" prefix. Each user value is cast to
            // object so that ?? can fall back to DBNull.Value.
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text,
                "INSERT INTO org_attachment (attachment_id, file_guid, attach_type, name, file_path, content_type, content_length, user_id, user_name, add_ip)" +
                " VALUES ('sys_file', @file_guid, 'richtext', @name, @file_path, @content_type, @content_length, @user_id, @user_name, @add_ip)",
                new SqlParameter("@file_guid", Guid.NewGuid().ToString("N")), new SqlParameter("@name", Path.GetFileName(strFileName ?? "")),
                new SqlParameter("@file_path", "files/" + strUrl), new SqlParameter("@content_type", strFileType.ToLowerInvariant()),
                new SqlParameter("@content_length", lngLength),
                new SqlParameter("@user_id", (object)httpContext?.User.FindFirstValue(ClaimTypes.NameIdentifier) ?? DBNull.Value),
                new SqlParameter("@user_name", (object)httpContext?.User.FindFirstValue(ClaimTypes.GivenName) ?? DBNull.Value),
                new SqlParameter("@add_ip", (object)httpContext?.Connection.RemoteIpAddress?.ToString() ?? DBNull.Value));
        }
    }
}

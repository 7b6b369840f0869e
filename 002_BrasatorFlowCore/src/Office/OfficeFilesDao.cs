using System;
using System.Data;
using System.Data.Common;
using Brasator.FlowCore.Data;
using Dapper;
using Npgsql;
using MySqlConnector;
using Amazon.S3.Model;
using Amazon.S3;
using FlowCore;
using Microsoft.Data.SqlClient;

namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// 公文附件数据访问类
    /// </summary>
    public class OfficeFilesDao
    {
        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        private static void Execute(string sql, params SqlParameter[] parameters)
        {
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, sql, parameters);
        }

        private static SqlParameter Param(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// 时间参数（timestamp without time zone）
        /// </summary>
        private static SqlParameter Param(string name, DateTime value)
        {
            return new SqlParameter(name, SqlDbType.DateTime2) { Value = value };
        }

        /// <summary>
        /// 根据编码存在性
        /// </summary>
        public static bool ExistsAttachmentId(string attachmentId) => Convert.ToInt32(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
            "SELECT count(*) FROM org_attachment WHERE attachment_id = @attachment_id AND delete_flag = false", Param("@attachment_id", attachmentId))) > 0;

        /// <summary>
        /// 根据编码查询（返回DataTable）
        /// </summary>
        public static DataTable SelectByAttachmentId(string attachmentId) => Query("SELECT * FROM org_attachment WHERE attachment_id = @attachment_id AND delete_flag = false ORDER BY id",
            Param("@attachment_id", attachmentId));

        /// <summary>
        /// 根据编码查询（返回DataTable）
        /// </summary>
        public static DataTable SelectRichtextImageByAttachmentId(string attachmentId) => Query("SELECT * FROM org_attachment WHERE attachment_id = @attachment_id AND attach_type = 'richtext' AND delete_flag = false ORDER BY id",
            Param("@attachment_id", attachmentId));
        
        /// <summary>
        /// 根据编号查询（返回DataTable）
        /// </summary>
        public static DataTable SelectByFileGuid(string fileGuid) => Query("SELECT * FROM org_attachment WHERE file_guid = @file_guid AND delete_flag = false", Param("@file_guid", fileGuid));

        /// <summary> 
        /// 插入
        /// </summary>
        public static void Insert(OfficeFilesData data) => Execute("INSERT INTO org_attachment (attachment_id, file_guid, attach_type, name, file_path, content_type, content_length, user_id, user_name, dept_name, add_time, add_ip, delete_flag)" +
            " VALUES (@attachment_id, @file_guid, @attach_type, @name, @file_path, @content_type, @content_length, @user_id, @user_name, @dept_name, @add_time, @add_ip, @delete_flag)",
            Param("@attachment_id", data.AttachmentId), Param("@file_guid", Guid.NewGuid().ToString("N")), Param("@attach_type", data.AttachType), Param("@name", data.Name),
            Param("@file_path", OfficeStorage.GetRelativePath(data.AttachType, data.AttachmentId, data.Name)), Param("@content_type", data.ContentType),
            Param("@content_length", data.ContentLength), Param("@user_id", data.UserId), Param("@user_name", data.UserName), Param("@dept_name", data.DeptName),
            Param("@add_time", data.AddTime == default ? DateTime.Now : data.AddTime), Param("@add_ip", data.AddIp), Param("@delete_flag", data.DeleteFlag));

        /// <summary> 
        /// 删除（根据编码）
        /// </summary>
        public static void Delete(string attachmentId) => Execute("UPDATE org_attachment SET delete_flag = true WHERE attachment_id = @attachment_id", Param("@attachment_id", attachmentId));

        /// <summary> 
        /// 删除附近中的单独附件（根据编码和文件名）
        /// </summary>
        public static void DeleteSingleAttach(string attachmentId, string fileName) => Execute("UPDATE org_attachment SET delete_flag = true WHERE attachment_id = @attachment_id AND name = @name",
            Param("@attachment_id", attachmentId), Param("@name", fileName));

        /// <summary> 
        /// 清理WEB_OFFICE_FILES表和文件表(根据编码）
        /// </summary>
        public static void Clearup(string attachmentId) => Execute("DELETE FROM org_attachment WHERE attachment_id = @attachment_id", Param("@attachment_id", attachmentId));

        /// <summary> 
        /// 清理WEB_OFFICE_FILES表和文件表(根据编码和文件名）
        /// </summary>
        public static void ClearupSingleAttach(string attachmentId, string fileName) => Execute("DELETE FROM org_attachment WHERE attachment_id = @attachment_id AND name = @name",
            Param("@attachment_id", attachmentId), Param("@name", fileName));

        /// <summary>
        /// S3Compatible oss上传附件附加数据插入确认（全部上传完成）
        /// </summary>
        public static void S3CompatibleUploadConfirmDone(string attachmentId, string attachType) => Execute("UPDATE org_attachment SET attach_type = @attach_type WHERE attachment_id = @attachment_id AND delete_flag = false",
            Param("@attachment_id", attachmentId), Param("@attach_type", attachType));
    }
}

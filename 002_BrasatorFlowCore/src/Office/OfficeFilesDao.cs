using System.Data;
using System.Data.Common;
using Brasator.FlowCore.Data;
using Dapper;
using Npgsql;
using MySqlConnector;
using Amazon.S3.Model;
using Amazon.S3;

namespace Brasator.FlowCore.Office
{
    /// <summary>
    /// 公文附件数据访问类
    /// </summary>
    public class OfficeFilesDao
    {
        /// <summary>
        /// 根据编码存在性
        /// </summary>
        public static bool ExistsAttachmentId(string attachmentId) => true;

        /// <summary>
        /// 根据编码查询（返回DataTable）
        /// </summary>
        public static DataTable SelectByAttachmentId(string attachmentId) => null!;

        /// <summary>
        /// 根据编码查询（返回DataTable）
        /// </summary>
        public static DataTable SelectRichtextImageByAttachmentId(string attachmentId) => null!;
        
        /// <summary>
        /// 根据编号查询（返回DataTable）
        /// </summary>
        public static DataTable SelectByFileGuid(string fileGuid) => null!;

        /// <summary> 
        /// 插入
        /// </summary>
        public static void Insert(OfficeFilesData data){}

        /// <summary> 
        /// 删除（根据编码）
        /// </summary>
        public static void Delete(string attachmentId){}

        /// <summary> 
        /// 删除附近中的单独附件（根据编码和文件名）
        /// </summary>
        public static void DeleteSingleAttach(string attachmentId, string fileName){}

        /// <summary> 
        /// 清理WEB_OFFICE_FILES表和文件表(根据编码）
        /// </summary>
        public static void Clearup(string attachmentId){}

        /// <summary> 
        /// 清理WEB_OFFICE_FILES表和文件表(根据编码和文件名）
        /// </summary>
        public static void ClearupSingleAttach(string attachmentId, string fileName){}

        /// <summary>
        /// S3Compatible oss上传附件附加数据插入确认（全部上传完成）
        /// </summary>
        public static void S3CompatibleUploadConfirmDone(string attachmentId, string attachType){}
    }
}

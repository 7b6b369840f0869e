using System.Collections.Generic;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// Listing of stored files. OfficeFilesList is not initialised, so a result built without
    /// setting it has a null list instead of an empty one.
    /// </summary>
    public class OfficeQueryFilesResult
    {
        /// <summary>
        /// 返回码，01成功
        /// </summary>
        public string ReturnCode { set; get; }

        /// <summary>
        /// 文件列表
        /// </summary>
        public List<OfficeFileItem> OfficeFilesList { set; get; }

        /// <summary>
        ///  错误消息
        /// </summary>
        public string ErrorMessage { set; get; }

        /// <summary>
        /// 处理总毫秒数
        /// </summary>
        public string TotalMilliseconds { set; get; }


    }

    /// <summary>
    /// One stored entry, which may be a file or a folder. AttachId is a long, while AttachmentId
    /// and AttachType are strings. AddTime and ContentLength are nullable, so consumers must handle
    /// missing values. DeleteFlag defaults to false.
    /// </summary>
    public class OfficeFileItem
    {
        /// <summary>
        /// 附件编号
        /// </summary>
        public long AttachId { set; get; }

        /// <summary>
        /// 文件类型，1：文件，2：文件夹
        /// </summary>
        public string AttachType { set; get; }

        /// <summary>
        /// 附件编号
        /// </summary>
        public string AttachmentId { set; get; }

        /// <summary>
        /// 原名称
        /// </summary>
        public string Name { set; get; }

        /// <summary>
        /// 上传人账号
        /// </summary>
        public string UserId { set; get; }

        /// <summary>
        /// 上传人名称
        /// </summary>
        public string UserName { set; get; }

        /// <summary>
        /// 部门
        /// </summary>
        public string DeptName { set; get; }

        /// <summary>
        /// 上传时间
        /// </summary>
        public System.DateTime? AddTime { set; get; }

        /// <summary>
        /// 上传IP
        /// </summary>
        public string AddIp { set; get; }

        /// <summary>
        /// MIME Type
        /// </summary>
        public string ContentType { set; get; }

        /// <summary>
        /// 长度
        /// </summary>
        public long? ContentLength { set; get; }

        /// <summary>
        /// 文件GUID
        /// </summary>
        public string FileGuid { set; get; }

        /// <summary>
        /// 是否删除
        /// </summary>
        public bool DeleteFlag { set; get; }


    }
}

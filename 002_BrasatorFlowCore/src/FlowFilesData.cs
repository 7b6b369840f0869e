using System;
using System.Dynamic;
using System.Xml.Serialization;

namespace Brasator.FlowCore
{
    /// <summary>
    /// One attachment record per uploaded file. AttachId is the numeric key; AttachmentId is a
    /// separate string holding the file's location, so the two must not be swapped. ContentLength
    /// is a long, so sizes past 2 GB fit. DeleteFlag marks a record as deleted without removing it.
    /// </summary>
    public class FlowFilesData
    {
        /// <summary>
        /// Attachid
        /// </summary>
        public long AttachId { get; set; }

        /// <summary>
        /// 附件类型
        /// </summary>
        public string AttachType { get; set; }

        /// <summary>
        /// 附件位置
        /// </summary>
        public string AttachmentId { get; set; }

        /// <summary>
        /// 附件名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 上传人
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 上传人姓名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 用户部门
        /// </summary>
        public string DeptName { get; set; }

        /// <summary>
        /// 上传日期
        /// </summary>
        public DateTime AddTime { get; set; }

        /// <summary>
        /// 上传IP
        /// </summary>
        public string AddIp { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// 文件大小
        /// </summary>
        public long ContentLength { get; set; }

        /// <summary>
        /// 删除标志
        /// </summary>
        public bool DeleteFlag { get; set; }

        /// <summary>
        /// 文件编号（附件表 file_guid）
        /// </summary>
        public string FileGuid { get; set; }
        /// <summary>
        /// Empty constructor leaves every string null, AttachId and ContentLength at zero and
        /// AddTime at DateTime.MinValue.
        /// </summary>
        public FlowFilesData()
        {
        }
    }
}

/*
 * Builds an attachment's disk path under the directory that WorkflowStorage gives for the id;
 * Path.GetFileName keeps only the last segment, so "a/b.pdf" becomes "b.pdf".
 */
using Brasator.FlowCore;

namespace ExpressOA.Code
{
    /// <summary>
    /// 附件在磁盘上的位置
    /// </summary>
    public static class JavaHelperSystem
    {
        /// <summary>
        /// 流程附件文件的全路径：文件编号（file_guid）目录下的文件名
        /// </summary>
        public static string AttachmentDiskName(string attachmentId, string fileName)
        {
            return Path.Combine(WorkflowStorage.GetSavedPath(attachmentId), Path.GetFileName(fileName ?? ""));
        }
    }
}

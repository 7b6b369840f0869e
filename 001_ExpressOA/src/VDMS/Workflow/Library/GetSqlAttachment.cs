using Brasator.FlowCore.Office;

namespace VDMS.Workflow.Library
{
    /// <summary>
    /// 案卷的文件
    /// </summary>
    public class GetSqlAttachment
    {
        /// <summary>
        /// 案卷编号（附件编号）下的文件（表 org_attachment 的各列）
        /// </summary>
        public static DataTable GetTeam(string guid)
        {
            return OfficeFilesDao.SelectByAttachmentId(guid ?? "");
        }
    }
}

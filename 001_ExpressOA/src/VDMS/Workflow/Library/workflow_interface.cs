/*
 * DeleteCase clears the shared-area storage under the attachment id that GetGuid builds from the
 * sheet name plus the id.
 */
using Brasator.FlowCore.Office;

namespace VDMS.Workflow.Library
{
    /// <summary>
    /// 单据的工作流案卷：案卷编号为单据名加单据编号（如 Plan12），即单据共享区域的附件编号（表 org_attachment）
    /// </summary>
    public class workflow_interface
    {
        /// <summary>
        /// 删除单据的案卷：共享区域的文件与其记录
        /// </summary>
        public void DeleteCase(string sheet, string id)
        {
            OfficeStorage.ClearupByAttachmendId(GetGuid(sheet, id));
        }

        /// <summary>
        /// 单据的案卷编号
        /// </summary>
        public string GetGuid(string sheet, string id)
        {
            // The parts are joined with no separator, so sheet "Plan1" with id "2" and sheet
            // "Plan" with id "12" give the same id.
            return sheet + id;
        }
    }
}

/*
 * Holds an attachment code and record identifiers, and removes all files filed under that code
 * through OfficeStorage.
 */
using Brasator.FlowCore.Office;

namespace ExpressOA.Code
{
    /// <summary>
    /// 删除记录的附件：strFileName 为附件编码（org_attachment.attachment_id），strPostType、strPostFlag 为记录的类别与编号
    /// </summary>
    public class Attach
    {
        /// <summary>
        /// The attachment code passed to OfficeStorage when deleting.
        /// </summary>
        public string strFileName { get; set; }

        /// <summary>
        /// The record number.
        /// </summary>
        public string strPostFlag { get; set; }

        /// <summary>
        /// The record category.
        /// </summary>
        public string strPostType { get; set; }

        /// <summary>
        /// 删除附件编码下的全部文件及其记录
        /// </summary>
        public void DeleteAttach()
        {
            // Null or blank codes do nothing.
            if (!string.IsNullOrWhiteSpace(strFileName))
            {
                // Trimmed so that stray spaces from form input still match the stored code.
                OfficeStorage.ClearupByAttachmendId(strFileName.Trim());
            }
        }
    }
}

/*
 * Gives the download address of an attachment in org_attachment found by file_guid. Before
 * returning the address, it grants the current user access to the attachment through
 * OfficeFileAccessId, so the grant and the address come from the same lookup.
 */
using Brasator.FlowCore.Office;
using ExpressFlow.Shared.Interfaces;

namespace ExpressFlow.Data
{
    /// <summary>
    /// 表单附件：文件在附件表 org_attachment 中，经 /office/attach/download 下载
    /// </summary>
    public partial class WFManager
    {
        /// <summary>
        /// Login account under which OfficeFileAccessId records access.
        /// </summary>
        private readonly string strUserId;

        /// <summary>
        /// userId 为当前用户的登录帐号（附件的用户编号）
        /// </summary>
        public WFManager(string userId)
        {
            strUserId = userId;
        }

        /// <summary>
        /// 附件（file_guid）的下载地址，同时允许当前用户打开它；没有该附件时返回 false
        /// </summary>
        public bool GetAttachmentData(string strAttachId, out IWonderAttach wonderAttach)
        {
            // A null or empty id skips the query and leads to false.
            DataTable dtb = string.IsNullOrEmpty(strAttachId) ? new DataTable() : OfficeFilesDao.SelectByFileGuid(strAttachId);
            if (dtb.Rows.Count == 0)
            {
                wonderAttach = null;
                return false;
            }
            // Access is granted by attachment_id, while the address below uses file_guid.
            OfficeFileAccessId.Add(strUserId, Convert.ToString(dtb.Rows[0]["attachment_id"]));
            // The guid is URL-escaped, so "a b" becomes "a%20b".
            wonderAttach = new WonderAttach { DownloadUrl = "/office/attach/download?guid=" + Uri.EscapeDataString(Convert.ToString(dtb.Rows[0]["file_guid"])) };
            return true;
        }

        /// <summary>
        /// Private type handed out only through IWonderAttach.
        /// </summary>
        private class WonderAttach : IWonderAttach
        {
            public string DownloadUrl { get; set; }
        }
    }
}

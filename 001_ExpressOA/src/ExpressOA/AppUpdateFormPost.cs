/*
 * Runs the steps that follow a signature submission, each through the same BMETrans so they share
 * its transaction, run id and sign id. SaveExtendedData records the signature in the run's JSON
 * form data, and OperateAttachmentFormat writes the signer's role and remark on the sign row.
 * FlowAttachData copies the preview image into workflow storage and registers it as a run
 * attachment, reading the signer from that sign row. DoAfterFormPost confirms that the sign row
 * belongs to the run.
 */
using Brasator.FlowCore;
using ExpressFlow.Data;
using ExpressFlow.Shared;
using ExpressFlow.Shared.Objects;
using Microsoft.Extensions.Localization;

namespace ExpressOA
{
    /// <summary>
    /// 签章提交后在同一事务中的各步：表单数据、签章说明、流程附件与检查
    /// </summary>
    public static class AppUpdateFormPost
    {
        /// <summary>
        /// 签章记入表单数据（org_flow_run_data）：控件的值为签章时间，&lt;控件&gt;_SignId 为签章编号，&lt;控件&gt;_Url 为图片的下载地址；保存后返回 true
        /// </summary>
        public static bool SaveExtendedData(BMETrans trans, WFManager wfManager, long runId, int type, string itemId, ref string extendedItemData, List<string> listUrl, int signId)
        {
            // The control's own key gets the current local time; for an image control that key is
            // "<id>_AttachId". Example: item "sig1" with sign id 42 and URLs u1 and u2 gives sig1
            // = the time, sig1_SignId = "42" and sig1_Url = "u1,u2".
            extendedItemData = DataHelper.JsonReplace(extendedItemData, FormDesign.GetItemDataName(type, itemId), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            extendedItemData = DataHelper.JsonReplace(extendedItemData, itemId + "_SignId", signId.ToString());
            // A null URL list stores an empty string.
            extendedItemData = DataHelper.JsonReplace(extendedItemData, itemId + "_Url", string.Join(",", listUrl ?? new List<string>()));
            // Through ref, the caller sees the updated JSON even when no row is saved. The result
            // is true only when the statement affects at least one row.
            return trans.Execute(FormService.SAVE_ITEM_DATA, ("0", runId), ("1", extendedItemData)) > 0;
        }

        /// <summary>
        /// 签章说明：按格式（itemBodyContent）写成“身份: 控件”，记入本事务的签章（签章人身份与说明）
        /// </summary>
        public static void OperateAttachmentFormat(BMETrans trans, ExtendedOperateData extendedOperateData)
        {
            // itemBodyContent is used as the format and then replaced by its own result, so a
            // second call would format text that is already formatted. With "{0}: {1}", the role
            // "Approver" and the control "sig1", the result is "Approver: sig1".
            extendedOperateData.itemBodyContent = string.Format(extendedOperateData.itemBodyContent, extendedOperateData.initiatorName, extendedOperateData.itemUniqueName);
            // The row is chosen by the transaction's SignId, not by anything in
            // extendedOperateData.
            trans.Execute("UPDATE org_flow_sign SET user_type = @user_type, remark = @remark WHERE sign_id = @sign_id",
                ("user_type", extendedOperateData.initiatorName), ("remark", extendedOperateData.itemBodyContent), ("sign_id", trans.SignId));
        }

        /// <summary>
        /// 签章图片（args[0] 为预览图片的路径）存为流程的公共附件：附件表一行（类型 workflow，附件编码为流程的附件编码
        /// FlowData.AttachmentId，文件在流程附件目录中以其编号命名的目录下，名为“名称.png”），流程尚无附件编码时记上。
        /// 说明已由 OperateAttachmentFormat 记入签章
        /// </summary>
        public static void FlowAttachData(BMETrans trans, WFManager wfManager, long flowId, string attachName, string extendedItemData, FlowFormData formDesignRecord, string format, object[] args)
        {
            // Only args[0] is used. Missing args, an empty path or a file that does not exist make
            // the method return without writing anything.
            string strSourcePath = Convert.ToString(args?.FirstOrDefault());
            if (string.IsNullOrEmpty(strSourcePath) || !File.Exists(strSourcePath))
            {
                return;
            }
            // A new GUID in "N" form (32 hex digits, no dashes) names the storage directory and is
            // stored as file_guid.
            string strAttachmentId = ExpressOA.Data.FlowData.AttachmentId(trans.RunId), strFileGuid = Guid.NewGuid().ToString("N");
            // FilterSpecialChars runs first, then GetFileName keeps only the last path segment, so
            // a name "Contract" gives "Contract.png".
            string strName = Path.GetFileName(FileNameFilter.FilterSpecialChars(attachName ?? "") + ".png");
            string strPath = Path.Combine(Directory.CreateDirectory(WorkflowStorage.GetSavedPath(strFileGuid)).FullName, strName);
            // The preview file is copied, so it stays at its source path.
            File.Copy(strSourcePath, strPath);
            // user_id and user_name come from the sign row joined to org_user. The LEFT JOIN keeps
            // the row with a null user_name when no user matches, and when no sign row matches
            // nothing is inserted even though the file was already copied. file_path is relative,
            // as "guid/name".
            trans.Execute("INSERT INTO org_attachment (attachment_id, file_guid, attach_type, name, file_path, content_type, content_length, user_id, user_name)"
                + " SELECT @attachment_id, @file_guid, 'workflow', @name, @file_path, 'image/png', @content_length, s.user_id, u.user_name"
                + " FROM org_flow_sign s LEFT JOIN org_user u ON u.id::text = s.user_id WHERE s.sign_id = @sign_id",
                ("attachment_id", strAttachmentId), ("file_guid", strFileGuid), ("name", strName), ("file_path", strFileGuid + "/" + strName),
                ("content_length", new FileInfo(strPath).Length), ("sign_id", trans.SignId));
            // The attachment id is written only when the run has none (null or empty), so an
            // existing id is never overwritten.
            trans.Execute("UPDATE org_flow_run SET attachment_id = @attachment_id WHERE run_id = @run_id AND COALESCE(attachment_id, '') = ''",
                ("attachment_id", strAttachmentId), ("run_id", trans.RunId));
        }

        /// <summary>
        /// 提交后的检查：本事务的签章已记入该流程；否则返回提示
        /// </summary>
        public static string DoAfterFormPost(BMETrans trans, WFManager wfManager, long runId, IStringLocalizer stringLocalizer)
        {
            // Scalar returns null when no row matches, which yields the localized
            // "esign_not_saved" text. An empty string means the check passed.
            return trans.Scalar("SELECT 1 FROM org_flow_sign WHERE sign_id = @sign_id AND run_id = @run_id", ("sign_id", trans.SignId), ("run_id", runId)) == null
                ? stringLocalizer["esign_not_saved"].Value : string.Empty;
        }
    }
}

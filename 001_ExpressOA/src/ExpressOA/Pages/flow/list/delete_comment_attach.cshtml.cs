/*
 * Deletes a comment attachment of a workflow run, given by run id and guid, and reports the
 * outcome through strResponse. A PrivAuth role member may always delete. Any other user must match
 * a flow_run_prcs row on the step of the attachment's flow_run_feedback row, either by comma-list
 * membership or by the ALL_DEPT or ORG_DEPT values. After the lookup, deleteSingleAttach removes
 * the row or sets FLAG '1' depending on SaveDesiredDelete. It deletes the disk file when storage
 * is "disk" and the setting is not "2".
 */
using System;
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using ExpressOA.Common;
using ExpressOA.Code;
using ExpressOA.Data;
using ExpressOA.Extensions;

namespace ExpressOA.Pages.flow.list
{
    [Authorize]
    [ValidateAntiForgeryToken]
    public class delete_comment_attachModel : PageModel
    {
        private readonly IStringLocalizer<delete_comment_attachModel> _stringLocalizer;

        public delete_comment_attachModel(IStringLocalizer<delete_comment_attachModel> stringLocalizer)
        {
            _stringLocalizer = stringLocalizer;
        }

        /// <summary>
        /// url: delete_comment_attach.aspx?run_id={Request["run_id"]}&guid={Request["guid"]}
        /// </summary>
        [BindProperty(Name = "run_id", SupportsGet = true)]
        public long longRunId { get; set; }

        /// <summary>
        /// The guid identifies the row in flow_run_feedback through its ATTACHMENT_ID column.
        /// </summary>
        [BindProperty(Name = "guid", SupportsGet = true)]
        public string? strGuid { get; set; }

        /// <summary>
        ///  $('#div-result').text(response); 
        /// </summary>
        public string strResponse { get; set; }

        public void OnGet()
        {
            int intUserId = this.GetOnlineUserId();
            // 防禁止越级
            string strSql;
            List<Common.SqlParameter> listParameters;
            bool pFlag;
            // Role holders bypass the ownership query entirely.
            if (User.IsInRole(SecurityAdmin.PrivAuth))    // 有授权删除附件的权限
            {
                pFlag = true;
            }
            else
            {
                // Surrounding both the id and the stored list with commas forces whole-entry
                // matches. For example, user 5 searches ',5,' in ',15,5,' and finds it at the
                // second entry, but would not match ',15,' alone.
                strSql = @"SELECT
                    COUNT(FP.USER_ID) AS PRCS_FLAG
                FROM
                    flow_run_prcs AS FP
                    INNER JOIN flow_run_feedback AS FF ON FP.RUN_ID = FF.RUN_ID
                    AND FP.PRCS_ID = FF.PRCS_ID
                    AND FF.ATTACHMENT_ID = @ATTACHMENT_ID
                WHERE
                    FP.RUN_ID = @RUN_ID
                    AND(
                        CHARINDEX(',' + @USER_ID + ',', ',' + FP.USER_ID + ',', 0) > 0
                        OR FP.USER_ID = 'ALL_DEPT'
                        OR FP.USER_ID = 'ORG_DEPT'
                    ) ";
                listParameters = new List<Common.SqlParameter>
                {
                    new Common.SqlParameter("@RUN_ID", longRunId),
                    new Common.SqlParameter("@USER_ID", intUserId.ToString()),
                    new Common.SqlParameter("@ATTACHMENT_ID", strGuid!)
                };
                pFlag = Convert.ToInt32(FlowData.ExecuteScalar(HttpContext, System.Data.CommandType.Text, strSql, listParameters)) > 0;
            }

            // A failed check returns the comment-attachment denial notice and performs no lookup
            // or deletion.
            if (!pFlag)
            {
                strResponse = this.Notice().PrcsNotEditCommmentAttachment;   // "当前办理人无会签意见附件删除权限！"
                return;
            }

            // 删除附件

            strSql = @"SELECT ATTACHMENT_ID, ATTACHMENT_NAME
                        FROM flow_run_feedback
                        WHERE RUN_ID = @RUN_ID
                        AND ATTACHMENT_ID = @ATTACHMENT_ID";
            listParameters = new List<Common.SqlParameter>
                    {
                        new Common.SqlParameter("@RUN_ID", longRunId),
                        new Common.SqlParameter("@ATTACHMENT_ID", strGuid!)
                    };
            DataView dv = FlowData.ExecuteDataView(HttpContext, System.Data.CommandType.Text, strSql, listParameters);
            // No matching feedback row ends the request with no response text set.
            if (dv.Count == 0)
            {
                return;
            }

            string strAttachmentId = dv[0]["ATTACHMENT_ID"].ToString();
            string strAttachmentName = dv[0]["ATTACHMENT_NAME"].ToString();
            deleteSingleAttach(strAttachmentId, strAttachmentName);
        }

        /// <summary>
        /// 从硬盘上删除单个附件
        /// </summary>
        /// <param name="attachmentId"></param>
        /// <param name="fileName"></param>
        private void deleteSingleAttach(string attachmentId, string fileName)
        {
            string strSql;
            List<Common.SqlParameter> listParameters;
            // An empty attachment name aborts before the delete or flag update, leaving
            // strResponse unset.
            if (string.IsNullOrEmpty(fileName))
                return;

            // 更新数据库
            Sys sys = new(HttpContext);
            // The setting is compared as text. "" or "0" means a real delete, any other value
            // means a soft delete via FLAG '1', and "2" also keeps the file.
            string strSaveDesiredDelete = sys.SaveDesiredDelete;
            if (strSaveDesiredDelete == "" || strSaveDesiredDelete == "0")
            {
                strSql = @"delete from flow_run_feedback
                            where RUN_ID = @RUN_ID
                            and ATTACHMENT_ID = @ATTACHMENT_ID";
                listParameters = new List<Common.SqlParameter>
                    {
                        new Common.SqlParameter("@RUN_ID", longRunId),
                        new Common.SqlParameter("@ATTACHMENT_ID", strGuid!)
                    };
                // The row is matched by the bound strGuid, the same value OnGet used when it found
                // this attachment.
                FlowData.ExecuteNonQuery(HttpContext, System.Data.CommandType.Text, strSql, listParameters);
            }
            else    // 仅标记为已删除
            {
                strSql = @"update flow_run_feedback
                            set FLAG = '1'
                            where RUN_ID = @RUN_ID
                            and ATTACHMENT_ID = @ATTACHMENT_ID";
                listParameters = new List<Common.SqlParameter>
                    {
                        new Common.SqlParameter("@RUN_ID", longRunId),
                        new Common.SqlParameter("@ATTACHMENT_ID", strGuid!)
                    };
                FlowData.ExecuteNonQuery(HttpContext, System.Data.CommandType.Text, strSql, listParameters);
            }


            // 删除硬盘上的实际附件
            string? strAttachmentName = fileName;
            // Only disk storage has a file to remove, and the setting "2" preserves it even then.
            if (sys.Storage == "disk" && !strSaveDesiredDelete.Equals("2"))
            {
                // The disk name combines the attachment id and original name, which is why OnGet
                // passes both columns.
                strAttachmentName = JavaHelperSystem.AttachmentDiskName(attachmentId, fileName);
                Utility.DeleteFile(HttpContext, strAttachmentName);
            }

            // Reached after either database branch, so a soft delete also reports the attachment
            // as deleted.
            strResponse = this.Notice().AttachmentDeleted;   // "附件已删除";
        }
    }
}

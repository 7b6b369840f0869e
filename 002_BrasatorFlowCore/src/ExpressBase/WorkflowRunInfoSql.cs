/*
 * Fills a WorkflowRunInfo for the page where a work is handled. GetRunInfo loads the work and its
 * flow through RunRow, then asks StepRow for the row the user is working on. If there is none, it
 * falls back to the work's live or latest row. When the user does hold a live row, opening the
 * page also marks that user's unopened rows of the arrival as started, so the call writes to
 * org_flow_run_prcs as well as reading. Step settings, attachment rights and the names of the
 * form's image and rich-text controls are then copied onto info. SetApprovalInfo is a separate
 * lookup of the step's approval field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Brasator.FlowCore;

namespace ExpressBase
{
    /// <summary>
    /// 办理页面的工作信息（WorkflowRunInfo）：工作与流程、该用户在办的步骤（没有时为工作当前或最近的步骤）及其设定
    /// </summary>
    public class WorkflowRunInfoSql
    {
        /// <summary>
        /// 工作与所属流程
        /// </summary>
        internal static DataRow RunRow(long runId)
        {
            // Only rows with delete_flag 0 match, so a deleted work gives no row, the method
            // returns null, and GetRunInfo reports this as an error.
            DataTable dtb = WorkflowSql.Query("SELECT r.*, t.flow_name, t.flow_type, t.flow_doc, t.flow_desc, t.rule_other, t.form_id FROM org_flow_run r"
                + " JOIN org_flow_type t ON t.flow_id = r.flow_id WHERE r.run_id = @run_id AND r.delete_flag = 0", WorkflowSql.Param("@run_id", runId));
            return dtb.Rows.Count > 0 ? dtb.Rows[0] : null;
        }

        /// <summary>
        /// 步骤行连同步骤设定：userId 不为空时取该用户在办的行，否则取工作在办（没有时为最近）的行
        /// </summary>
        internal static DataRow StepRow(long runId, string userId)
        {
            // An empty @user_id drops the filter, so any row of the work qualifies. Otherwise only
            // a live row (op_flag 1) of an unfinished work counts, held directly or through
            // priv_user. The ordering puts a live row before a finished one, then the latest
            // arrival first, then the host row within it, then the lowest id, and LIMIT 1 keeps
            // just that row. The LEFT JOIN keeps the row when the step is missing from the design,
            // with the setting columns left null.
            DataTable dtb = WorkflowSql.Query("SELECT p.prcs_id, p.flow_prcs, p.turn_id, p.op_flag, fp.process_id, fp.prcs_name, fp.allow_back, fp.attach_priv, fp.comment, fp.forms_id,"
                + " fp.forms_title, fp.forms_verify_type, fp.forms_random, fp.prcs_item, fp.auto_item, fp.hidden_item, fp.approval_field"
                + " FROM org_flow_run_prcs p JOIN org_flow_run r ON r.run_id = p.run_id LEFT JOIN org_flow_process fp ON fp.flow_id = r.flow_id AND fp.prcs_id = p.prcs_id"
                + " WHERE p.run_id = @run_id AND (@user_id = '' OR (p.op_flag = '1' AND r.end_time IS NULL AND (p.user_id = @user_id"
                + " OR instr(COALESCE(p.priv_user, ''), ',' || @user_id || ',') > 0))) ORDER BY p.op_flag DESC, p.turn_id DESC, p.host_flag DESC, p.id LIMIT 1",
                WorkflowSql.Param("@run_id", runId), WorkflowSql.Param("@user_id", userId ?? ""));
            return dtb.Rows.Count > 0 ? dtb.Rows[0] : null;
        }

        /// <summary>
        /// Lenient integer read: null, DBNull or text that does not parse all give 0, so "" or
        /// "abc" become 0 and "3" becomes 3.
        /// </summary>
        private static int Int(object value) => value == null || value == DBNull.Value || !int.TryParse(Convert.ToString(value), out int intValue) ? 0 : intValue;

        public static void GetRunInfo(long runId, string userId, WorkflowRunInfo info)
        {
            // The lists are created before the lookup so they are empty rather than null even when
            // the work is missing and the method returns early.
            info.RunId = runId;
            info.ImageControlList = new List<string>();
            info.AttachmentControlList = new Dictionary<string, string>();
            info.RichtextControlList = new List<string>();
            DataRow drRun = RunRow(runId);
            if (drRun == null)
            {
                info.strError = "工作不存在或已删除";
                return;
            }
            info.RunName = Convert.ToString(drRun["run_name"]);
            info.RunTime = Convert.ToDateTime(drRun["create_time"]);
            info.FlowId = Convert.ToInt32(drRun["flow_id"]);
            info.FlowType = Int(drRun["flow_type"]);
            info.AttachmentId = Convert.ToString(drRun["attachment_id"]);
            info.AutoCounter = Convert.ToInt64(drRun["auto_counter"]);
            info.TeamId = Convert.ToInt64(drRun["team_id"]);
            info.RuleOther = Int(drRun["rule_other"]);
            // flow_doc counts as enabled unless it is empty or the text 0; a DBNull converts to an
            // empty string and so reads as disabled.
            info.FlowDoc = Convert.ToString(drRun["flow_doc"]) != "" && Convert.ToString(drRun["flow_doc"]) != "0";
            info.FlowDesc = Convert.ToString(drRun["flow_desc"]);
            DataRow drStep = StepRow(runId, userId);
            // IsOp is true exactly when StepRow found a row for this userId; only then are the
            // rows started and the comment attachment read.
            info.IsOp = drStep != null;
            if (info.IsOp)
            {
                // 经办人打开工作即接收：开始办理；主办方式为“先接收者主办”且还没有主办人时成为主办人
                WorkflowSql.Execute("UPDATE org_flow_run_prcs p SET prcs_flag = 2, prcs_time = localtimestamp, host_flag = CASE WHEN p.top_mode = 1 AND NOT EXISTS"
                    + " (SELECT 1 FROM org_flow_run_prcs h WHERE h.run_id = p.run_id AND h.turn_id = p.turn_id AND h.host_flag = '1') THEN '1' ELSE p.host_flag END"
                    + " WHERE p.run_id = @run_id AND p.turn_id = @turn_id AND p.op_flag = '1' AND p.prcs_flag = 1"
                    + " AND (p.user_id = @user_id OR instr(COALESCE(p.priv_user, ''), ',' || @user_id || ',') > 0)", WorkflowSql.Param("@run_id", runId),
                    WorkflowSql.Param("@turn_id", Convert.ToInt32(drStep["turn_id"])), WorkflowSql.Param("@user_id", userId ?? ""));
            }
            // Without a live row for the user the page still needs step settings, so the
            // unfiltered lookup takes the work's live row or, after the work has ended, its latest
            // row; IsOp stays false.
            drStep ??= StepRow(runId, null);
            if (drStep != null)
            {
                info.PrcsId = Convert.ToInt32(drStep["prcs_id"]);
                info.FlowPrcs = Int(drStep["flow_prcs"]);
                info.PrcsName = Convert.ToString(drStep["prcs_name"]);
                info.AllowBack = Int(drStep["allow_back"]);
                info.AttachPriv = Convert.ToString(drStep["attach_priv"]);
                info.Comment = Int(drStep["comment"]);
                info.FormsId = Int(drStep["forms_id"]);
                info.FormsTitle = Convert.ToString(drStep["forms_title"]);
                info.FormsVerifyType = Convert.ToString(drStep["forms_verify_type"]);
                info.FormsRandom = Convert.ToString(drStep["forms_random"]);
                info.PrcsItem = Convert.ToString(drStep["prcs_item"]);
                info.AutoItem = Convert.ToString(drStep["auto_item"]);
                info.HiddenItem = Convert.ToString(drStep["hidden_item"]);
                // 审批附件：该用户这一次到达的会签意见的附件
                info.CommentAttachmentId = info.IsOp ? Convert.ToString(WorkflowSql.Scalar("SELECT attachment_id FROM org_flow_run_comment WHERE run_id = @run_id"
                    + " AND turn_id = @turn_id AND user_id = @user_id ORDER BY comment_id DESC LIMIT 1", WorkflowSql.Param("@run_id", runId),
                    WorkflowSql.Param("@turn_id", Convert.ToInt32(drStep["turn_id"])), WorkflowSql.Param("@user_id", userId ?? ""))) ?? "" : "";
            }
            // 附件权限未设定时：可查看附件，经办人可上传
            string strPriv = info.AttachPriv ?? "";
            // With no attachment setting, viewing is open to all and uploading to the handler.
            // Otherwise the setting is searched for comma-wrapped tokens, so it has to be stored
            // like ",attach,new," for either flag to be granted.
            info.IsFiles = strPriv == "" || strPriv.Contains(",attach,");
            info.IsFilesUpload = info.IsOp && (strPriv == "" || strPriv.Contains(",new,"));
            info.PrcsItemList = info.PrcsItem;
            info.PrcsItemCheckboxList = string.Empty;
            // 表单的图片控件（img）与富文本（textarea class 含 richtext）
            string strModel = Convert.ToString(WorkflowSql.Scalar("SELECT form_model FROM org_flow_form WHERE form_id = @form_id", WorkflowSql.Param("@form_id", Int(drRun["form_id"])))) ?? "";
            // Matches opening img and textarea tags that have a quoted name attribute; group 1 is
            // the tag and group 2 the name. For example, <textarea class="richtext" name="DATA_5">
            // adds DATA_5 to the rich-text list, while a textarea without richtext in its class is
            // ignored. A form that is not found gives an empty model and no matches.
            foreach (Match match in Regex.Matches(strModel, @"<(img|textarea)\b[^>]*\bname\s*=\s*[""']([^""']+)[""'][^>]*>", RegexOptions.IgnoreCase))
            {
                if (match.Groups[1].Value.Equals("img", StringComparison.OrdinalIgnoreCase))
                    info.ImageControlList.Add(match.Groups[2].Value);
                else if (Regex.IsMatch(match.Value, @"\bclass\s*=\s*[""'][^""']*richtext", RegexOptions.IgnoreCase))
                    info.RichtextControlList.Add(match.Groups[2].Value);
            }
        }

        /// <summary>
        /// 审批人字段：该步骤设定的审批字段
        /// </summary>
        public static void SetApprovalInfo(long runId, int prcsId, int flowPrcs, string userId, WorkflowRunInfo info)
        {
            // The step is looked up by prcsId within the work's flow; a missing work, a missing
            // step or a null field all give an empty string.
            info.ApprovalField = Convert.ToString(WorkflowSql.Scalar("SELECT fp.approval_field FROM org_flow_run r JOIN org_flow_process fp ON fp.flow_id = r.flow_id"
                + " AND fp.prcs_id = @prcs_id WHERE r.run_id = @run_id", WorkflowSql.Param("@run_id", runId), WorkflowSql.Param("@prcs_id", prcsId))) ?? "";
        }
    }
}

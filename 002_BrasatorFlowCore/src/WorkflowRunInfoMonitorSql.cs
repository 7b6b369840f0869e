/*
 * Fills a WorkflowRunInfoMonitor for one run in two stages: run-level fields from
 * WorkflowRunInfoSql.RunRow, then step-level fields from StepRow. A missing run sets strError and
 * stops. A missing step leaves the step fields at their defaults. IsOp is taken from
 * WorkflowSql.IsMonitor for the given user.
 */
using System;
using System.Data;
using ExpressBase;

namespace Brasator.FlowCore
{
    /// <summary>
    /// 监控页面的工作信息（WorkflowRunInfoMonitor）：工作当前在办（没有时为最近）的步骤；IsOp 为可以监控
    /// </summary>
    public class WorkflowRunInfoMonitorSql
    {
        /// <summary>
        /// Tolerant integer read: null, DBNull or text that is not an integer gives 0. So "12"
        /// gives 12, while "abc" or "3.5" give 0.
        /// </summary>
        private static int Int(object value) => value == null || value == DBNull.Value || !int.TryParse(Convert.ToString(value), out int intValue) ? 0 : intValue;

        public static void GetRunInfo(long runId, string userId, WorkflowRunInfoMonitor info)
        {
            // Set before the lookup, so even the error case tells the caller which run failed.
            info.RunId = runId;
            DataRow drRun = WorkflowRunInfoSql.RunRow(runId);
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
            // Any value other than empty or "0" counts as having a flow document; DBNull converts
            // to an empty string and so counts as none.
            info.FlowDoc = Convert.ToString(drRun["flow_doc"]) != "" && Convert.ToString(drRun["flow_doc"]) != "0";
            info.FlowDesc = Convert.ToString(drRun["flow_desc"]);
            info.IsOp = WorkflowSql.IsMonitor(runId, userId);
            DataRow drStep = WorkflowRunInfoSql.StepRow(runId, null);
            if (drStep == null)
                return;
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
            // The item list starts as the step's full item list, and the checkbox list starts
            // empty.
            info.PrcsItemList = info.PrcsItem;
            info.PrcsItemCheckboxList = string.Empty;
        }
    }
}

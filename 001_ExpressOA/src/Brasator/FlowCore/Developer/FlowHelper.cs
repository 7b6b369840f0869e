/*
 * Wraps the workflow engine and direct SQL for the creation API. Save needs a run whose Id is 0,
 * and DoNewActionV2 must come after it because form data, attachments and the comment are all
 * keyed by the saved Id. ErrMsg holds the outcome of the last GetFlowGlobalVariables lookup.
 * ClearCreateTask and Delete remove a run through FlowRunDao.
 */
using Brasator.FlowCore.Data;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 创建接口的流程操作，经流程引擎 WorkflowCore：流程变量（FLOW_ID、FORM 表单编号、RUNNAME、RUN_NO）、保存新工作（StartWork 与
    /// ConfirmStartWork：工作停在第一步等发起人办理）、写入表单数据、附件与发起意见、清除失败的工作、日志
    /// </summary>
    public class FlowHelper
    {
        public string ErrMsg { get; set; } = "";

        public FlowPageDB DataSource_PageDB()
        {
            return new FlowPageDB();
        }

        public IEnumerable<DataRow> GetFlowGlobalVariablesV2(long flowId, object parameters, string userId)
        {
            // FORM is empty text when form_id is 0 or less, so callers can test it for an empty
            // string, and COALESCE keeps RUN_NO from being null.
            DataTable dtb = SqlHelper.ExecuteDataset(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT t.flow_id AS \"FLOW_ID\", CASE WHEN t.form_id > 0 THEN t.form_id::text ELSE '' END AS \"FORM\", t.flow_name AS \"RUNNAME\", COALESCE(t.flow_no, '') AS \"RUN_NO\""
                + " FROM org_flow_type t WHERE t.flow_id = @flow_id", new Microsoft.Data.SqlClient.SqlParameter("@flow_id", flowId)).Tables[0];
            return dtb.Rows.Cast<DataRow>();
        }

        public bool GetFlowGlobalVariables(int flowId, out DataRow vars, string userId)
        {
            // Only the first matching row is used.
            vars = GetFlowGlobalVariablesV2(flowId, null, userId).FirstOrDefault();
            // Example: flowId 12 with no flow type row leaves vars null, sets ErrMsg to "flowId
            // 12" and returns false; a found row clears ErrMsg.
            ErrMsg = vars == null ? "flowId " + flowId : "";
            return vars != null;
        }

        /// <summary>
        /// 表单（org_flow_form 的行）；没有时为 null
        /// </summary>
        public object GetFormDesign(int formId)
        {
            DataTable dtb = SqlHelper.ExecuteDataset(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "SELECT * FROM org_flow_form WHERE form_id = @form_id", new Microsoft.Data.SqlClient.SqlParameter("@form_id", formId)).Tables[0];
            // Only the first row is returned, and it is typed as object, so callers must cast it
            // to DataRow.
            return dtb.Rows.Count > 0 ? dtb.Rows[0] : null;
        }

        /// <summary>
        /// 保存新工作（Id 为 0）：以 CreateUserId 为发起人创建并确认（工作在第一步等他办理），回写 Id
        /// </summary>
        public long Save(OaFlowRun run)
        {
            // A run that already has an Id is returned unchanged, so a second call to Save creates
            // no second work.
            if (run.Id == 0)
            {
                long runId = 0;
                // StartWork fills runId through ref, and a null RunTitle is passed as empty text.
                WorkflowCore.StartWork(run.RunTitle ?? "", (int)run.FlowId, null, run.CreateUserId.ToString(), "", ref runId);
                // This call must follow StartWork because it needs the runId that StartWork
                // produced.
                WorkflowCore.ConfirmStartWork(runId, 0, run.CreateUserId.ToString());
                run.Id = runId;
            }
            return run.Id;
        }

        /// <summary>
        /// 新工作的内容：表单数据（GLO 各项存入工作数据），本次存入的文件（GLO 中的文件编号与 Attach_ID）归入工作的附件，发起人的发起意见；
        /// 回写工作名称到 vars 的 RUNNAME
        /// </summary>
        public Task DoNewActionV2(FlowCreateInput flowCreate, DataRow vars, string form, OaFlowRun run, Base_User execUser, Base_User toUser, Base_User runUser,
            long flowId, FlowHelper flowHelper, List<int> hostedUsers, bool isApi, string comment)
        {
            // Only GLO and Attach_ID are taken from the request, and toUser is the user the
            // comment is recorded for.
            return DoNewAction(flowCreate.GLO, flowCreate.Attach_ID, vars, run, toUser, comment);
        }

        private Task DoNewAction(GlobalVariables glo, string attachId, DataRow vars, OaFlowRun run, Base_User toUser, string comment)
        {
            // Entries with empty keys are skipped, and null values are stored as empty text.
            foreach (KV item in glo.Where(item => !string.IsNullOrEmpty(item.Key)))
                FlowRunDataDao.InsertOrUpdate(run.Id, item.Key, item.Value ?? "");
            string attachmentId = ExpressOA.Data.FlowData.AttachmentId(run.Id);
            // Every form value and Attach_ID are split on commas into candidate file ids, with
            // empty pieces dropped. For example, GLO values "a,b" and "c" plus Attach_ID "d" give
            // a, b, c and d.
            IEnumerable<string> guids = glo.Select(item => item.Value).Concat((attachId ?? "").Split(','))
                .SelectMany(value => (value ?? "").Split(',')).Where(value => value != "");
            // Only attachments still held under the pending prefix followed by their own guid are
            // moved. Files already attached elsewhere keep their attachment id, and form values
            // that are not file ids match nothing.
            int moved = SqlHelper.ExecuteNonQuery(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                "UPDATE org_attachment SET attachment_id = @attachment_id WHERE attachment_id = @prefix || file_guid AND file_guid = ANY (string_to_array(@guids, ','))",
                new Microsoft.Data.SqlClient.SqlParameter("@attachment_id", attachmentId), new Microsoft.Data.SqlClient.SqlParameter("@prefix", Base_FileDataController.PendingPrefix),
                new Microsoft.Data.SqlClient.SqlParameter("@guids", string.Join(",", guids)));
            // The run's attachment id is written only when at least one file was moved.
            if (moved > 0)
                FlowRunDao.UpdateAttachmentId(run.Id, attachmentId);
            WorkflowRunInfo info = new WorkflowRunInfo(run.Id, toUser.Id);
            // The comment is stored only when it is non-empty and info.IsOp is true for toUser,
            // under the step that WorkflowRunInfo reports.
            if (!string.IsNullOrEmpty(comment) && info.IsOp)
                FlowRunCommentDao.InsertOrUpdateCommentContent(new FlowRunCommentData { RunId = run.Id, PrcsId = info.PrcsId, FlowPrcs = info.FlowPrcs, UserId = toUser.Id, CommentContent = comment });
            // The run name that WorkflowRunInfo reads back is written into vars, so vars reflects
            // the saved work after this call.
            vars["RUNNAME"] = info.RunName;
            return Task.CompletedTask;
        }

        /// <summary>
        /// 发起后自动转交：本程序的步骤行 op_flag 只有 0/1，没有需要自动转交的状态，不转交（返回 0）
        /// </summary>
        public Task<int> AutoToNextStepV2(object prcsInfo, Base_User execUser, Base_User toUser, Base_User runUser, OaFlowRun run, int runPrcsId,
            List<int> hostedUsers, bool isApi, string comment, bool isNotice)
        {
            return Task.FromResult(0);
        }

        /// <summary>
        /// 删除创建失败的工作（连同步骤、数据与意见）
        /// </summary>
        public void ClearCreateTask(long workflowId, long flowRunId, long userId)
        {
            // Deletion goes through FlowRunDao under userId converted to text.
            FlowRunDao.Delete(flowRunId, userId.ToString());
        }

        public void Delete(long runId)
        {
            // The delete is made with an empty user.
            FlowRunDao.Delete(runId, "");
        }

        public static bool writeSystemLog(SYS_Logs log)
        {
            // The entry is written with no user id, and true is returned once the write returns; a
            // failing insert throws instead.
            FlowLogsHelper.Write(null, System.Text.Json.JsonSerializer.Serialize(log));
            return true;
        }
    }
}

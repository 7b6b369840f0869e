/*
 * Gathers what a Word export of one work item needs: its forms, current step, flow name, starter
 * and creation time. It also looks up step settings, flow ids and user names one at a time. Direct
 * queries go through Query, which runs parameterised SQL on the FlowCore connection string and
 * keeps only the first result table.
 */
using Brasator.FlowCore.Data;

namespace Brasator.FlowCore
{
    /// <summary>
    /// 导出（DocxExport）用的工作资料：表单、当前步骤、发起人与流程名，步骤与用户的名称
    /// （不放在命名空间 ExpressOA.Domain：它会遮住页面所用的类 Domain）
    /// </summary>
    public static class WorkflowResourceService
    {
        private static DataTable Query(string sql, params Microsoft.Data.SqlClient.SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(global::FlowCore.DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        /// <summary>
        /// 工作 runId 的资料；没有该工作时各项为空
        /// </summary>
        public static WorkflowResource GetWorkflowResource(long runId, string culture)
        {
            WorkflowResource resource = new WorkflowResource();
            // The form table and its reader are built before the run check, so even an unknown
            // runId returns a reader. ATT_FILE is always left empty here.
            DataTable dtbForm = new DataTable();
            dtbForm.Columns.Add("FORM_ID", typeof(int));
            dtbForm.Columns.Add("ATT_FILE", typeof(string));
            foreach (DataRow dr in WorkflowCore.Forms(runId).Rows)
            {
                dtbForm.Rows.Add(Convert.ToInt32(dr["form_id"]), "");
            }
            resource.CurReaderForm = dtbForm.CreateDataReader();
            DataRow drRun = FlowRunDao.SelectByRunId(runId).AsEnumerable().FirstOrDefault();
            if (drRun == null)
                return resource;
            // 当前步骤：办理中的最近一轮，已结束的工作为最后一步
            DataRow drPrcs = WorkflowCore.GetAllRunPrcs(runId).AsEnumerable().OrderBy(dr => Convert.ToString(dr["op_flag"]) == "1").ThenBy(dr => Convert.ToInt32(dr["turn_id"])).ThenBy(dr => Convert.ToInt64(dr["id"])).LastOrDefault();
            // If there are no step rows, CurrentNode stays null and CUR_PRCS_NAME becomes empty,
            // since Convert.ToString(null) is empty.
            resource.CurrentNode = drPrcs?["prcs_id"];
            resource.CurrentFlowId = drRun["flow_id"];
            resource.CurFlowName = FlowInfo.GetFlowName(Convert.ToInt32(drRun["flow_id"]));
            resource.PrcsWc["CUR_PRCS_NAME"] = Convert.ToString(drPrcs?["prcs_name"]);
            resource.PrcsWc["BEGIN_USER_NAME"] = GetUserName(Convert.ToString(drRun["begin_user"]));
            // A create_time that is not a DateTime, such as DBNull, is written as an empty string.
            resource.PrcsWc["CREATE_TIME"] = drRun["create_time"] is DateTime createTime ? createTime.ToString("yyyy-MM-dd HH:mm") : "";
            return resource;
        }

        /// <summary>
        /// 步骤（列 col 为 PRCS_ID 或 PROCESS_ID 的值为 prcsId）所在的流程编号；没有时为 0
        /// </summary>
        public static int GetFlowIdByPbomPrcsId(int prcsId, string col)
        {
            // Only these two fixed column names can reach the SQL text. Any col other than
            // PROCESS_ID, in any letter case, falls back to prcs_id.
            string column = string.Equals(col, "PROCESS_ID", StringComparison.OrdinalIgnoreCase) ? "process_id" : "prcs_id";
            DataTable dtb = Query("SELECT flow_id FROM org_flow_process WHERE " + column + " = @id ORDER BY process_id LIMIT 1", new Microsoft.Data.SqlClient.SqlParameter("@id", prcsId));
            return dtb.Rows.Count > 0 ? Convert.ToInt32(dtb.Rows[0]["flow_id"]) : 0;
        }

        /// <summary>
        /// 步骤 prcsId（步骤行号 process_id）的一项设置（列 col，如 PRCS_DESC、INCLUDE_PATH）；没有该步骤或该列时为空串
        /// </summary>
        public static string GetPrcsInfo(int prcsId, string col)
        {
            DataTable dtb = Query("SELECT * FROM org_flow_process WHERE process_id = @id", new Microsoft.Data.SqlClient.SqlParameter("@id", prcsId));
            // col is lower-cased to match the names returned by SELECT *, so "PRCS_DESC" finds
            // prcs_desc. An unknown column gives an empty string instead of throwing.
            string column = (col ?? "").ToLowerInvariant();
            return dtb.Rows.Count > 0 && dtb.Columns.Contains(column) ? Convert.ToString(dtb.Rows[0][column]) : "";
        }

        /// <summary>
        /// 用户（org_user.id）的姓名
        /// </summary>
        public static string GetUserName(string userId)
        {
            return StringHelper.GetUserNames(userId, "");
        }
    }
}

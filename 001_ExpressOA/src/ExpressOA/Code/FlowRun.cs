/*
 * Builds a SQL condition that picks work steps handled by one user, to be filled with
 * string.Format, where {0} is the user id and the query aliases the run R and its step F.
 */
namespace ExpressOA.Code
{
    /// <summary>
    /// 工作（流程实例）的查询条件
    /// </summary>
    public static class FlowRun
    {
        /// <summary>
        /// 固定流程的条件片段：工作步骤的经办人列（columnName）为该用户，或该用户是流程设计中该步骤的经办人；
        /// {0} 为用户编号（org_user.id），F 为 FLOW_RUN_PRCS、R 为 FLOW_RUN
        /// </summary>
        public static string GetRunFlowPrcsTo(string columnName)
        {
            // The instr test wraps {0} in commas, so user 5 matches ",3,5," but not ",15,".
            return "(" + columnName + " = '{0}' OR EXISTS (SELECT 1 FROM flow_process_item i WHERE i.flow_id = R.flow_id AND i.prcs_id = F.prcs_id"
                + " AND instr(COALESCE(i.prcs_user, ''), ',{0},') > 0))";
        }
    }
}

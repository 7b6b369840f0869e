/*
 * Reads one flow type row by flow id through FlowTypeDao.
 */
namespace ExpressOA.Code
{
    /// <summary>
    /// 流程类型的读取
    /// </summary>
    public static class FlowTypeFactory
    {
        /// <summary>
        /// 流程类型的一行（含 sort_name）；没有该流程时为 null
        /// </summary>
        public static DataRow GetFlowTypeRow(int flowId)
        {
            DataTable table = Brasator.FlowCore.FlowTypeDao.SelectByFlowId(flowId);
            // Only the first row is returned; an empty table gives null.
            return table.Rows.Count > 0 ? table.Rows[0] : null;
        }
    }
}

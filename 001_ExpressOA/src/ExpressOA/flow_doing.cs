/*
 * Reads a work's newest body record from org_flow_doing: LatestBody returns its diff1 path, and
 * varRunGzttAllowArchive turns the presence of that path into "1" or "0".
 */
using Brasator.FlowCore.Data;
using FlowCore;
using Microsoft.Data.SqlClient;

namespace ExpressOA
{
    /// <summary>
    /// 工作的正文（表 org_flow_doing，旧名 {FieldInfo.strTablePrefix}_doing）
    /// </summary>
    public static class flow_doing
    {
        /// <summary>
        /// 当前工作是否允许归档："1" = 已转交过正文（有正文记录），否则 "0"
        /// </summary>
        public static string varRunGzttAllowArchive
        {
            get
            {
                // The work comes from flow_form.longRunId, so reading this may also save the
                // request's id in the session.
                return LatestBody(flow_form.longRunId) != "" ? "1" : "0";
            }
        }

        /// <summary>
        /// 工作最新正文的路径（相对于归档目录 BsafOption.UserPdfPath）；没有时为空字符串
        /// </summary>
        public static string LatestBody(long runId)
        {
            object value = SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "SELECT diff1 FROM org_flow_doing WHERE run_id = @run_id ORDER BY doc_id DESC LIMIT 1", new SqlParameter("@run_id", runId));
            // A NULL value and a missing row both give "", and an empty stored diff1 also counts
            // as no body.
            return value == null || value == DBNull.Value ? "" : Convert.ToString(value);
        }
    }
}

/*
 * Reads the standard privileges from stnd_priv on every access to CANDIDATES and returns them as
 * number-to-name pairs; nothing is cached.
 */
using Brasator.FlowCore.Data;

namespace ZalvaDex.Models
{
    /// <summary>
    /// 标准权限（视图 STND_PRIV：即角色）
    /// </summary>
    public static class StndPriv
    {
        /// <summary>
        /// 可选的标准权限：编号与名称
        /// </summary>
        public static IDictionary<int, string> CANDIDATES
        {
            get
            {
                DataTable dtbPriv = SqlHelper.ExecuteDataset(global::FlowCore.DbConfig.ConnectionString, CommandType.Text,
                    "SELECT stnd_priv_no, stnd_priv_name FROM stnd_priv ORDER BY stnd_priv_no").Tables[0];
                // Two rows with the same stnd_priv_no would make ToDictionary throw.
                return dtbPriv.Rows.Cast<DataRow>().ToDictionary(dr => Convert.ToInt32(dr["stnd_priv_no"]), dr => Convert.ToString(dr["stnd_priv_name"]));
            }
        }
    }
}

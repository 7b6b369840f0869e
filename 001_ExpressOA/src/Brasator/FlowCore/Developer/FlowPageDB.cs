/*
 * Loads a whole table into memory for one of four entity types and returns it as an in-memory
 * IQueryable, so LINQ filters run in the application rather than in the database. Every Query call
 * rereads its table. Any other type throws NotSupportedException.
 */
using Brasator.FlowCore.Data;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 创建接口的数据源：Query&lt;T&gt;() 取出实体 T（Flow、Base_User、OaFlowRun、OaFlowRunPrcs）对应表的行，供 LINQ 筛选
    /// </summary>
    public class FlowPageDB
    {
        private static DataTable Select(string sql)
        {
            // Returns the first result table of the query.
            return SqlHelper.ExecuteDataset(global::FlowCore.DbConfig.ConnectionString, CommandType.Text, sql).Tables[0];
        }

        public IQueryable<T> Query<T>()
        {
            // Each branch selects only the columns its entity needs. A Base_User gets its
            // department only when user_status is 0 and an empty Dept list otherwise. A begin_user
            // or op_flag value that is not an integer becomes 0.
            IEnumerable<object> rows;
            // A flow_type of "2" maps to 1, and every other value maps to 0.
            if (typeof(T) == typeof(Flow))
                rows = Select("SELECT flow_id, flow_type FROM org_flow_type").AsEnumerable()
                    .Select(dr => new Flow { id = Convert.ToInt64(dr["flow_id"]), flow_type = Convert.ToString(dr["flow_type"]) == "2" ? 1 : 0 });
            else if (typeof(T) == typeof(Base_User))
                rows = Select("SELECT id, user_id, dept_id, user_status FROM org_user").AsEnumerable()
                    .Select(dr => new Base_User
                    {
                        Id = Convert.ToString(dr["id"]), U_ID = Convert.ToString(dr["user_id"]),
                        Dept = Convert.ToInt32(dr["user_status"]) == 0 ? new List<Base_Dept> { new Base_Dept { Id = Convert.ToString(dr["dept_id"]) } } : new List<Base_Dept>()
                    });
            else if (typeof(T) == typeof(OaFlowRun))
                rows = Select("SELECT run_id, flow_id, begin_user, run_name, create_time, begin_dept FROM org_flow_run").AsEnumerable()
                    .Select(dr => new OaFlowRun
                    {
                        Id = Convert.ToInt64(dr["run_id"]), FlowId = Convert.ToInt64(dr["flow_id"]), CreateUserId = int.TryParse(Convert.ToString(dr["begin_user"]), out int user) ? user : 0,
                        RunTitle = Convert.ToString(dr["run_name"]), ConDate = Convert.ToDateTime(dr["create_time"]), RunDeptId = Convert.ToString(dr["begin_dept"])
                    });
            else if (typeof(T) == typeof(OaFlowRunPrcs))
                rows = Select("SELECT id, run_id, op_flag, prcs_flag, prcs_id FROM org_flow_run_prcs").AsEnumerable()
                    .Select(dr => new OaFlowRunPrcs
                    {
                        Id = Convert.ToInt64(dr["id"]), RunId = Convert.ToInt64(dr["run_id"]), OpFlag = int.TryParse(Convert.ToString(dr["op_flag"]), out int op) ? op : 0,
                        PrcsFlag = Convert.ToInt32(dr["prcs_flag"]), PrcsId = Convert.ToInt32(dr["prcs_id"])
                    });
            else
                throw new NotSupportedException(typeof(T).Name);
            // ToList runs the row mapping once, so the entities are not rebuilt each time the
            // returned IQueryable is enumerated.
            return rows.Cast<T>().ToList().AsQueryable();
        }
    }
}

using Brasator.FlowCore.Data;

namespace ExpressOA.Base
{
    /// <summary>
    /// 部门（表 org_department，经 DepartmentDao）；列名为旧页面所用的 f 前缀名
    /// </summary>
    public class Dept
    {
        /// <summary>
        /// 当前用户（org_user.id）
        /// </summary>
        private readonly long _userId;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="userId">当前用户编号</param>
        public Dept(long userId)
        {
            _userId = userId;
        }

        /// <summary>
        /// 部门信息（列 fid 部门编号, fname 部门名称）
        /// </summary>
        public DataTable GetCurrent(int deptId)
        {
            DataTable dtbDept = DepartmentDao.SelectByDeptId(deptId);
            dtbDept.Columns["dept_id"].ColumnName = "fid";
            dtbDept.Columns["dept_name"].ColumnName = "fname";
            return dtbDept;
        }

        /// <summary>
        /// 编号组（以逗号分隔）中的部门（列 fid 部门编号, fname 部门名称），按编号组中的顺序
        /// </summary>
        public List<DataRow> GetDepts(string deptIds)
        {
            List<DataRow> listDept = new List<DataRow>();
            foreach (string strId in (deptIds ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (int.TryParse(strId, out int intDeptId) && GetCurrent(intDeptId) is DataTable dtbDept && dtbDept.Rows.Count > 0)
                {
                    listDept.Add(dtbDept.Rows[0]);
                }
            }
            return listDept;
        }
    }
}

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
    }
}

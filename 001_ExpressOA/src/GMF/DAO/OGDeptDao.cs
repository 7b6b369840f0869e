using Brasator.FlowCore.Code;
using Brasator.FlowCore.Data;

namespace GMF.DAO
{
    /// <summary>
    /// 组织机构（部门表 org_department，经 DepartmentDao）
    /// </summary>
    public class OGDeptDao
    {
        /// <summary>
        /// 全部部门（列 dept_id, dept_no, parent_dept, dept_name, manager, leader, tel_no, dept_func）；
        /// 没有确认的当前用户（REST_InterfaceGlobal.user_code）时为 null
        /// </summary>
        public List<Dictionary<string, object>> GetDepartmentList()
        {
            if (string.IsNullOrEmpty(REST_InterfaceGlobal.user_code))
                return null;
            return DataRows.ToList(DepartmentDao.SelectAll());
        }
    }
}

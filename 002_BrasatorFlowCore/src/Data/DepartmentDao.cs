using System.Data;
using Brasator.FlowCore.Office;
namespace Brasator.FlowCore.Data
{
    /// <summary>
    /// Department access; deptId is an int here, unlike the string user ids used elsewhere.
    /// </summary>
    public class DepartmentDao
    {
        public static DataTable SelectAll()
        {
            return null;
        }
        public static DataTable SelectParentAll()
        {
            return null;
        }
        public static DataTable SelectChildAll(int parentDept)
        {
            return null;
        }
        public static DataTable SelectByDeptId(int deptId)
        {
            return null;
        }
        public static DataTable SelectManager(int deptId)
        {
            return null;
        }
        public static DataTable SelectLeader(int deptId)
        {
            return null;
        }
        public static bool Insert(DepartmentData data)
        {
            return true;
        }
        /// <summary>
        /// IsExistsChild exists so callers can test for child departments before deleting a parent.
        /// </summary>
        public static bool Delete(int deptId)
        {
            return true;
        }
        /// <summary>
        /// Returns whether the department has child departments.
        /// </summary>
        public static bool IsExistsChild(int deptId)
        {
            return true;
        }
        public static bool Update(DepartmentData data)
        {
            return true;
        }
    }
}

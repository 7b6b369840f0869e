/*
 * Reads and writes rows of the org_department table, and finds the users listed in a department's
 * manager and leader columns. Every method builds parameterized SQL and passes it to one of two
 * private helpers. Query returns the first table of the result, and Count returns the first scalar
 * as an int. Insert, Update and Delete wrap their statement in a CTE that yields one row per
 * affected record and count those rows, so each reports success as a count above zero. No state is
 * kept between calls.
 */
using System;
using System.Data;
using Brasator.FlowCore.Office;
using FlowCore;
using Microsoft.Data.SqlClient;
namespace Brasator.FlowCore.Data
{
    public class DepartmentDao
    {
        /// <summary>
        /// Only the first table is returned, and any further result sets from the statement are
        /// dropped.
        /// </summary>
        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        /// <summary>
        /// 执行语句，返回其计数查询的结果（增删改用 WITH ... RETURNING 计行数）
        /// </summary>
        private static int Count(string sql, params SqlParameter[] parameters)
        {
            // Convert.ToInt32 turns a null scalar into 0, so the boolean callers read a missing
            // result as false.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text, sql, parameters));
        }

        private static SqlParameter[] Params(DepartmentData data)
        {
            return new[]
            {
                new SqlParameter("@dept_id", data.DeptId), new SqlParameter("@dept_no", (object)data.DeptNo ?? DBNull.Value),
                new SqlParameter("@parent_dept", data.ParentDept), new SqlParameter("@dept_name", (object)data.DeptName ?? DBNull.Value),
                new SqlParameter("@manager", (object)data.Manager ?? DBNull.Value), new SqlParameter("@leader", (object)data.Leader ?? DBNull.Value),
                new SqlParameter("@tel_no", (object)data.TelNo ?? DBNull.Value), new SqlParameter("@dept_func", (object)data.DeptFunc ?? DBNull.Value)
            };
        }

        public static DataTable SelectAll()
        {
            return Query("SELECT * FROM org_department ORDER BY dept_id");
        }
        public static DataTable SelectParentAll()
        {
            // Top-level departments are the ones whose parent_dept is 0.
            return Query("SELECT * FROM org_department WHERE parent_dept = 0 ORDER BY dept_id");
        }
        public static DataTable SelectChildAll(int parentDept)
        {
            return Query("SELECT * FROM org_department WHERE parent_dept = @parent_dept ORDER BY dept_id", new SqlParameter("@parent_dept", parentDept));
        }
        public static DataTable SelectByDeptId(int deptId)
        {
            return Query("SELECT * FROM org_department WHERE dept_id = @dept_id", new SqlParameter("@dept_id", deptId));
        }
        /// <summary>
        /// 部门的分管副职（manager 中以逗号分隔的用户编号）
        /// </summary>
        public static DataTable SelectManager(int deptId)
        {
            // The list and the user id are both wrapped in commas before matching, so an id only
            // matches a whole entry. Example: for manager "3,12", user 1 tests ",3,12," LIKE
            // "%,1,%" and fails, while user 12 matches ",12,".
            return Query("SELECT u.* FROM org_user u JOIN org_department d ON ',' || d.manager || ',' LIKE '%,' || u.id || ',%' WHERE d.dept_id = @dept_id ORDER BY u.id", new SqlParameter("@dept_id", deptId));
        }
        /// <summary>
        /// 部门领导（leader 中以逗号分隔的用户编号）
        /// </summary>
        public static DataTable SelectLeader(int deptId)
        {
            // Uses the same whole-entry comma matching as SelectManager, here on the leader
            // column.
            return Query("SELECT u.* FROM org_user u JOIN org_department d ON ',' || d.leader || ',' LIKE '%,' || u.id || ',%' WHERE d.dept_id = @dept_id ORDER BY u.id", new SqlParameter("@dept_id", deptId));
        }
        public static bool Insert(DepartmentData data)
        {
            // dept_id is left out of the column list, so the database assigns it.
            return Count("WITH i AS (INSERT INTO org_department (dept_no, parent_dept, dept_name, manager, leader, tel_no, dept_func)" +
                " VALUES (@dept_no, @parent_dept, @dept_name, @manager, @leader, @tel_no, @dept_func) RETURNING 1) SELECT count(*) FROM i", Params(data)) > 0;
        }
        public static bool Delete(int deptId)
        {
            return Count("WITH d AS (DELETE FROM org_department WHERE dept_id = @dept_id RETURNING 1) SELECT count(*) FROM d", new SqlParameter("@dept_id", deptId)) > 0;
        }
        public static bool IsExistsChild(int deptId)
        {
            // True when at least one department names deptId as its parent, so a department that
            // still has children can be detected before it is deleted.
            return Count("SELECT count(*) FROM org_department WHERE parent_dept = @dept_id", new SqlParameter("@dept_id", deptId)) > 0;
        }
        public static bool Update(DepartmentData data)
        {
            // Overwrites every column from data, writing NULL for null fields, and returns false
            // when no row has that dept_id.
            return Count("WITH u AS (UPDATE org_department SET dept_no = @dept_no, parent_dept = @parent_dept, dept_name = @dept_name, manager = @manager, leader = @leader," +
                " tel_no = @tel_no, dept_func = @dept_func WHERE dept_id = @dept_id RETURNING 1) SELECT count(*) FROM u", Params(data)) > 0;
        }
    }
}

/*
 * Decides whether one user may manage another, based on a per-user scope row.
 * IsUserInManagementScope loads the manager's scope through Get. It then checks the target user's
 * department, id or role against that scope, using the recursive GetChildDeptIds to expand a
 * department subtree. Set writes the single row for a user. The list fields hold comma- or
 * space-separated text.
 */
using System;
using System.Data;
using System.Linq;
using Microsoft.Data.SqlClient;
using Brasator.FlowCore.Data;
using FlowCore;

namespace EBase.Dao.Org
{
    /// <summary>
    /// 用户管理范围表 org_user_management_scope 的数据访问（每个用户一行；没有记录视为管理全部部门）
    /// </summary>
    public static class UserManagementScopeDao
    {
        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        private static SqlParameter Param(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// 列表字符串拆分（逗号或空格分隔）
        /// </summary>
        private static string[] Split(string list)
        {
            // null gives an empty array, and "3, 7" gives ["3","7"] because empty pieces between
            // separators are dropped.
            return (list ?? "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// 用户 userId 是否在 managementUserId 的管理范围内
        /// </summary>
        public static bool IsUserInManagementScope(string managementUserId, string userId)
        {
            UserManagementScopeData data = Get(managementUserId);
            // A user with no scope row is unrestricted, the same as AllDepartments.
            if (data == null || data.ScopeType == ManagementScopeType.AllDepartments)
                return true;
            if (data.ScopeType == ManagementScopeType.None)
                return false;
            // Reads the target's department and role and the manager's department, without
            // filtering on user_status.
            DataTable dtbUser = Query("SELECT dept_id, role_id FROM org_user WHERE user_id = @user_id", Param("@user_id", userId));
            DataTable dtbManager = Query("SELECT dept_id FROM org_user WHERE user_id = @user_id", Param("@user_id", managementUserId));
            // If either user is missing, the target counts as out of scope.
            if (dtbUser.Rows.Count == 0 || dtbManager.Rows.Count == 0)
                return false;
            string deptId = Convert.ToString(dtbUser.Rows[0]["dept_id"]);
            string managerDeptId = Convert.ToString(dtbManager.Rows[0]["dept_id"]);
            switch (data.ScopeType)
            {
                case ManagementScopeType.CurrentDepartment:
                    // Department ids are compared as strings.
                    return deptId == managerDeptId;
                case ManagementScopeType.CurrentAndAllSubDepartments:
                    // Collects every descendant of the manager's department. For a tree where 1
                    // has children 2 and 3 and 2 has child 4, a manager in department 1 gets
                    // "2,4,3,".
                    string childDeptIds = "";
                    GetChildDeptIds(Convert.ToInt32(managerDeptId), ref childDeptIds);
                    return deptId == managerDeptId || Split(childDeptIds).Contains(deptId);
                default:
                    // Any other scope type uses explicit lists. The target is in scope if its
                    // department is in ScopeDepartments, its id in ScopeUsers, or its role in
                    // ScopeRoles. Matching is exact string equality, so ScopeDepartments "3,7"
                    // with department 7 gives true.
                    return Split(data.ScopeDepartments).Contains(deptId) || Split(data.ScopeUsers).Contains(userId)
                        || Split(data.ScopeRoles).Contains(Convert.ToString(dtbUser.Rows[0]["role_id"]));
            }
        }

        /// <summary>
        /// 把 deptId 的全部下级部门编号依次追加到 tempDeptIds（每个编号后带逗号）
        /// </summary>
        public static void GetChildDeptIds(int deptId, ref string tempDeptIds)
        {
            // Walks depth-first: each child is appended, then its whole subtree, before the next
            // sibling. Siblings are ordered by dept_no then dept_id, and each visited department
            // costs one query.
            foreach (DataRow dr in Query("SELECT dept_id FROM org_department WHERE parent_dept = @parent_dept ORDER BY dept_no, dept_id", Param("@parent_dept", deptId)).Rows)
            {
                tempDeptIds = tempDeptIds + dr["dept_id"] + ",";
                GetChildDeptIds(Convert.ToInt32(dr["dept_id"]), ref tempDeptIds);
            }
        }

        public static bool IsScopeExists(string userId)
        {
            // Checks only that a row exists, whatever its scope type.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "SELECT count(*) FROM org_user_management_scope WHERE user_id = @user_id", Param("@user_id", userId))) > 0;
        }

        public static UserManagementScopeData Get(string userId)
        {
            DataTable dtbScope = Query("SELECT * FROM org_user_management_scope WHERE user_id = @user_id", Param("@user_id", userId));
            if (dtbScope.Rows.Count == 0)
                return null;
            DataRow dr = dtbScope.Rows[0];
            // The stored integer is cast to the enum. The as string casts turn NULL list columns
            // into null, which Split treats as empty.
            return new UserManagementScopeData
            {
                ScopeId = Convert.ToInt32(dr["scope_id"]),
                UserId = Convert.ToString(dr["user_id"]),
                ScopeType = (ManagementScopeType)Convert.ToInt32(dr["scope_type"]),
                ScopeDepartments = dr["scope_departments"] as string,
                ScopeUsers = dr["scope_users"] as string,
                ScopeRoles = dr["scope_roles"] as string
            };
        }

        public static void Set(UserManagementScopeData data)
        {
            // Upsert keyed on user_id, so each user keeps one row. The enum is stored as its
            // integer value.
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text,
                "INSERT INTO org_user_management_scope (user_id, scope_type, scope_departments, scope_users, scope_roles)" +
                " VALUES (@user_id, @scope_type, @scope_departments, @scope_users, @scope_roles)" +
                " ON CONFLICT (user_id) DO UPDATE SET scope_type = EXCLUDED.scope_type, scope_departments = EXCLUDED.scope_departments," +
                " scope_users = EXCLUDED.scope_users, scope_roles = EXCLUDED.scope_roles",
                Param("@user_id", data.UserId), Param("@scope_type", (int)data.ScopeType), Param("@scope_departments", data.ScopeDepartments),
                Param("@scope_users", data.ScopeUsers), Param("@scope_roles", data.ScopeRoles));
        }
    }
}

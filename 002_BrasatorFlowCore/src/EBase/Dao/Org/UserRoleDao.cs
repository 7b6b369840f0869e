/*
 * Lists, reads, adds and edits role rows in org_role. A role is deleted only when it is marked
 * deletable and no active user holds it.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using Brasator.FlowCore.Data;
using FlowCore;

namespace EBase.Dao.Org
{
    /// <summary>
    /// 角色表 org_role 的数据访问（no_delete：系统管理员等不可删除的角色）
    /// </summary>
    public static class UserRoleDao
    {
        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        private static SqlParameter Param(string name, object value)
        {
            // A null value is sent as SQL NULL.
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        public static DataTable SelectAll()
        {
            // Ordered by role_no, with role_id breaking ties.
            return Query("SELECT * FROM org_role ORDER BY role_no, role_id");
        }

        public static DataTable SelectByRoleId(int roleId)
        {
            return Query("SELECT * FROM org_role WHERE role_id = @role_id", Param("@role_id", roleId));
        }

        public static void Insert(UserRoleData data)
        {
            // role_id is not in the column list, so the table supplies it and data.RoleId is
            // ignored here.
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text,
                "INSERT INTO org_role (role_no, role_name, func_ids) VALUES (@role_no, @role_name, @func_ids)",
                Param("@role_no", data.RoleNo), Param("@role_name", data.RoleName), Param("@func_ids", data.FuncIds));
        }

        public static void Update(UserRoleData data)
        {
            // Keyed by role_id. The no_delete flag is not touched.
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text,
                "UPDATE org_role SET role_no = @role_no, role_name = @role_name, func_ids = @func_ids WHERE role_id = @role_id",
                Param("@role_no", data.RoleNo), Param("@role_name", data.RoleName), Param("@func_ids", data.FuncIds), Param("@role_id", data.RoleId));
        }

        /// <summary>
        /// 删除角色：不可删除的角色与仍有在职用户的角色不删，返回 false
        /// </summary>
        public static bool Delete(int roleId)
        {
            // Both conditions sit in the DELETE itself, and the CTE counts the rows removed. Only
            // active users (user_status 0) block deletion, so a role held only by departed users
            // is removed.
            object n = SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "WITH d AS (DELETE FROM org_role WHERE role_id = @role_id AND NOT no_delete" +
                " AND NOT EXISTS (SELECT 1 FROM org_user WHERE role_id = @role_id AND user_status = 0) RETURNING 1) SELECT count(*) FROM d",
                Param("@role_id", roleId));
            // Returns true when a row was deleted. A protected role, a role still in use or a
            // missing id gives a count of 0 and false.
            return Convert.ToInt32(n) > 0;
        }
    }
}

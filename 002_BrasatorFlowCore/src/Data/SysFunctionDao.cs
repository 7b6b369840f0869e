/*
 * Manages rows of org_function, each a named function with a code, a URL and a new-target flag,
 * filed under a menu. Queries go through Query, which returns the first result table. Writes go
 * through Execute, which returns nothing, so inserts, updates and deletes report no row counts.
 * SysFunctionData holds the menu id as a string while the column is an integer, and MenuIdParam
 * does that conversion for both writes and lookups. Get maps one row back into a SysFunctionData.
 */
using System;
using System.Data;
using FlowCore;
using Microsoft.Data.SqlClient;
namespace Brasator.FlowCore.Data
{
    public class SysFunctionDao
    {
        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        private static void Execute(string sql, params SqlParameter[] parameters)
        {
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// 菜单编号在库中为整数；不是数字时为 NULL
        /// </summary>
        private static SqlParameter MenuIdParam(string menuId)
        {
            // Example: "12" binds as 12, while "", null or "abc" bind as NULL. In SelectByMenuId a
            // NULL value makes "menu_id = NULL" match no rows.
            return new SqlParameter("@menu_id", SqlDbType.Int) { Value = int.TryParse(menuId, out int id) ? id : DBNull.Value };
        }

        private static SqlParameter[] Params(SysFunctionData data)
        {
            // Insert never uses @func_id; only Update reads it, in its WHERE clause.
            return new[]
            {
                new SqlParameter("@func_id", data.FuncId), MenuIdParam(data.MenuId), new SqlParameter("@func_name", (object)data.FuncName ?? DBNull.Value),
                new SqlParameter("@func_code", (object)data.FuncCode ?? DBNull.Value), new SqlParameter("@func_url", (object)data.FuncUrl ?? DBNull.Value),
                new SqlParameter("@new_target", data.NewTarget)
            };
        }

        public static DataTable SelectAll()
        {
            // Sorting by menu_id first keeps each menu's functions together.
            return Query("SELECT * FROM org_function ORDER BY menu_id, func_id");
        }
        public static void Insert(SysFunctionData data)
        {
            Execute("INSERT INTO org_function (menu_id, func_name, func_code, func_url, new_target) VALUES (@menu_id, @func_name, @func_code, @func_url, @new_target)", Params(data));
        }
        public static void Update(SysFunctionData data)
        {
            Execute("UPDATE org_function SET menu_id = @menu_id, func_name = @func_name, func_code = @func_code, func_url = @func_url, new_target = @new_target WHERE func_id = @func_id", Params(data));
        }
        public static void Delete(int funcId)
        {
            Execute("DELETE FROM org_function WHERE func_id = @func_id", new SqlParameter("@func_id", funcId));
        }
        /// <summary>
        /// Deletes by code rather than by id, so every row sharing that code is removed. A null
        /// code binds as NULL and matches nothing.
        /// </summary>
        public static void Remove(string funcCode)
        {
            Execute("DELETE FROM org_function WHERE func_code = @func_code", new SqlParameter("@func_code", (object)funcCode ?? DBNull.Value));
        }
        public static DataTable SelectByMenuId(string menuId)
        {
            return Query("SELECT * FROM org_function WHERE menu_id = @menu_id ORDER BY func_id", MenuIdParam(menuId));
        }
        public static DataTable SelectByFuncId(int funcId)
        {
            return Query("SELECT * FROM org_function WHERE func_id = @func_id", new SqlParameter("@func_id", funcId));
        }
        public static SysFunctionData Get(int funcId)
        {
            DataTable dtb = SelectByFuncId(funcId);
            // Returns null when no row has this id.
            if (dtb.Rows.Count == 0)
                return null;
            DataRow dr = dtb.Rows[0];
            // The direct casts need func_id and new_target to be non-null. Convert.ToString turns
            // a NULL menu_id or NULL text column into an empty string.
            return new SysFunctionData
            {
                FuncId = (int)dr["func_id"], MenuId = Convert.ToString(dr["menu_id"]), FuncName = Convert.ToString(dr["func_name"]),
                FuncCode = Convert.ToString(dr["func_code"]), FuncUrl = Convert.ToString(dr["func_url"]), NewTarget = (bool)dr["new_target"]
            };
        }
        public static DataTable SelectByFuncCode(string funcCode)
        {
            return Query("SELECT * FROM org_function WHERE func_code = @func_code", new SqlParameter("@func_code", (object)funcCode ?? DBNull.Value));
        }
    }
}

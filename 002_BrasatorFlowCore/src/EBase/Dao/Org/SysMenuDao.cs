/*
 * Reads menu rows from org_menu, either one row by id or all rows ordered by id.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using Brasator.FlowCore.Data;
using FlowCore;

namespace EBase.Dao.Org
{
    /// <summary>
    /// 菜单表 org_menu 的数据访问（菜单编号为整数，调用方以字符串传入）
    /// </summary>
    public static class SysMenuDao
    {
        public static DataTable SelectByMenuId(string menuId)
        {
            // "12" is sent as the integer 12. A non-numeric id such as "abc" is sent as NULL, and
            // menu_id = NULL matches no row, so the result is an empty table.
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, "SELECT * FROM org_menu WHERE menu_id = @menu_id",
                new SqlParameter("@menu_id", SqlDbType.Int) { Value = int.TryParse(menuId, out int id) ? id : DBNull.Value }).Tables[0];
        }

        public static DataTable SelectAll()
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, "SELECT * FROM org_menu ORDER BY menu_id").Tables[0];
        }
    }
}

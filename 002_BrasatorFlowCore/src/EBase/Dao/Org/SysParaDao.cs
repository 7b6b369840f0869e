/*
 * Stores system-wide settings as name/value pairs in org_sys_para, one row per name.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using Brasator.FlowCore.Data;
using FlowCore;

namespace EBase.Dao.Org
{
    /// <summary>
    /// 系统参数表 org_sys_para（参数名/参数值）的数据访问
    /// </summary>
    public static class SysParaDao
    {
        /// <summary>
        /// 读取参数值，没有该参数时为 null
        /// </summary>
        public static string GetPara(string paraName)
        {
            object value = SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "SELECT para_value FROM org_sys_para WHERE para_name = @para_name", new SqlParameter("@para_name", paraName));
            // A missing row (null scalar) and a stored NULL (DBNull) both map to null, so callers
            // cannot tell the two apart.
            return value == null || value == DBNull.Value ? null : Convert.ToString(value);
        }

        /// <summary>
        /// 写入参数值（没有则新增）
        /// </summary>
        public static void SetPara(string paraName, string paraValue)
        {
            // Upsert keyed on para_name: a new name is inserted and an existing one has its value
            // replaced. The object cast lets ?? substitute DBNull, so a null value is stored as
            // NULL.
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text,
                "INSERT INTO org_sys_para (para_name, para_value) VALUES (@para_name, @para_value) ON CONFLICT (para_name) DO UPDATE SET para_value = EXCLUDED.para_value",
                new SqlParameter("@para_name", paraName), new SqlParameter("@para_value", (object)paraValue ?? DBNull.Value));
        }
    }
}

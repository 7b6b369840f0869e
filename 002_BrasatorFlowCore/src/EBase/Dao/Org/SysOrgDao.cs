/*
 * Loads and saves the organisation profile row in org_sys_org. Update writes that row whether or
 * not it already exists.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using Brasator.FlowCore.Data;
using FlowCore;

namespace EBase.Dao.Org
{
    /// <summary>
    /// 单位信息表 org_sys_org 的数据访问（只有一行，org_id = 1）
    /// </summary>
    public static class SysOrgDao
    {
        /// <summary>
        /// Null property values are stored as SQL NULL.
        /// </summary>
        private static SqlParameter Param(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        public static DataTable SelectAll()
        {
            // Returns every row in the table, ordered by org_id.
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, "SELECT * FROM org_sys_org ORDER BY org_id").Tables[0];
        }

        public static void Update(SysOrgData data)
        {
            // Upsert on org_id. If no row 1 exists it is inserted. Otherwise every profile column
            // is overwritten with the new values, so a null property clears its column.
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text,
                "INSERT INTO org_sys_org (org_id, name, address, post_code, tel_no, site_url, email, more_info)" +
                " VALUES (1, @name, @address, @post_code, @tel_no, @site_url, @email, @more_info)" +
                " ON CONFLICT (org_id) DO UPDATE SET name = EXCLUDED.name, address = EXCLUDED.address, post_code = EXCLUDED.post_code," +
                " tel_no = EXCLUDED.tel_no, site_url = EXCLUDED.site_url, email = EXCLUDED.email, more_info = EXCLUDED.more_info",
                Param("@name", data.Name), Param("@address", data.Address), Param("@post_code", data.PostCode), Param("@tel_no", data.TelNo),
                Param("@site_url", data.SiteUrl), Param("@email", data.Email), Param("@more_info", data.MoreInfo));
        }
    }
}

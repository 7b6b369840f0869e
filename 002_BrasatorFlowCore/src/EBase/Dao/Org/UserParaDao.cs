/*
 * Stores per-user settings in org_user_para keyed by user id and parameter name, with read, upsert
 * and delete operations.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using Brasator.FlowCore.Data;
using FlowCore;

namespace EBase.Dao.Org
{
    /// <summary>
    /// 用户参数表 org_user_para：按用户编号与参数名存取
    /// </summary>
    public static class UserParaDao
    {
        public static string GetPara(string userId, string paraName)
        {
            // Convert.ToString turns a missing row or stored NULL into an empty string, unlike
            // SysParaDao.GetPara, which returns null.
            return Convert.ToString(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "SELECT para_value FROM org_user_para WHERE user_id = @user_id AND para_name = @para_name",
                new SqlParameter("@user_id", userId), new SqlParameter("@para_name", paraName)));
        }

        public static void SetPara(string userId, string paraName, string paraValue)
        {
            // Upsert on (user_id, para_name): an existing pair has only its value replaced. A null
            // value is stored as NULL.
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text,
                "INSERT INTO org_user_para (user_id, para_name, para_value) VALUES (@user_id, @para_name, @para_value)" +
                " ON CONFLICT (user_id, para_name) DO UPDATE SET para_value = EXCLUDED.para_value",
                new SqlParameter("@user_id", userId), new SqlParameter("@para_name", paraName), new SqlParameter("@para_value", (object)paraValue ?? DBNull.Value));
        }

        public static void RemovePara(string userId, string paraName)
        {
            // Removing a pair that does not exist affects no rows and is not an error.
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text,
                "DELETE FROM org_user_para WHERE user_id = @user_id AND para_name = @para_name",
                new SqlParameter("@user_id", userId), new SqlParameter("@para_name", paraName));
        }
    }
}

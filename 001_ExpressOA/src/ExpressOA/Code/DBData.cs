/*
 * Runs SQL text built by pages on the configured connection and turns database failures into quiet
 * results. A failed read gives an empty table, a failed statement gives -1, and the SQL is logged
 * through the current request's logger. Query backs ReadData, Lookup and Counting, which differ
 * only in the SQL they wrap and how they read the first row. The management-scope methods go
 * through UserManagementScopeDao instead: they read a user's record, change its scope type or one
 * list, and write it back.
 */
using Brasator.FlowCore.Data;
using FlowCore;

namespace ExpressOA.Code
{
    /// <summary>
    /// 旧版数据库访问：SQL 由页面拼成，经 SqlHelper 在配置的数据库上执行。
    /// 语句执行出错时记入日志，读取得到空结果、执行返回 -1，页面不因此中断。
    /// </summary>
    public class DBData
    {
        /// <summary>
        /// Only DbException is absorbed here; any other exception still reaches the caller.
        /// </summary>
        private static DataTable Query(string strSql)
        {
            try
            {
                return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, strSql).Tables[0];
            }
            catch (Exception ex) when (ex is System.Data.Common.DbException)
            {
                LogError(ex, strSql);
                return new DataTable();
            }
        }

        private static void LogError(Exception ex, string strSql)
        {
            // Both steps are null-conditional, so a failure outside a request, or with no logger
            // registered, is not logged.
            Context.HttpContext?.RequestServices.GetService<ILogger<DBData>>()?.LogWarning(ex, "SQL failed: {Sql}", strSql);
        }

        /// <summary>
        /// 表名按 PostgreSQL 规则折为小写并加引号（USER 等保留字也能作为表名）
        /// </summary>
        private static string TableName(string strTable)
        {
            // Example: User becomes "user" with the double quotes included; any double quote
            // inside the name is removed first so it cannot close the quoted name.
            return "\"" + strTable.ToLowerInvariant().Replace("\"", "") + "\"";
        }

        /// <summary>
        /// 执行查询，返回只进读取器
        /// </summary>
        public IDataReader ReadData(string strSql)
        {
            return Query(strSql).CreateDataReader();
        }

        /// <summary>
        /// 字符串加引号（单引号双写）；null 为 NULL
        /// </summary>
        public string QMR(string strValue)
        {
            // Example: O'Neil becomes 'O''Neil', and a null string becomes the bare keyword NULL,
            // so the result can go straight into SQL text.
            return strValue == null ? "NULL" : "'" + strValue.Replace("'", "''") + "'";
        }

        /// <summary>
        /// 执行语句：成功返回 0，出错返回 -1（写日志）
        /// </summary>
        /// <param name="strSql">SQL 语句</param>
        /// <param name="strFlag">旧版调用约定的参数（页面传 "0"），不使用</param>
        /// <param name="strMessage">旧版调用约定的参数（页面传 ""），不使用</param>
        public int ExecuteSql(string strSql, string strFlag, string strMessage)
        {
            try
            {
                SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, strSql);
                return 0;
            }
            catch (Exception ex) when (ex is System.Data.Common.DbException)
            {
                LogError(ex, strSql);
                return -1;
            }
        }

        /// <summary>
        /// 查找第一行的某列值；没有记录返回 null
        /// </summary>
        public string Lookup(string strColumn, string strTable, string strWhere)
        {
            DataTable dtb = Query("SELECT " + strColumn + " FROM " + TableName(strTable) + " WHERE " + strWhere);
            // The WHERE keyword is always written, so strWhere must hold a condition. A missing
            // row, a SQL NULL in the first column and a failed query (through its empty table) all
            // give null.
            return dtb.Rows.Count == 0 || dtb.Rows[0].IsNull(0) ? null : Convert.ToString(dtb.Rows[0][0]);
        }

        /// <summary>
        /// 计数
        /// </summary>
        public long Counting(string strColumn, string strTable, string strWhere)
        {
            DataTable dtb = Query("SELECT count(" + strColumn + ") FROM " + TableName(strTable) + " WHERE " + strWhere);
            // count always yields one row, so the 0 branch is reached only when a failed query
            // returned an empty table.
            return dtb.Rows.Count == 0 ? 0 : Convert.ToInt64(dtb.Rows[0][0]);
        }

        /// <summary>
        /// 用户是否管理全部部门（没有设置管理范围也视为全部）
        /// </summary>
        public bool IsUserManagementScopeAll(string userId)
        {
            UserManagementScopeData data = UserManagementScopeDao.Get(userId);
            // A user with no stored record counts as managing every department.
            return data == null || data.ScopeType == ManagementScopeType.AllDepartments;
        }

        /// <summary>
        /// 设置用户管理的部门（逗号分隔的部门编号），不在其中的部门撤销
        /// </summary>
        public void AppendOrRevokeUserManagementScopeForUserDepartment(string userId, string deptIds)
        {
            // Only the scope type and the department list change on the record, so a user list
            // already on it is written back as it was.
            UserManagementScopeData data = UserManagementScopeDao.Get(userId) ?? new UserManagementScopeData { UserId = userId };
            data.ScopeType = ManagementScopeType.UserOrDept;
            data.ScopeDepartments = deptIds;
            UserManagementScopeDao.Set(data);
        }

        /// <summary>
        /// 设置用户管理的人员（空格分隔的用户名），不在其中的人员撤销
        /// </summary>
        public void AppendOrRevokeUserManagementScopeForUser(string userId, string userIds)
        {
            // Only the scope type and the user list change, so an existing department list goes
            // back unchanged.
            UserManagementScopeData data = UserManagementScopeDao.Get(userId) ?? new UserManagementScopeData { UserId = userId };
            data.ScopeType = ManagementScopeType.UserOrDept;
            data.ScopeUsers = userIds;
            UserManagementScopeDao.Set(data);
        }

        /// <summary>
        /// 撤销全部指定范围，用户管理全部部门
        /// </summary>
        public void RevokeAllUserManagementScopeForUser(string userId)
        {
            // A fresh record with only the user and AllDepartments set is passed to Set, instead
            // of an edited copy of the stored record.
            UserManagementScopeDao.Set(new UserManagementScopeData { UserId = userId, ScopeType = ManagementScopeType.AllDepartments });
        }
    }
}

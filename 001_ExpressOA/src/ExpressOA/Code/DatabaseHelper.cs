/*
 * Holds the connection string and fixed SQL for the department, menu and log admin pages. The log
 * query's count(*) OVER () is computed after any appended WHERE but before LIMIT, so every row of
 * a page carries the full number of matching rows.
 */
using ExpressBase.Common.Data;
using ExpressBase.Common.Data.CoreMySqlDatabase;
using FlowCore;

namespace ExpressOA.Code
{
    /// <summary>
    /// 管理页（部门、菜单、日志）的连接字符串与 SQL
    /// </summary>
    public static partial class DatabaseHelper
    {
        /// <summary>
        /// 管理库连接字符串（即应用数据库）
        /// </summary>
        public static string adminDBConStr
        {
            // The same DbConfig connection that DBData and Db use.
            get { return DbConfig.ConnectionString; }
        }

        /// <summary>
        /// 日志列表；第一列 total_items 为符合条件的总条数，页面可在其后接 WHERE/ORDER BY/LIMIT
        /// </summary>
        public const string SqlAdminLogDetails = "SELECT count(*) OVER () AS total_items, id, logtype, userid, user_id, user_name, site_id, date_created, ip, remark FROM eb_log";

        /// <summary>
        /// 某个用户（@id 为用户数字编号）的日志
        /// </summary>
        public const string LogById = SqlAdminLogDetails + " WHERE userid = @id ORDER BY id DESC";

        /// <summary>
        /// 执行查询，有结果行时返回 true
        /// </summary>
        public static bool CheckorUpdateOrDeleteinTable(string conStr, string sql, DbParameter[] p)
        {
            // True whenever the scalar call returns anything other than null, whatever the value
            // in the first column is.
            return MySqlHelper.ExecuteScalar(conStr, CommandType.Text, sql, p) != null;
        }

        /// <summary>
        /// 新增或修改功能的 SQL，返回功能编号；参数 @name, @code, @url, @available_in_mobile, @menu_id, @new_target（修改时另有 @id）
        /// </summary>
        public static string FunctionUpdate(bool isEdit)
        {
            // When editing, a NULL @menu_id keeps the stored menu through COALESCE, while the
            // other columns are overwritten, with NULL if NULL is given.
            return isEdit
                ? "UPDATE eb_functions SET name = @name, code = @code, url = @url, available_in_mobile = @available_in_mobile, menu_id = COALESCE(@menu_id, menu_id), new_target = @new_target WHERE id = @id RETURNING id"
                : "INSERT INTO eb_functions (name, code, url, available_in_mobile, menu_id, new_target) VALUES (@name, @code, @url, @available_in_mobile, @menu_id, @new_target) RETURNING id";
        }

        /// <summary>
        /// 隐藏的字符串：不解码，调用处不能工作（见 README）
        /// </summary>
        public static string DecodeString(string strEncoded)
        {
            throw new NotSupportedException("The text is hidden and is not decoded.");
        }
    }
}

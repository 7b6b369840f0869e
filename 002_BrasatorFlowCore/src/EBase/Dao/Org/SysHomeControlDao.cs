/*
 * Reads and writes desktop widget rows in org_home_control with parameterised SQL through
 * SqlHelper on the shared connection string. Built-in and custom widgets have separate write
 * paths. Insert, Update and Delete touch only rows with is_built_in = 0, and BuiltInUpdate touches
 * only rows with is_built_in = 1, so neither path can alter the other kind. Deletion only sets a
 * flag, and GetAll and Get then skip the flagged rows.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using Brasator.FlowCore.Data;
using FlowCore;

namespace EBase.Dao.Org
{
    /// <summary>
    /// 桌面组件表 org_home_control 的数据访问（is_built_in：1 内置组件；is_delete：1 已删除）
    /// </summary>
    public static class SysHomeControlDao
    {
        /// <summary>
        /// GetAll and Get share this select list so both return the same columns. It leaves out id,
        /// is_built_in and is_delete.
        /// </summary>
        private const string Columns = "control_id, control_no, control_name, control_pos, control_path, control_html_code, call_stored_procedure, by_func_code, by_user_id, sortable, is_display, by_user_name";

        /// <summary>
        /// Returns the first table of the result set. When nothing matches, the table is empty.
        /// </summary>
        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        private static void Execute(string sql, params SqlParameter[] parameters)
        {
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// A null value becomes DBNull, so the column is written as SQL NULL.
        /// </summary>
        private static SqlParameter Param(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        public static DataTable GetAll()
        {
            // Rows with equal sortable values are ordered by id, so the order stays stable.
            return Query("SELECT " + Columns + " FROM org_home_control WHERE is_delete = 0 ORDER BY sortable, id");
        }

        public static DataTable Get(int controlId)
        {
            // Returns an empty table when the id does not exist or the row is flagged as deleted.
            return Query("SELECT " + Columns + " FROM org_home_control WHERE control_id = @control_id AND is_delete = 0", Param("@control_id", controlId));
        }

        public static void Insert(SysHomeControlData data)
        {
            // The caller supplies control_id. Rows added here are always custom (is_built_in 0)
            // and start as not deleted.
            Execute("INSERT INTO org_home_control (control_id, control_no, control_name, control_pos, control_path, control_html_code, call_stored_procedure, by_func_code, by_user_id, sortable, is_display, by_user_name, is_built_in, is_delete)" +
                " VALUES (@control_id, @control_no, @control_name, @control_pos, @control_path, @control_html_code, @call_stored_procedure, @by_func_code, @by_user_id, @sortable, @is_display, @by_user_name, 0, 0)",
                Param("@control_id", data.ControlId), Param("@control_no", data.ControlNo), Param("@control_name", data.ControlName), Param("@control_pos", data.ControlPos),
                Param("@control_path", data.ControlPath), Param("@control_html_code", data.ControlHtmlCode), Param("@call_stored_procedure", data.CallStoredProcedure),
                Param("@by_func_code", data.ByFuncCode), Param("@by_user_id", data.ByUserId), Param("@sortable", data.Sortable), Param("@is_display", data.IsDisplay),
                Param("@by_user_name", data.ByUserName));
        }

        public static void Update(SysHomeControlData data)
        {
            // Matches only custom rows. Given a built-in widget, it changes nothing and raises no
            // error.
            Execute("UPDATE org_home_control SET control_no = @control_no, control_name = @control_name, control_pos = @control_pos, control_path = @control_path," +
                " control_html_code = @control_html_code, call_stored_procedure = @call_stored_procedure, by_func_code = @by_func_code, by_user_id = @by_user_id," +
                " sortable = @sortable, is_display = @is_display, by_user_name = @by_user_name WHERE control_id = @control_id AND is_built_in = 0",
                Param("@control_no", data.ControlNo), Param("@control_name", data.ControlName), Param("@control_pos", data.ControlPos), Param("@control_path", data.ControlPath),
                Param("@control_html_code", data.ControlHtmlCode), Param("@call_stored_procedure", data.CallStoredProcedure), Param("@by_func_code", data.ByFuncCode),
                Param("@by_user_id", data.ByUserId), Param("@sortable", data.Sortable), Param("@is_display", data.IsDisplay), Param("@by_user_name", data.ByUserName),
                Param("@control_id", data.ControlId));
        }

        /// <summary>
        /// 内置组件只改编号、位置、排序与是否显示
        /// </summary>
        public static void BuiltInUpdate(SysHomeControlData data)
        {
            // The is_built_in = 1 filter mirrors Update, so a custom widget passed here is left
            // untouched.
            Execute("UPDATE org_home_control SET control_no = @control_no, control_pos = @control_pos, sortable = @sortable, is_display = @is_display WHERE control_id = @control_id AND is_built_in = 1",
                Param("@control_no", data.ControlNo), Param("@control_pos", data.ControlPos), Param("@sortable", data.Sortable), Param("@is_display", data.IsDisplay),
                Param("@control_id", data.ControlId));
        }

        /// <summary>
        /// 删除：标记 is_delete = 1
        /// </summary>
        public static void Delete(int controlId)
        {
            // Built-in widgets are excluded, so they cannot be removed through this call.
            Execute("UPDATE org_home_control SET is_delete = 1 WHERE control_id = @control_id AND is_built_in = 0", Param("@control_id", controlId));
        }
    }
}

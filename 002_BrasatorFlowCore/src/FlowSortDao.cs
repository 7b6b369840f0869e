/*
 * Maintains flow categories in org_flow_sort and reports, per category, how many flow types in
 * org_flow_type it holds. It also reports how many of those types a user may create, or whether
 * the category has exportable types the user may query. The counts come from correlated
 * subqueries. Delete checks for remaining flow types and removes the category in the same
 * statement.
 */
using System;
using System.Data;
using System.Runtime.CompilerServices;
using Microsoft.Data.SqlClient;
using Brasator.FlowCore.Data;
using FlowCore;

namespace Brasator.FlowCore
{
    /// <summary>
    /// 数据访问类FlowSortDao。
    /// </summary>
	public class FlowSortDao
	{
        /// <summary>
        /// The subquery is evaluated per category row, so an empty category shows type_count 0
        /// instead of dropping out.
        /// </summary>
        private const string TypeCount = "SELECT s.sort_id, s.sort_name, (SELECT count(*) FROM org_flow_type t WHERE t.sort_id = s.sort_id) AS type_count FROM org_flow_sort s";

        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        private static void Execute(string sql, params SqlParameter[] parameters)
        {
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, sql, parameters);
        }

        private static SqlParameter Param(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }
        /// <summary>
        /// 获取流程类型分类数据
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectAll()
        {
            // sort_id orders categories that share a name.
            return Query("SELECT sort_id, sort_name FROM org_flow_sort ORDER BY sort_name, sort_id");
        }

        /// <summary>
        /// 获取 数据及当前类型下所建流程类型的个数
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectAllWithSortCount()
        {
            // Each category with its flow-type count, in name order.
            return Query(TypeCount + " ORDER BY s.sort_name, s.sort_id");
        }

        /// <summary>
        /// 根据是否为管理员获取分类并获取新建权限信息
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="sortId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectAllWithNewPopedom(string userId, int sortId)
        {
            // 分类及其中该用户可以新建的流程数（sortId 为 0 时列出全部分类）
            return Query("SELECT s.sort_id, s.sort_name, (SELECT count(*) FROM org_flow_type t WHERE t.sort_id = s.sort_id AND (instr(COALESCE(t.new_user, ''), ',' || @user_id || ',') > 0"
                + " OR instr(COALESCE(t.new_dept, ''), ',0,') > 0 OR EXISTS (SELECT 1 FROM org_user u WHERE u.id::text = @user_id AND instr(COALESCE(t.new_dept, ''), ',' || u.dept_id || ',') > 0)))"
                + " AS type_count FROM org_flow_sort s WHERE @sort_id = 0 OR s.sort_id = @sort_id ORDER BY s.sort_name, s.sort_id",
                Param("@user_id", userId ?? ""), Param("@sort_id", sortId));
        }


        /// <summary>
        /// Admins see every category holding a type with query_excel = 1. Others need their id in
        /// query_user or manage_user, which are comma-wrapped lists: ',4,12,' matches user 12
        /// through ',12,' but not user 1, because ',1,' is not a substring.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectExcel(string userId, bool isAdministrator)
        {
            // 含有可导出 Excel 且该用户可以查询的流程的分类
            return Query("SELECT s.sort_id, s.sort_name FROM org_flow_sort s WHERE EXISTS (SELECT 1 FROM org_flow_type t WHERE t.sort_id = s.sort_id AND t.query_excel = 1"
                + " AND (@is_admin OR instr(COALESCE(t.query_user, ''), ',' || @user_id || ',') > 0 OR instr(COALESCE(t.manage_user, ''), ',' || @user_id || ',') > 0))"
                + " ORDER BY s.sort_name, s.sort_id", Param("@is_admin", isAdministrator), Param("@user_id", userId ?? ""));
        }

        /// <summary>
        /// 根据分类编号查询分类相关信息
        /// </summary>
        /// <param name="sortId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectBySortId(int sortId)
        {
            // Empty table when no category has that id.
            return Query(TypeCount + " WHERE s.sort_id = @sort_id", Param("@sort_id", sortId));
        }

        /// <summary>
        /// 添加流程分类
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Insert(FlowSortData data)
        {
            // Only the name is written; sort_id is not supplied.
            Execute("INSERT INTO org_flow_sort (sort_name) VALUES (@sort_name)", Param("@sort_name", data.SortName));
        }

        /// <summary>
        /// 删除流程分类.
        /// </summary>
        /// <param name="sortId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Delete(int sortId)
        {
            // 分类下还有流程时不删除
            return Convert.ToInt32(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "WITH d AS (DELETE FROM org_flow_sort WHERE sort_id = @sort_id AND NOT EXISTS (SELECT 1 FROM org_flow_type WHERE sort_id = @sort_id) RETURNING 1) SELECT count(*) FROM d",
                Param("@sort_id", sortId))) > 0;
        }

        /// <summary>
        /// 更新流程分类
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Update(FlowSortData data)
        {
            // Renames only; an unknown sort_id changes nothing and raises no error.
            Execute("UPDATE org_flow_sort SET sort_name = @sort_name WHERE sort_id = @sort_id", Param("@sort_name", data.SortName), Param("@sort_id", data.SortId));
        }

        /// <summary>
        /// 统计分类目录数量,查询页面调用
        /// </summary>
        /// <param name="sortId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string CountFlowTypeNumber(int sortId)
        {
            // The count comes back as text, for example "0" for an empty category.
            return Convert.ToString(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "SELECT count(*) FROM org_flow_type WHERE sort_id = @sort_id", Param("@sort_id", sortId)));
        }
    }
}

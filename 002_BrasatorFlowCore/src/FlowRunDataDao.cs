/*
 * Reads and writes a run's form field values in org_flow_run_data, one row per item_id of a run.
 * SelectDataByRunId builds on SelectByRunId to hand back both the rows and a name-to-value table.
 * GetItemData fetches one value for flow conditions. InsertOrUpdate stores a value with a single
 * upsert.
 */
using System;
using System.Data;
using System.Runtime.CompilerServices;
using Brasator.FlowCore.Data;
using FlowCore;
using Microsoft.Data.SqlClient;

namespace Brasator.FlowCore
{
    /// <summary>
    /// 数据访问类FlowRunDataDao。
    /// </summary>
	public class FlowRunDataDao
	{
        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        /// <summary>
        /// 根据运行编号获取表单数据
        /// </summary>
        /// <param name="runId"></param>
        /// <param name="hsbRunData"></param>
        /// <param name="dtbRunData"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SelectDataByRunId(long runId, ref System.Collections.Hashtable hsbRunData, ref System.Data.DataTable dtbRunData)
        {
            // 字段名 -> 值，以及全部数据行
            dtbRunData = SelectByRunId(runId);
            // Both ref arguments are replaced with new objects, whatever the caller passed in.
            hsbRunData = new System.Collections.Hashtable();
            // Keys and values are taken as text, and NULL item_data becomes an empty string; if an
            // item_id appeared twice, the later row by id would overwrite the earlier one.
            foreach (DataRow dr in dtbRunData.Rows)
                hsbRunData[Convert.ToString(dr["item_id"])] = Convert.ToString(dr["item_data"]);
        }

        /// <summary>
        /// 根据运行编号获取表单数据
        /// </summary>
        /// <param name="runId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectByRunId(long runId)
        {
            // 表单数据：每个字段一行（item_id, item_data）
            return Query("SELECT item_id, item_data FROM org_flow_run_data WHERE run_id = @run_id ORDER BY id", new SqlParameter("@run_id", runId));
        }

        /// <summary>
        /// 提取数据(流程条件)
        /// </summary>
        /// <param name="runId"></param>
        /// <param name="itemId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetItemData( long runId , string itemId )
        {
            // 没有该字段的数据时为空
            return Convert.ToString(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text, "SELECT item_data FROM org_flow_run_data WHERE run_id = @run_id AND item_id = @item_id",
                new SqlParameter("@run_id", runId), new SqlParameter("@item_id", itemId ?? ""))) ?? "";
        }

        /// <summary>
        /// 保存字段的数据（没有时插入）
        /// </summary>
        /// <param name="runId"></param>
        /// <param name="itemId"></param>
        /// <param name="itemData"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InsertOrUpdate(long runId, string itemId, string itemData)
        {
            // ON CONFLICT (run_id, item_id) needs a unique index or constraint on exactly those
            // columns. EXCLUDED.item_data is the value this INSERT tried to write, so an existing
            // row takes the new value, and a null itemData stores NULL.
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, "INSERT INTO org_flow_run_data (run_id, item_id, item_data) VALUES (@run_id, @item_id, @item_data)"
                + " ON CONFLICT (run_id, item_id) DO UPDATE SET item_data = EXCLUDED.item_data", new SqlParameter("@run_id", runId), new SqlParameter("@item_id", itemId),
                new SqlParameter("@item_data", (object)itemData ?? DBNull.Value));
        }
    }
}

/*
 * Reads and writes the design steps of a flow in org_flow_process, along with lookups that join
 * those steps to running work (org_flow_run), users and departments. Most public methods build one
 * parameterised statement and send it through the private Query or Execute helpers, which run it
 * against DbConfig.ConnectionString. Writes take a FlowProcessData and bind all of its fields
 * through Params. Each INSERT or UPDATE names only the columns it changes, so one parameter set
 * serves the full insert and the narrow per-part updates alike. Step users and departments are
 * stored as comma-wrapped id lists and matched with instr.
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
    /// 数据访问类FlowProcessDao。
    /// </summary>
	public class FlowProcessDao
	{
        /// <summary>
        /// Returns only the first table of the DataSet that SqlHelper fills; a SELECT with no
        /// matching rows still yields that table, just empty.
        /// </summary>
        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        /// <summary>
        /// The affected-row count is discarded, so callers cannot tell whether the WHERE clause
        /// matched anything.
        /// </summary>
        private static void Execute(string sql, params SqlParameter[] parameters)
        {
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// A C# null becomes DBNull.Value because ADO.NET treats a parameter whose Value is null as
        /// not supplied; SqlParameter infers the SQL type from the value.
        /// </summary>
        private static SqlParameter Param(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// 可为空的整数（为空时仍按整数传递）
        /// </summary>
        private static SqlParameter Param(string name, int? value)
        {
            // Nullable int arguments bind to this overload instead of the object one, so a null
            // still goes out typed as SqlDbType.Int rather than leaving the type to be inferred
            // from DBNull.
            return new SqlParameter(name, SqlDbType.Int) { Value = value.HasValue ? value.Value : DBNull.Value };
        }

        private static SqlParameter[] Params(FlowProcessData data)
        {
            return new[]
            {
                Param("@process_id", data.ProcessId), Param("@flow_id", data.FlowId), Param("@prcs_id", data.PrcsId), Param("@prcs_name", data.PrcsName),
                Param("@prcs_guid", data.PrcsGuid ?? Guid.NewGuid().ToString()), Param("@forms_title", data.FormsTitle), Param("@forms_id", data.FormsId),
                Param("@forms_verify_type", data.FormsVerifyType), Param("@forms_begin_user", data.FormsBeginUser), Param("@forms_random", data.FormsRandom),
                Param("@forms_attach", data.FormsAttach), Param("@approval_field", data.ApprovalField), Param("@prcs_item", data.PrcsItem),
                Param("@auto_item", data.AutoItem), Param("@hidden_item", data.HiddenItem), Param("@prcs_user", data.PrcsUser), Param("@prcs_dept", data.PrcsDept),
                Param("@prcs_to", data.PrcsTo), Param("@set_left", data.SetLeft), Param("@set_top", data.SetTop), Param("@condition_in", data.ConditionIn),
                Param("@condition_in_formula", data.ConditionInFormula), Param("@condition_out", data.ConditionOut),
                Param("@condition_out_formula", data.ConditionOutFormula), Param("@condition_desc", data.ConditionDesc), Param("@comment", data.Comment),
                Param("@turn_priv", data.TurnPriv), Param("@user_filter", data.UserFilter), Param("@auto_type", data.AutoType), Param("@user_lock", data.UserLock),
                Param("@top_default", data.TopDefault), Param("@auto_user_op", data.AutoUserOp), Param("@auto_user", data.AutoUser), Param("@time_out", data.TimeOut),
                Param("@allow_back", data.AllowBack), Param("@attach_priv", data.AttachPriv)
            };
        }

        /// <summary>
        /// process_id and the six forms_* columns are not in this list. The order must stay paired,
        /// position for position, with InsertValues.
        /// </summary>
        private const string InsertColumns = "flow_id, prcs_id, prcs_name, prcs_guid, approval_field, prcs_item, auto_item, hidden_item, prcs_user, prcs_dept, prcs_to, "
            + "set_left, set_top, condition_in, condition_in_formula, condition_out, condition_out_formula, condition_desc, comment, turn_priv, user_filter, auto_type, "
            + "user_lock, top_default, auto_user_op, auto_user, time_out, allow_back, attach_priv";

        /// <summary>
        /// Placeholders match InsertColumns one to one; a new column has to be added here, in
        /// InsertColumns and in Params.
        /// </summary>
        private const string InsertValues = "@flow_id, @prcs_id, @prcs_name, @prcs_guid, @approval_field, @prcs_item, @auto_item, @hidden_item, @prcs_user, @prcs_dept, "
            + "@prcs_to, @set_left, @set_top, @condition_in, @condition_in_formula, @condition_out, @condition_out_formula, @condition_desc, @comment, @turn_priv, "
            + "@user_filter, @auto_type, @user_lock, @top_default, @auto_user_op, @auto_user, @time_out, @allow_back, @attach_priv";

        /// <summary>
        /// SET list shared by SetBase and SetBaseWithOpenForms. It leaves out the user lists,
        /// conditions, item lists, attach_priv and designer position, which have their own setters.
        /// comment and auto_user_op are also written by SetPrcsItemPriv and SetPrcsUser, so
        /// whichever call runs last decides them.
        /// </summary>
        private const string BaseColumns = "prcs_id = @prcs_id, prcs_name = @prcs_name, approval_field = @approval_field, prcs_to = @prcs_to, comment = @comment, "
            + "turn_priv = @turn_priv, user_filter = @user_filter, auto_type = @auto_type, user_lock = @user_lock, top_default = @top_default, "
            + "auto_user_op = @auto_user_op, auto_user = @auto_user, time_out = @time_out, allow_back = @allow_back";

        /// <summary>
        /// Appended only by SetBaseWithOpenForms; the plain update leaves these form columns as
        /// stored.
        /// </summary>
        private const string OpenFormsColumns = "forms_title = @forms_title, forms_id = @forms_id, forms_verify_type = @forms_verify_type, "
            + "forms_begin_user = @forms_begin_user, forms_random = @forms_random, forms_attach = @forms_attach";

        /// <summary>
        /// 工作的流程中某一设计步骤，连同工作编号、名称
        /// </summary>
        private const string RunDesign = "SELECT r.run_id, r.run_name, p.* FROM org_flow_run r JOIN org_flow_process p ON p.flow_id = r.flow_id WHERE r.run_id = @run_id";
        /// <summary>
        /// 获取流程实例的信息
        /// </summary>
        /// <param name="runId"></param>
        /// <param name="prcsId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectRunInfo(long runId, int prcsId)
        {
            // Joins the run to every step of its flow and keeps the one with this step number,
            // returning run_id and run_name ahead of the step columns. A missing run, or a prcs_id
            // not in that flow, gives an empty table.
            return Query(RunDesign + " AND p.prcs_id = @prcs_id", Param("@run_id", runId), Param("@prcs_id", prcsId));
        }

        /// <summary>
        /// 获取流程实例的信息
        /// </summary>
        /// <param name="runId"></param>
        /// <param name="flowPrcs"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectDesignInfo(long runId, int flowPrcs)
        {
            // Same join, but the step is picked by its row key process_id rather than its step
            // number, so flowPrcs must be a process_id.
            return Query(RunDesign + " AND p.process_id = @process_id", Param("@run_id", runId), Param("@process_id", flowPrcs));
        }

        /// <summary>
        /// 根据进程编号获取相关信息
        /// </summary>
        /// <param name="processId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectById(int processId)
        {
            // Empty table when no step has that process_id.
            return Query("SELECT * FROM org_flow_process WHERE process_id = @process_id", Param("@process_id", processId));
        }

        /// <summary>
        /// 根据流程编号查询起始步骤
        /// </summary>
        /// <param name="flowId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectByFlowId(int flowId)
        {
            // 流程的全部步骤，按步骤编号排列（第一行为起始步骤）
            return Query("SELECT * FROM org_flow_process WHERE flow_id = @flow_id ORDER BY prcs_id", Param("@flow_id", flowId));
        }

        /// <summary>
        /// 根据流程编号查询步骤编号最小的
        /// </summary>
        /// <param name="flowId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectFirstByFlowId(int flowId)
        {
            // LIMIT 1 after ORDER BY prcs_id keeps the lowest-numbered step; for example, steps 1,
            // 2 and 5 give step 1. A flow with no steps yields an empty table.
            return Query("SELECT * FROM org_flow_process WHERE flow_id = @flow_id ORDER BY prcs_id LIMIT 1", Param("@flow_id", flowId));
        }

        /// <summary>
        /// 根据流程流水编号查询步骤
        /// </summary>
        /// <param name="runId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectByRunId(long runId)
        {
            // Resolves the run's flow_id through org_flow_run and returns that flow's whole step
            // list in step order; a missing run gives no rows.
            return Query("SELECT p.* FROM org_flow_process p JOIN org_flow_run r ON r.flow_id = p.flow_id WHERE r.run_id = @run_id ORDER BY p.prcs_id",
                Param("@run_id", runId));
        }

        /// <summary>
        /// 添加流程进程。
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Insert(FlowProcessData data)
        {
            // Writes only the InsertColumns set, so any form settings on data are ignored here.
            Execute("INSERT INTO org_flow_process (" + InsertColumns + ") VALUES (" + InsertValues + ")", Params(data));
        }

        /// <summary>
        /// 添加流程进程。
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InsertWithOpenForms(FlowProcessData data)
        {
            // Same as Insert plus the six forms_* columns, all fed from the same Params array.
            Execute("INSERT INTO org_flow_process (" + InsertColumns + ", forms_title, forms_id, forms_verify_type, forms_begin_user, forms_random, forms_attach) VALUES ("
                + InsertValues + ", @forms_title, @forms_id, @forms_verify_type, @forms_begin_user, @forms_random, @forms_attach)", Params(data));
        }

        /// <summary>
        /// 根据进程编号删除数据
        /// </summary>
        /// <param name="processId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Delete(int processId)
        {
            // Removes only this design step row.
            Execute("DELETE FROM org_flow_process WHERE process_id = @process_id", Param("@process_id", processId));
        }

        /// <summary>
        /// 更新步骤基本属性
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetBase(FlowProcessData data)
        {
            // Rewrites every BaseColumns field from data, so a field left null on data is stored
            // as NULL rather than kept.
            Execute("UPDATE org_flow_process SET " + BaseColumns + " WHERE process_id = @process_id", Params(data));
        }

        /// <summary>
        /// 更新步骤基本属性
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetBaseWithOpenForms(FlowProcessData data)
        {
            // Same as SetBase plus the forms_* columns, in one statement.
            Execute("UPDATE org_flow_process SET " + BaseColumns + ", " + OpenFormsColumns + " WHERE process_id = @process_id", Params(data));
        }


        /// <summary>
        /// 更新步骤操作权限。
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetPrcsItemPriv(FlowProcessData data)
        {
            // prcs_item, attach_priv and comment are replaced together; a null on data clears the
            // stored value.
            Execute("UPDATE org_flow_process SET prcs_item = @prcs_item, attach_priv = @attach_priv, comment = @comment WHERE process_id = @process_id", Params(data));
        }

        /// <summary>
        /// 更新自动选人列表
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetAutoItem(FlowProcessData data)
        {
            // Only auto_item changes; the other bound parameters are not referenced.
            Execute("UPDATE org_flow_process SET auto_item = @auto_item WHERE process_id = @process_id", Params(data));
        }

        /// <summary>
        /// 更新步骤中主办/经办人及监控人
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetPrcsUser(FlowProcessData data)
        {
            // 经办人 prcs_user、经办部门 prcs_dept、主办人 auto_user_op
            Execute("UPDATE org_flow_process SET prcs_user = @prcs_user, prcs_dept = @prcs_dept, auto_user_op = @auto_user_op WHERE process_id = @process_id", Params(data));
        }

        /// <summary>
        /// 更新步骤中可选会签字段
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetHiddenItem(FlowProcessData data)
        {
            // Only hidden_item changes; a null stores NULL.
            Execute("UPDATE org_flow_process SET hidden_item = @hidden_item WHERE process_id = @process_id", Params(data));
        }

        /// <summary>
        /// 更新步骤中转条件
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetCondition(FlowProcessData data)
        {
            // All five condition columns are replaced together, so a null formula on data clears
            // the stored one.
            Execute("UPDATE org_flow_process SET condition_in = @condition_in, condition_in_formula = @condition_in_formula, condition_out = @condition_out, "
                + "condition_out_formula = @condition_out_formula, condition_desc = @condition_desc WHERE process_id = @process_id", Params(data));
        }

        /// <param name="processId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable ByUser(int processId)
        {
            // 步骤的经办人
            return Query("SELECT u.id, u.user_id, u.user_name, u.dept_id FROM org_user u JOIN org_flow_process p ON instr(COALESCE(p.prcs_user, ''), ',' || u.id || ',') > 0"
                + " WHERE p.process_id = @process_id ORDER BY u.id", Param("@process_id", processId));
        }

        /// <param name="processId"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable ByDept(int processId)
        {
            // 步骤的经办部门
            return Query("SELECT d.dept_id, d.dept_name, d.parent_dept FROM org_department d JOIN org_flow_process p ON instr(COALESCE(p.prcs_dept, ''), ',' || d.dept_id || ',') > 0"
                + " WHERE p.process_id = @process_id ORDER BY d.dept_id", Param("@process_id", processId));
        }
        /// <summary>
        /// 获取流程实例中，必经步骤的人员信息
        /// </summary>
        /// <param name="runId"></param>
        /// <param name="prcsId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataSet AutoUser(long runId, int prcsId)
        {
            // 工作所属流程中该步骤的经办人
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text,
                "SELECT u.id, u.user_id, u.user_name, u.dept_id FROM org_flow_run r JOIN org_flow_process p ON p.flow_id = r.flow_id AND p.prcs_id = @prcs_id"
                + " JOIN org_user u ON instr(COALESCE(p.prcs_user, ''), ',' || u.id || ',') > 0 WHERE r.run_id = @run_id ORDER BY u.id",
                Param("@run_id", runId), Param("@prcs_id", prcsId));
        }

        /// <summary>
        /// 获取流程实例步骤名称
        /// </summary>
        /// <param name="runPrcsId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetPrcsNameByRunPrcsId(long runPrcsId)
        {
            // Follows the run-step row (org_flow_run_prcs.id) to its run, then to the design step
            // with the same flow_id and prcs_id, and returns that step's name. Convert.ToString
            // turns a missing row or a NULL name into an empty string.
            return Convert.ToString(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "SELECT p.prcs_name FROM org_flow_run_prcs rp JOIN org_flow_run r ON r.run_id = rp.run_id JOIN org_flow_process p ON p.flow_id = r.flow_id AND p.prcs_id = rp.prcs_id"
                + " WHERE rp.id = @id", Param("@id", runPrcsId))) ?? "";
        }

        /// <summary>
        /// 记录流程设计器中节点位置
        /// </summary>
        /// <param name="processId"></param>
        /// <param name="setLeft"></param>
        /// <param name="setTop"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SavePosition(int processId, int setLeft, int setTop)
        {
            // Stores only the designer coordinates; every other column stays as it is.
            Execute("UPDATE org_flow_process SET set_left = @set_left, set_top = @set_top WHERE process_id = @process_id",
                Param("@set_left", setLeft), Param("@set_top", setTop), Param("@process_id", processId));
        }
    }
}

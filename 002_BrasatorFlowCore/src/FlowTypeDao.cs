/*
 * Reads and writes flow definitions in org_flow_type and answers permission checks against them.
 * Most lists go through SortName, which adds the category name. The create and query checks match
 * the user against comma-wrapped id lists in new_user, new_dept, query_user and manage_user.
 * Writes bind every FlowTypeData field through Params, and Insert returns the new flow_id. The two
 * UPDATE forms differ in which columns they leave alone, and narrow setters cover the user and
 * field lists.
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
    /// 数据访问类FlowTypeDao。
    /// </summary>
	public class FlowTypeDao
	{
        /// <summary>
        /// The left join keeps types whose sort_id has no category, with sort_name NULL.
        /// </summary>
        private const string SortName = "SELECT t.*, s.sort_name FROM org_flow_type t LEFT JOIN org_flow_sort s ON s.sort_id = t.sort_id";

        /// <summary>
        /// 用户可以新建：新建人员含该用户，或新建部门含该用户所在部门（部门 0 为全体）
        /// </summary>
        private const string NewPopedom = "(instr(COALESCE(t.new_user, ''), ',' || @user_id || ',') > 0 OR instr(COALESCE(t.new_dept, ''), ',0,') > 0"
            + " OR EXISTS (SELECT 1 FROM org_user u WHERE u.id::text = @user_id AND instr(COALESCE(t.new_dept, ''), ',' || u.dept_id || ',') > 0))";

        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }

        private static void Execute(string sql, params SqlParameter[] parameters)
        {
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// null becomes DBNull.Value, since a parameter with a null Value counts as not supplied.
        /// </summary>
        private static SqlParameter Param(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// 获取 数据
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectAll()
        {
            // Ordered by category, then pindx, then flow_id for ties.
            return Query("SELECT * FROM org_flow_type ORDER BY sort_id, pindx, flow_id");
        }

        /// <summary>
        /// 获取 数据
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectAllWithSortName()
        {
            // Same order as SelectAll, with sort_name added.
            return Query(SortName + " ORDER BY t.sort_id, t.pindx, t.flow_id");
        }

        /// <summary>
        /// 根据流程编号查询流程相关信息
        /// </summary>
        /// <param name="flowId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectByFlowId(int flowId)
        {
            // Empty table when the flow does not exist.
            return Query(SortName + " WHERE t.flow_id = @flow_id", Param("@flow_id", flowId));
        }

        /// <summary>
        /// 根据编号查询流程相关信息
        /// </summary>
        /// <param name="runId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectByRunId(long runId)
        {
            // The subquery gives the run's flow_id; a missing run makes it NULL, so nothing
            // matches and the table is empty.
            return Query(SortName + " WHERE t.flow_id = (SELECT r.flow_id FROM org_flow_run r WHERE r.run_id = @run_id)", Param("@run_id", runId));
        }

        /// <summary>
        /// 检查表单编号是否被使用
        /// </summary>
        /// <param name="formId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectByFormId(int formId)
        {
            // A form counts as used when it sits in any of the three form slots; a type holding
            // form 7 in form_id3 is found just like one holding it in form_id.
            return Query("SELECT * FROM org_flow_type WHERE form_id = @form_id OR form_id2 = @form_id OR form_id3 = @form_id ORDER BY flow_id", Param("@form_id", formId));
        }

        /// <summary>
        /// 根据类型编号查询该类型下的流程
        /// </summary>
        /// <param name="flowSort"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectAllByFlowSort(int flowSort)
        {
            // Within one category, ordered by pindx and then flow_id.
            return Query(SortName + " WHERE t.sort_id = @sort_id ORDER BY t.pindx, t.flow_id", Param("@sort_id", flowSort));
        }

        /// <param name="userId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectAllWithNewPopedom(string userId)
        {
            // A null userId is sent as an empty string, because a NULL in the || concatenations
            // would make every pattern NULL.
            return Query(SortName + " WHERE " + NewPopedom + " ORDER BY t.sort_id, t.pindx, t.flow_id", Param("@user_id", userId ?? ""));
        }

        /// <summary>
        /// 判断是否具有新建流程权限
        /// </summary>
        /// <param name="flowId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsNewPopedom(int flowId, string userId)
        {
            // True when the type exists and any NewPopedom branch holds. For example, new_dept
            // ',0,' opens the flow to every user, and new_dept ',5,' opens it to users whose
            // dept_id is 5.
            return Query("SELECT t.flow_id FROM org_flow_type t WHERE t.flow_id = @flow_id AND " + NewPopedom,
                Param("@flow_id", flowId), Param("@user_id", userId ?? "")).Rows.Count > 0;
        }

        /// <summary>
        /// 根据类型编号查询该类型下的流程
        /// </summary>
        /// <param name="flowSort"></param>
        /// <param name="userId"></param>
        /// <param name="isAdministrator"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable SelectExcelByFlowSort(int flowSort, string userId, bool isAdministrator)
        {
            // @is_admin is a boolean evaluated inside the SQL, so admins get every exportable type
            // of the category; other users must appear in query_user or manage_user.
            return Query(SortName + " WHERE t.sort_id = @sort_id AND t.query_excel = 1 AND (@is_admin OR instr(COALESCE(t.query_user, ''), ',' || @user_id || ',') > 0"
                + " OR instr(COALESCE(t.manage_user, ''), ',' || @user_id || ',') > 0) ORDER BY t.pindx, t.flow_id",
                Param("@sort_id", flowSort), Param("@is_admin", isAdministrator), Param("@user_id", userId ?? ""));
        }

        /// <summary>
        /// 检查用户是否具有查询权限
        /// </summary>
        /// <param name="flowId"></param>
        /// <param name="userId"></param>
        /// <param name="isAdministrator"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsQueryManager(int flowId, string userId, bool isAdministrator)
        {
            // isAdministrator short-circuits before any query runs; otherwise the flow must list
            // the user in query_user or manage_user.
            return isAdministrator || Query("SELECT flow_id FROM org_flow_type WHERE flow_id = @flow_id AND (instr(COALESCE(query_user, ''), ',' || @user_id || ',') > 0"
                + " OR instr(COALESCE(manage_user, ''), ',' || @user_id || ',') > 0)", Param("@flow_id", flowId), Param("@user_id", userId ?? "")).Rows.Count > 0;
        }

        private static SqlParameter[] Params(FlowTypeData data)
        {
            return new[]
            {
                Param("@flow_id", data.FlowId), Param("@flow_no", data.FlowNo), Param("@flow_name", data.FlowName), Param("@sort_id", data.FlowSort),
                Param("@flow_type", data.FlowType), Param("@form_id", data.FormId), Param("@form_id2", data.FormId2), Param("@form_id3", data.FormId3),
                Param("@subflow", data.SubFlow), Param("@auto_name", data.AutoName), Param("@auto_counter", data.AutoCounter), Param("@auto_len", data.AutoLen),
                Param("@auto_edit", data.AutoEdit), Param("@new_user", data.NewUser), Param("@new_dept", data.NewDept), Param("@manage_user", data.ManageUser),
                Param("@query_user", data.QueryUser), Param("@title_item", data.TitleItem), Param("@query_item", data.QueryItem), Param("@rule_other", data.RuleOther),
                Param("@flow_desc", data.FlowDesc), Param("@flow_doc", data.FlowDoc), Param("@copy_flag", data.CopyFlag), Param("@query_excel", data.QueryExcel),
                Param("@pindx", data.Pindx), Param("@print_model", data.PrintModel), Param("@docx_split_print", data.DocxSplitPrint),
                Param("@pdf_split_print", data.PdfSplitPrint), Param("@print_template_signature", data.PrintTemplateSignature),
                Param("@print_template_attach", data.PrintTemplateAttach), Param("@print_template_comment", data.PrintTemplateComment),
                Param("@print_template_diagram", data.PrintTemplateDiagram)
            };
        }

        /// <summary>
        /// 基础设定（不含名称、分类、表单及人员）
        /// </summary>
        private const string Settings = "flow_type = @flow_type, subflow = @subflow, auto_name = @auto_name, auto_counter = @auto_counter, auto_len = @auto_len, "
            + "auto_edit = @auto_edit, rule_other = @rule_other, flow_desc = @flow_desc, flow_doc = @flow_doc, copy_flag = @copy_flag, query_excel = @query_excel, "
            + "pindx = @pindx, print_model = @print_model, docx_split_print = @docx_split_print, pdf_split_print = @pdf_split_print, "
            + "print_template_signature = @print_template_signature, print_template_attach = @print_template_attach, "
            + "print_template_comment = @print_template_comment, print_template_diagram = @print_template_diagram";

        /// <summary>
        /// 添加流程
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Insert(FlowTypeData data)
        {
            // flow_id is not written; RETURNING flow_id hands back the key of the new row, which
            // ExecuteScalar reads and Convert.ToInt32 returns.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                "INSERT INTO org_flow_type (flow_no, flow_name, sort_id, flow_type, form_id, form_id2, form_id3, subflow, auto_name, auto_counter, auto_len, auto_edit, "
                + "new_user, new_dept, manage_user, query_user, title_item, query_item, rule_other, flow_desc, flow_doc, copy_flag, query_excel, pindx, print_model, "
                + "docx_split_print, pdf_split_print, print_template_signature, print_template_attach, print_template_comment, print_template_diagram) VALUES "
                + "(@flow_no, @flow_name, @sort_id, @flow_type, @form_id, @form_id2, @form_id3, @subflow, @auto_name, @auto_counter, @auto_len, @auto_edit, "
                + "@new_user, @new_dept, @manage_user, @query_user, @title_item, @query_item, @rule_other, @flow_desc, @flow_doc, @copy_flag, @query_excel, @pindx, "
                + "@print_model, @docx_split_print, @pdf_split_print, @print_template_signature, @print_template_attach, @print_template_comment, "
                + "@print_template_diagram) RETURNING flow_id", Params(data)));
        }

        /// <summary>
        /// 更新流程基础设定
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Update(FlowTypeData data)
        {
            // Writes the number, name, category, the three form slots and Settings. new_user,
            // new_dept, manage_user, query_user, title_item and query_item stay as stored and
            // change only through their own setters.
            Execute("UPDATE org_flow_type SET flow_no = @flow_no, flow_name = @flow_name, sort_id = @sort_id, form_id = @form_id, form_id2 = @form_id2, "
                + "form_id3 = @form_id3, " + Settings + " WHERE flow_id = @flow_id", Params(data));
        }

        /// <summary>
        /// 更新流程基础设定（导入的方式）
        /// </summary>
        /// <param name="data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ImportUpdate(FlowTypeData data)
        {
            // Leaves flow_no, flow_name, sort_id and the form slots untouched, but overwrites
            // title_item and query_item along with Settings.
            Execute("UPDATE org_flow_type SET " + Settings + ", title_item = @title_item, query_item = @query_item WHERE flow_id = @flow_id", Params(data));
        }


        /// <summary>
        /// 更新流程管理人员权限（导入的方式）
        /// </summary>
        /// <param name="flowId"></param>
        /// <param name="manageUser"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateManageUser(int flowId, string manageUser)
        {
            // Replaces the whole manage_user list; a null stores NULL, which IsQueryManager then
            // treats as listing nobody.
            Execute("UPDATE org_flow_type SET manage_user = @manage_user WHERE flow_id = @flow_id", Param("@manage_user", manageUser), Param("@flow_id", flowId));
        }

        /// <summary>
        /// 更新流程管理人员权限（导入的方式）
        /// </summary>
        /// <param name="flowId"></param>
        /// <param name="queryUser"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateQueryUser(int flowId, string queryUser)
        {
            // Replaces the whole query_user list; a null leaves only manage_user or admin rights
            // for querying.
            Execute("UPDATE org_flow_type SET query_user = @query_user WHERE flow_id = @flow_id", Param("@query_user", queryUser), Param("@flow_id", flowId));
        }

        /// <summary>
        /// 更新流程标题字段（导入的方式）
        /// </summary>
        /// <param name="flowId"></param>
        /// <param name="titleItem"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateTitleItem(int flowId, string titleItem)
        {
            // Replaces title_item on its own; a null stores NULL.
            Execute("UPDATE org_flow_type SET title_item = @title_item WHERE flow_id = @flow_id", Param("@title_item", titleItem), Param("@flow_id", flowId));
        }

        /// <summary>
        /// 更新流程查询字段（导入的方式）
        /// </summary>
        /// <param name="flowId"></param>
        /// <param name="queryItem"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateQueryItem(int flowId, string queryItem)
        {
            // Replaces query_item on its own; a null stores NULL.
            Execute("UPDATE org_flow_type SET query_item = @query_item WHERE flow_id = @flow_id", Param("@query_item", queryItem), Param("@flow_id", flowId));
        }

        /// <summary>
        /// 更新办理人新建字段
        /// </summary>
        /// <param name="flowId"></param>
        /// <param name="newUser"></param>
        /// <param name="newDept"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateNewPriv(int flowId, string newUser, string newDept)
        {
            // Both lists are written together; a null for either clears it, which turns off the
            // matching branch of NewPopedom.
            Execute("UPDATE org_flow_type SET new_user = @new_user, new_dept = @new_dept WHERE flow_id = @flow_id",
                Param("@new_user", newUser), Param("@new_dept", newDept), Param("@flow_id", flowId));
        }
    }
}

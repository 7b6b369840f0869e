/*
 * Runs SQL text supplied by callers on DbConfig.ConnectionString through SqlHelper. It turns the
 * results into strings, integers, rows or lists of small anonymous objects. Apart from Update,
 * which binds parameters, the SQL is executed exactly as passed in. Update writes an oa_flow_type
 * object back to its row, using Switch to turn flag strings into 1 or 0 and Param to send nulls as
 * DBNull.
 */
using Brasator.FlowCore.Data;
using FlowCore;
using Microsoft.Data.SqlClient;

namespace ExpressOA.Base
{
    /// <summary>
    /// 旧版页面的快捷数据库访问：SQL 由页面拼成，经 SqlHelper 在配置的数据库上执行
    /// </summary>
    public static class QuickSQL
    {
        /// <summary>
        /// 第一行第一列的值；没有记录或为 NULL 时为空字符串
        /// </summary>
        public static string ReadFieldValue(string strSql)
        {
            object value = SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text, strSql);
            // ExecuteScalar gives null when there is no row and DBNull for a NULL column; both map
            // to "".
            return value == null || value == DBNull.Value ? "" : Convert.ToString(value);
        }

        /// <summary>
        /// 第一行第一列的整数值；没有记录或不是整数时为缺省值
        /// </summary>
        public static int ReadFieldValue(string strSql, int defaultValue)
        {
            // This goes through the string overload, so "12" gives 12, while "12.5", "" or a NULL
            // value give defaultValue.
            return int.TryParse(ReadFieldValue(strSql), out int value) ? value : defaultValue;
        }

        /// <summary>
        /// 第一行第一列的值；没有记录或为 NULL 时为缺省值
        /// </summary>
        public static string ReadFieldValue(string strSql, string defaultValue)
        {
            object value = SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text, strSql);
            // This matches the first overload except that the caller's default replaces "".
            return value == null || value == DBNull.Value ? defaultValue : Convert.ToString(value);
        }

        public static DataSet ReadDataSet(string strSql)
        {
            // Every result set is returned, not only the first.
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, strSql);
        }

        /// <summary>
        /// 第一行；没有记录时为 null
        /// </summary>
        public static DataRow ReadDataRow(string strSql)
        {
            // Only the first table is read; a query that returns several result sets has the rest
            // ignored.
            DataTable table = ReadDataSet(strSql).Tables[0];
            return table.Rows.Count > 0 ? table.Rows[0] : null;
        }

        /// <summary>
        /// 表中某列等于该值的第一行；没有时为 null
        /// </summary>
        public static DataRow ReadDataRow(DataTable dtbTable, string strColumn, string strValue)
        {
            // Cells are compared as strings with ordinal, case-sensitive equality, and DBNull
            // compares as "". A null strValue therefore never matches, and a column name not in
            // the table throws.
            return dtbTable.AsEnumerable().FirstOrDefault(row => Convert.ToString(row[strColumn]) == strValue);
        }

        public static void ExecuteSqlNonQuery(string strSql)
        {
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, strSql);
        }

        /// <summary>
        /// 流程分类（sort_id、sort_name），同时填入传入的表
        /// </summary>
        public static IEnumerable<object> SelectFlowSort(DataTable dtbSort)
        {
            // Merge adds the DAO rows to the caller's table. Without a primary key, calling this
            // twice on the same table duplicates the rows.
            dtbSort.Merge(Brasator.FlowCore.FlowSortDao.SelectAll());
            // ToList builds the list at once, so later changes to dtbSort do not show in it.
            return dtbSort.AsEnumerable().Select(row => new { sort_id = Convert.ToString(row["sort_id"]), sort_name = Convert.ToString(row["sort_name"]) }).ToList();
        }

        /// <summary>
        /// 表单（form_id、form_name）
        /// </summary>
        public static IEnumerable<object> SelectForm(string strSql)
        {
            // The query must return columns named form_id and form_name, or the row indexer
            // throws.
            return ReadDataSet(strSql).Tables[0].AsEnumerable()
                .Select(row => new { form_id = Convert.ToString(row["form_id"]), form_name = Convert.ToString(row["form_name"]) }).ToList();
        }

        /// <summary>
        /// 保存流程类型的编辑项（0/1 的开关写为整数）
        /// </summary>
        public static void Update(oa_flow_type objFlowType)
        {
            // Every listed column is overwritten, including with NULL. flow_id only picks the row;
            // when it matches nothing, no row changes.
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text,
                "UPDATE oa_flow_type SET sort_id = @sort_id, flow_no = @flow_no, flow_name = @flow_name, form_id = @form_id, flow_type = @flow_type, "
                + "rule_other = @rule_other, flow_doc = @flow_doc, flow_desc = @flow_desc, auto_name = @auto_name, auto_counter = @auto_counter, "
                + "auto_len = @auto_len, auto_edit = @auto_edit, form_id2 = @form_id2, form_id3 = @form_id3, is_docx_split_print = @is_docx_split_print, "
                + "is_pdf_split_print = @is_pdf_split_print, is_print_template_signature = @is_print_template_signature, "
                + "is_print_template_attach = @is_print_template_attach, is_print_template_comment = @is_print_template_comment, "
                + "is_print_template_diagram = @is_print_template_diagram, is_query_excel = @is_query_excel WHERE flow_id = @flow_id",
                Param("@sort_id", objFlowType.sort_id), Param("@flow_no", objFlowType.flow_no), Param("@flow_name", objFlowType.flow_name),
                Param("@form_id", objFlowType.form_id), Param("@flow_type", objFlowType.flow_type), Param("@rule_other", objFlowType.rule_other),
                Param("@flow_doc", objFlowType.flow_doc), Param("@flow_desc", objFlowType.flow_desc), Param("@auto_name", objFlowType.auto_name),
                Param("@auto_counter", objFlowType.auto_counter), Param("@auto_len", objFlowType.auto_len), Param("@auto_edit", objFlowType.auto_edit),
                Param("@form_id2", objFlowType.form_id2), Param("@form_id3", objFlowType.form_id3),
                Param("@is_docx_split_print", Switch(objFlowType.is_docx_split_print)), Param("@is_pdf_split_print", Switch(objFlowType.is_pdf_split_print)),
                Param("@is_print_template_signature", Switch(objFlowType.is_print_template_signature)),
                Param("@is_print_template_attach", Switch(objFlowType.is_print_template_attach)),
                Param("@is_print_template_comment", Switch(objFlowType.is_print_template_comment)),
                Param("@is_print_template_diagram", Switch(objFlowType.is_print_template_diagram)),
                Param("@is_query_excel", Switch(objFlowType.is_query_excel)), Param("@flow_id", objFlowType.flow_id));
        }

        /// <summary>
        /// Only the exact string "1" gives 1; "true", "Y", " 1" and null all give 0.
        /// </summary>
        private static int Switch(string value) => value == "1" ? 1 : 0;

        /// <summary>
        /// Null strings become DBNull, so the column is set to NULL; int properties are never null
        /// and are always written as numbers.
        /// </summary>
        private static SqlParameter Param(string name, object value) => new SqlParameter(name, value ?? DBNull.Value);

        /// <summary>
        /// 流程类型表 oa_flow_type 中可编辑的列
        /// </summary>
        public class oa_flow_type
        {
            /// <summary>
            /// This is the key used in the WHERE clause and is never itself updated.
            /// </summary>
            public int flow_id { get; set; }
            public int sort_id { get; set; }
            public string flow_no { get; set; }
            public string flow_name { get; set; }
            public int form_id { get; set; }
            public string flow_type { get; set; }
            public string rule_other { get; set; }
            public string flow_doc { get; set; }
            public string flow_desc { get; set; }
            public string auto_name { get; set; }
            public string auto_counter { get; set; }
            public int auto_len { get; set; }
            public string auto_edit { get; set; }
            public int form_id2 { get; set; }
            public int form_id3 { get; set; }
            /// <summary>
            /// This and the is_ flags below are strings, and Update turns each into 1 or 0 through
            /// Switch.
            /// </summary>
            public string is_docx_split_print { get; set; }
            public string is_pdf_split_print { get; set; }
            public string is_print_template_signature { get; set; }
            public string is_print_template_attach { get; set; }
            public string is_print_template_comment { get; set; }
            public string is_print_template_diagram { get; set; }
            public string is_query_excel { get; set; }
        }
    }
}

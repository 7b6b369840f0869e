/*
 * Adds to MDDatabase its settings, writing an operation log as a system-log row, and reading one
 * column of one row by key. GetColumnBaseString puts table and column names straight into SQL, so
 * it checks them against Identifier first; only the key value is passed as a parameter.
 */
using System.Text.RegularExpressions;
using Brasator.FlowCore;
using ExpressOA.Data;

namespace ExpressFlow.Data
{
    /// <summary>
    /// 表单数据库：设置、操作日志与按编号读一列
    /// </summary>
    public partial class MDDatabase
    {
        /// <summary>
        /// Lowercase letters, digits and underscores, not starting with a digit: "org_flow_form"
        /// passes, "Form-1" fails.
        /// </summary>
        private static readonly Regex Identifier = new Regex("^[a-z_][a-z0-9_]*$");

        /// <summary>
        /// 数据库的设置
        /// </summary>
        public MDConfig Config { get; } = new MDConfig();

        /// <summary>
        /// 写入操作日志：系统日志 org_log 一行（用户为操作人，类型 ESignature，内容为记录的 JSON）
        /// </summary>
        public void Create(MDOperationLogRecord operationLog)
        {
            // The whole record is serialised with Json.NET as the log content, with actor_id as
            // the log's user.
            SysLogger.Log(operationLog.actor_id, SysLogger.LogType.ESignature.ToString(), JsonConvert.SerializeObject(operationLog));
        }

        /// <summary>
        /// 按编号读一列的值（文字）：keyColumn 写作“表.列”（如 Domain.WFForm.Id）；没有该行时为空字符串
        /// </summary>
        public string GetColumnBaseString(string column, string keyColumn, string id)
        {
            // keyColumn must split into exactly a table and a key column, e.g. ("form_name",
            // "org_flow_form.form_id", "7").
            string[] arrKey = (keyColumn ?? "").Split('.');
            if (arrKey.Length != 2 || !Identifier.IsMatch(arrKey[0]) || !Identifier.IsMatch(arrKey[1]) || !Identifier.IsMatch(column ?? ""))
            {
                throw new ArgumentException("column names must be table.column identifiers", nameof(keyColumn));
            }
            // The key column is cast to varchar(100), so the id is compared as text: "7" matches
            // form_id 7. No row or a NULL value gives an empty string.
            return Convert.ToString(Funs.DB.ExecuteScalar($"SELECT {column} FROM {arrKey[0]} WHERE CAST({arrKey[1]} AS varchar(100)) = @0", id ?? "")) ?? string.Empty;
        }
    }
}

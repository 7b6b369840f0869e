/*
 * Holds one PostgreSQL connection with an open transaction for the object's whole life. Callers
 * create it, run Execute or Scalar as often as needed, call Commit, then dispose it; Dispose rolls
 * back anything not committed. RecruitData stores the run and sign ids on it so later steps in the
 * same transaction can read them.
 */
using Npgsql;

namespace ExpressFlow.Data
{
    /// <summary>
    /// 表单数据库上的一个事务。Commit 提交；未提交就释放时回滚。
    /// 签章写入（DBUpdateApproveTable.RecruitData）记下流程与签章的编号，供事务中其后的各步使用
    /// </summary>
    public sealed class BMETrans : IDisposable
    {
        private readonly NpgsqlConnection connection;

        private readonly NpgsqlTransaction transaction;

        private bool isCommitted;

        public BMETrans(MDConfig config)
        {
            this.connection = new NpgsqlConnection(config.ConnectionString);
            // Because the transaction begins here, every command built by Command runs inside it
            // from the first call.
            this.connection.Open();
            this.transaction = this.connection.BeginTransaction();
        }

        /// <summary>
        /// 本事务中签章的流程
        /// </summary>
        public long RunId { get; internal set; }

        /// <summary>
        /// 本事务中写入的签章（org_flow_sign.sign_id）
        /// </summary>
        public int SignId { get; internal set; }

        private NpgsqlCommand Command(string sql, (string Name, object Value)[] parameters)
        {
            NpgsqlCommand command = new NpgsqlCommand(sql, this.connection, this.transaction);
            foreach ((string name, object value) in parameters)
            {
                // Null values are bound as DBNull.Value.
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            }
            return command;
        }

        /// <summary>
        /// 执行语句（参数写作 @名称），返回影响的行数
        /// </summary>
        public int Execute(string sql, params (string Name, object Value)[] parameters)
        {
            using NpgsqlCommand command = this.Command(sql, parameters);
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// 查询第一行第一列（没有时为 null）
        /// </summary>
        public object Scalar(string sql, params (string Name, object Value)[] parameters)
        {
            using NpgsqlCommand command = this.Command(sql, parameters);
            object value = command.ExecuteScalar();
            // DBNull becomes null, so callers see null both when no row comes back and when the
            // value is NULL.
            return value == DBNull.Value ? null : value;
        }

        public void Commit()
        {
            this.transaction.Commit();
            this.isCommitted = true;
        }

        public void Dispose()
        {
            // Without a prior Commit, disposal rolls back, so a failure between steps inside a
            // using block undoes every earlier step.
            if (!this.isCommitted)
            {
                this.transaction.Rollback();
            }
            this.transaction.Dispose();
            this.connection.Dispose();
        }
    }
}

/*
 * Runs SQL through SqlHelper against DbConfig.ConnectionString. Queries, counts and UpdateInfo run
 * at once with the given text. Insert and Update only build a parameterised statement and queue it
 * in commands; nothing reaches the database until ExecuteNonquery runs the queue in order, sums
 * the counts and empties it. Table names, set clauses and where conditions are concatenated as
 * given; only column values become parameters.
 */
using System.Collections;
using Microsoft.Data.SqlClient;
using Brasator.FlowCore.Data;
using FlowCore;

namespace ExpressOA.Code
{
    /// <summary>
    /// 简易数据库上下文：经 SqlHelper 访问库的数据库。
    /// Insert/Update 先排队，ExecuteNonquery 时执行并返回受影响的行数；其它方法立即执行。
    /// </summary>
    public class SqlSugarDbContext
    {
        /// <summary>
        /// Queued statement text paired with its parameters, shared by Insert, Update and
        /// ExecuteNonquery for the life of this instance.
        /// </summary>
        private readonly List<KeyValuePair<string, SqlParameter[]>> commands = new List<KeyValuePair<string, SqlParameter[]>>();

        /// <summary>
        /// 查询，返回第一个结果表
        /// </summary>
        public DataTable GetComboOfDataTable(string sql)
        {
            return SqlHelper.ExecuteDataset(DbConfig.ConnectionString, CommandType.Text, sql).Tables[0];
        }

        /// <summary>
        /// UPDATE 表 SET 各赋值子句 WHERE 条件（立即执行）
        /// </summary>
        public void UpdateInfo(string table, string[] setClauses, string where)
        {
            SqlHelper.ExecuteNonQuery(DbConfig.ConnectionString, CommandType.Text, "UPDATE " + table + " SET " + string.Join(", ", setClauses) + " WHERE " + where);
        }

        /// <summary>
        /// 满足条件的行数
        /// </summary>
        public int GetCount(string table, string where)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text, "SELECT count(*) FROM " + table + " WHERE " + where));
        }

        /// <summary>
        /// 排队插入一行（列名 = 值）
        /// </summary>
        public void Insert(string table, Hashtable values)
        {
            // Keys are read once into a list so the column list and the parameters come out in the
            // same order, even though Hashtable order is unspecified; a non-string key throws
            // here.
            List<string> columns = values.Keys.Cast<string>().ToList();
            commands.Add(new KeyValuePair<string, SqlParameter[]>(
                "INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", columns.Select(c => "@" + c)) + ")",
                Parameters(values, columns)));
        }

        /// <summary>
        /// 排队更新（列名 = 值）WHERE 条件
        /// </summary>
        public void Update(string table, Hashtable values, string where)
        {
            List<string> columns = values.Keys.Cast<string>().ToList();
            commands.Add(new KeyValuePair<string, SqlParameter[]>(
                "UPDATE " + table + " SET " + string.Join(", ", columns.Select(c => c + " = @" + c)) + " WHERE " + where,
                Parameters(values, columns)));
        }

        /// <summary>
        /// 执行排队的 Insert/Update，返回受影响的行数
        /// </summary>
        public int ExecuteNonquery()
        {
            int rows = 0;
            foreach (KeyValuePair<string, SqlParameter[]> command in commands)
            {
                // Each statement is wrapped as a CTE with RETURNING 1 and its rows are counted;
                // for example, two one-row inserts return 2.
                rows += Convert.ToInt32(SqlHelper.ExecuteScalar(DbConfig.ConnectionString, CommandType.Text,
                    "WITH affected AS (" + command.Key + " RETURNING 1) SELECT count(*) FROM affected", command.Value));
            }
            // Reached only if every statement succeeded; if one throws, the list is kept,
            // including statements that already ran.
            commands.Clear();
            return rows;
        }

        private static SqlParameter[] Parameters(Hashtable values, List<string> columns)
        {
            // Null values are sent as DBNull.
            return columns.Select(c => new SqlParameter("@" + c, values[c] ?? DBNull.Value)).ToArray();
        }
    }
}

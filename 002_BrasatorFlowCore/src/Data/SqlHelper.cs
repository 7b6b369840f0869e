/*
 * Runs SQL text or stored procedures against SQL Server, PostgreSQL or MySQL, whichever
 * DbConfig.GetDbDataType reports, while callers always pass SqlParameter arrays. For PostgreSQL
 * and MySQL the parameters are first rebuilt as provider types by NpgConvertParameters or
 * MySqlConvertParameters, which also rewrite the leading "@" of each name. Each call creates its
 * own connection from the connection string, so nothing is shared between calls. The shorter
 * overloads pass a null parameter array, which every branch treats as having no parameters.
 */
using System;
using System.Data;
using System.Data.Common;

using Microsoft.Data.SqlClient;
using Npgsql;
using MySqlConnector;

using FlowCore;
using System.Runtime.CompilerServices;

namespace Brasator.FlowCore.Data
{
  public class SqlHelper
  {
    /// <summary>
    /// The affected-row count from the full overload is discarded.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public static void ExecuteNonQuery(string connectionString, CommandType commandType, string commandText)
    {
      SqlHelper.ExecuteNonQuery(connectionString, commandType, commandText, (SqlParameter[]) null);
    }

    /// <summary>
    /// If GetDbDataType returns a value none of the cases match, no command runs and 0 is returned.
    /// For SQL Server the caller's own SqlParameter objects are added to the command, so they stay
    /// attached to it until the Clear below.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
    {
      // 返回受影响的行数
      int rows = 0;
      switch (DbConfig.GetDbDataType())
      {
        case DbDataType.SqlServer:
          SqlConnection connection1 = new SqlConnection(connectionString);
          using (SqlCommand command = new SqlCommand(commandText, connection1) { CommandType = commandType })
          {
            if (commandParameters != null)
              command.Parameters.AddRange(commandParameters);
            connection1.Open();
            rows = command.ExecuteNonQuery();
            // Detaches the parameters after execution. A SqlParameter can belong to only one
            // parameter collection at a time, so without this step the same objects could not be
            // passed to a later call.
            command.Parameters.Clear();
          }
          connection1.Close();
          connection1.Dispose();
          break;
        case DbDataType.PostgreSQL:
          NpgsqlConnection connection2 = new NpgsqlConnection(connectionString);
          using (NpgsqlCommand command = new NpgsqlCommand(commandText, connection2) { CommandType = commandType })
          {
            // The converted objects are new NpgsqlParameter instances, so output values written by
            // the server are not copied back into the caller's SqlParameter array.
            NpgsqlParameter[] npgParameters = SqlHelper.NpgConvertParameters(commandParameters);
            if (npgParameters != null)
              command.Parameters.AddRange(npgParameters);
            connection2.Open();
            rows = command.ExecuteNonQuery();
            command.Parameters.Clear();
          }
          connection2.Close();
          connection2.Dispose();
          break;
        case DbDataType.MySQL:
          MySqlConnection connection3 = new MySqlConnection(connectionString);
          using (MySqlCommand command = new MySqlCommand(commandText, connection3) { CommandType = commandType })
          {
            MySqlParameter[] mySqlParameters = SqlHelper.MySqlConvertParameters(commandParameters);
            if (mySqlParameters != null)
              command.Parameters.AddRange(mySqlParameters);
            connection3.Open();
            rows = command.ExecuteNonQuery();
            command.Parameters.Clear();
          }
          connection3.Close();
          connection3.Dispose();
          break;
      }
      return rows;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText)
    {
      return SqlHelper.ExecuteDataset(connectionString, commandType, commandText, (SqlParameter[]) null);
    }

    /// <summary>
    /// Returns an empty DataSet when no case matches. The connection is never opened here; the
    /// adapter's Fill opens a closed connection itself and closes it again. Each break sits inside
    /// the using blocks, so it leaves the switch only after the adapter and command are disposed.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
    {
      DataSet dataSet = new DataSet();
      switch (DbConfig.GetDbDataType())
      {
        case DbDataType.SqlServer:
          SqlConnection connection1 = new SqlConnection(connectionString);
          using (SqlCommand command = new SqlCommand(commandText, connection1) { CommandType = commandType })
          {
            if (commandParameters != null)
              command.Parameters.AddRange(commandParameters);
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
              adapter.Fill(dataSet);
              command.Parameters.Clear();
              break;
            }
          }
        case DbDataType.PostgreSQL:
          NpgsqlConnection connection2 = new NpgsqlConnection(connectionString);
          using (NpgsqlCommand command = new NpgsqlCommand(commandText, connection2) { CommandType = commandType })
          {
            NpgsqlParameter[] npgParameters = SqlHelper.NpgConvertParameters(commandParameters);
            if (npgParameters != null)
              command.Parameters.AddRange(npgParameters);
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(command))
            {
              adapter.Fill(dataSet);
              command.Parameters.Clear();
              break;
            }
          }
        case DbDataType.MySQL:
          MySqlConnection connection3 = new MySqlConnection(connectionString);
          using (MySqlCommand command = new MySqlCommand(commandText, connection3) { CommandType = commandType })
          {
            MySqlParameter[] mySqlParameters = SqlHelper.MySqlConvertParameters(commandParameters);
            if (mySqlParameters != null)
              command.Parameters.AddRange(mySqlParameters);
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(command))
            {
              adapter.Fill(dataSet);
              break;
            }
          }
      }
      return dataSet;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText)
    {
      return SqlHelper.ExecuteScalar(connectionString, commandType, commandText, (SqlParameter[]) null);
    }

    /// <summary>
    /// Stacked using blocks dispose the command and connection on every exit, including the return
    /// inside them. Each branch returns the first column of the first row. The default case returns
    /// null without touching the database.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
    {
      switch (DbConfig.GetDbDataType())
      {
        case DbDataType.SqlServer:
          using (SqlConnection connection1 = new SqlConnection(connectionString))
          using (SqlCommand command = new SqlCommand(commandText, connection1) { CommandType = commandType })
          {
            if (commandParameters != null)
              command.Parameters.AddRange(commandParameters);
            connection1.Open();
            object obj = command.ExecuteScalar();
            command.Parameters.Clear();
            return obj;
          }
        // Converted parameters are used, so the caller's array is not bound to the Npgsql command.
        case DbDataType.PostgreSQL:
          using (NpgsqlConnection connection2 = new NpgsqlConnection(connectionString))
          using (NpgsqlCommand command = new NpgsqlCommand(commandText, connection2) { CommandType = commandType })
          {
            NpgsqlParameter[] npgParameters = SqlHelper.NpgConvertParameters(commandParameters);
            if (npgParameters != null)
              command.Parameters.AddRange(npgParameters);
            connection2.Open();
            object obj = command.ExecuteScalar();
            command.Parameters.Clear();
            return obj;
          }
        case DbDataType.MySQL:
          using (MySqlConnection connection3 = new MySqlConnection(connectionString))
          using (MySqlCommand command = new MySqlCommand(commandText, connection3) { CommandType = commandType })
          {
            MySqlParameter[] mySqlParameters = SqlHelper.MySqlConvertParameters(commandParameters);
            if (mySqlParameters != null)
              command.Parameters.AddRange(mySqlParameters);
            connection3.Open();
            object obj = command.ExecuteScalar();
            command.Parameters.Clear();
            return obj;
          }
        default:
          return null;
      }
    }

    /// <summary>
    /// Fills the caller's DataSet instead of creating one. When tableNames is given, each result
    /// set is mapped to a caller-chosen table name before Fill.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public static void FillDataset(string connectionString, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames, params SqlParameter[] commandParameters)
    {
      switch (DbConfig.GetDbDataType())
      {
        case DbDataType.SqlServer:
          SqlConnection connection1 = new SqlConnection(connectionString);
          using (SqlCommand command = new SqlCommand(commandText, connection1) { CommandType = commandType })
          {
            if (commandParameters != null)
              command.Parameters.AddRange(commandParameters);
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
              if (tableNames != null)
              {
                // The source names follow the base literal with a numeric suffix from the second
                // result set on. With tableNames ["A","B","C"], the mappings are base→A,
                // base+"1"→B and base+"2"→C. A null tableNames adds no mappings.
                string sourceTable = "鱛";
                for (int index = 0; index < tableNames.Length; ++index)
                {
                  adapter.TableMappings.Add(sourceTable, tableNames[index]);
                  sourceTable = "鱛" + (index + 1);
                }
              }
              adapter.Fill(dataSet);
              command.Parameters.Clear();
              break;
            }
          }
        case DbDataType.PostgreSQL:
          NpgsqlConnection connection2 = new NpgsqlConnection(connectionString);
          using (NpgsqlCommand command = new NpgsqlCommand(commandText, connection2) { CommandType = commandType })
          {
            NpgsqlParameter[] npgParameters = SqlHelper.NpgConvertParameters(commandParameters);
            if (npgParameters != null)
              command.Parameters.AddRange(npgParameters);
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(command))
            {
              if (tableNames != null)
              {
                string sourceTable = "鱛";
                for (int index = 0; index < tableNames.Length; ++index)
                {
                  adapter.TableMappings.Add(sourceTable, tableNames[index]);
                  sourceTable = "鱛" + (index + 1);
                }
              }
              adapter.Fill(dataSet);
              command.Parameters.Clear();
              break;
            }
          }
        case DbDataType.MySQL:
          MySqlConnection connection3 = new MySqlConnection(connectionString);
          using (MySqlCommand command = new MySqlCommand(commandText, connection3) { CommandType = commandType })
          {
            MySqlParameter[] mySqlParameters = SqlHelper.MySqlConvertParameters(commandParameters);
            if (mySqlParameters != null)
              command.Parameters.AddRange(mySqlParameters);
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(command))
            {
              if (tableNames != null)
              {
                // The MySQL branch uses its own base literal, but the numbering pattern is the
                // same as in the other two branches.
                string sourceTable = "G\u000Ch\035.\r26²´";
                for (int index = 0; index < tableNames.Length; ++index)
                {
                  adapter.TableMappings.Add(sourceTable, tableNames[index]);
                  sourceTable = "G\u000Ch\035.\r26²´" + (index + 1);
                }
              }
              adapter.Fill(dataSet);
              command.Parameters.Clear();
              break;
            }
          }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public static NpgsqlParameter[] NpgConvertParameters(SqlParameter[] sqlParameters)
    {
      if (sqlParameters == null || sqlParameters.Length == 0)
        return null;
      NpgsqlParameter[] pList = new NpgsqlParameter[sqlParameters.Length];
      for (int index = 0; index < sqlParameters.Length; ++index)
      {
        string p = ((SqlParameter) ((ICloneable) sqlParameters[index]).Clone()).ParameterName;
        if (p.StartsWith("@"))
          p = p.Substring(1);
        NpgsqlParameter x = new NpgsqlParameter(p, sqlParameters[index].Value);
        x.DbType = sqlParameters[index].DbType;
        // sql_variant 参数不带类型发送（文本），由服务器按语句推断类型，如 SQL Server 的隐式转换
        if (sqlParameters[index].SqlDbType == SqlDbType.Variant)
        {
          x.NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Unknown;
          // DateTime becomes text with up to seven fractional-second digits, with trailing zero
          // digits dropped by the F specifiers. A bool becomes "true" or "false", and null or
          // DBNull becomes DBNull. Other values become invariant-culture strings, so 1.5 is sent
          // as "1.5" whatever the thread culture is.
          x.Value = sqlParameters[index].Value is DateTime time ? time.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF") : sqlParameters[index].Value is bool flag ? (flag ? "true" : "false")
            : sqlParameters[index].Value == null || sqlParameters[index].Value == DBNull.Value ? DBNull.Value : Convert.ToString(sqlParameters[index].Value, System.Globalization.CultureInfo.InvariantCulture);
        }
        pList[index] = x;
      }
      return pList;
    }

    /// <summary>
    /// Null or empty input returns null. A leading "@" is replaced by a fixed literal prefix, while
    /// names without "@" are kept as they are. Value and DbType are copied, and unlike the Npgsql
    /// conversion there is no special case for Variant.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public static MySqlParameter[] MySqlConvertParameters(SqlParameter[] sqlParameters)
    {
      if (sqlParameters == null || sqlParameters.Length == 0)
        return null;
      MySqlParameter[] pList = new MySqlParameter[sqlParameters.Length];
      for (int index = 0; index < sqlParameters.Length; ++index)
      {
        string p = ((SqlParameter) ((ICloneable) sqlParameters[index]).Clone()).ParameterName;
        if (p.StartsWith("@"))
        {
          p = p.Substring(1);
          p = "褛誛虙h" + p;
        }
        MySqlParameter mySqlParameter = new MySqlParameter(p, sqlParameters[index].Value);
        mySqlParameter.DbType = sqlParameters[index].DbType;
        pList[index] = mySqlParameter;
      }
      return pList;
    }
  }
}

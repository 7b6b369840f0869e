/*
 * Combines static conversion helpers (JSON through JsonConvert, UTF-8 Base64, MD5, and
 * reflection-based property dictionaries) with a disposable holder of one Npgsql connection.
 * CreateTransaction opens the connection lazily and starts a transaction. Dispose commits that
 * transaction if it is still pending, then disposes the transaction and the connection. After
 * disposal, ActiveTransaction reports null.
 */
using System.Collections.Specialized;
using System.Data.Common;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using ExpressFlow.Data;
using FlowCore;
using Npgsql;

namespace ExpressOA
{
    /// <summary>
    /// 数据的转换（JSON、Base64、MD5），以及一个数据库连接：CreateTransaction 开启事务，释放时提交未完成的事务并关闭连接
    /// </summary>
    public sealed class AppDataHandler : IDisposable
    {
        /// <summary>
        /// Created on the first CreateTransaction call and reused by later calls.
        /// </summary>
        private NpgsqlConnection connection;

        /// <summary>
        /// Only the latest transaction is kept, because each CreateTransaction call overwrites it.
        /// </summary>
        private DbTransaction transaction;

        private bool isDisposed;

        /// <summary>
        /// 开启的事务（释放后为 null）
        /// </summary>
        internal DbTransaction ActiveTransaction => this.isDisposed ? null : this.transaction;

        /// <summary>
        /// 在本连接上开启事务
        /// </summary>
        public DbTransaction CreateTransaction()
        {
            // Constructing the handler opens nothing; the connection is created from DbConfig's
            // connection string only when a transaction is first needed.
            this.connection ??= new NpgsqlConnection(DbConfig.ConnectionString);
            // A connection that is not open, including one closed after an earlier use, is opened
            // before beginning the transaction.
            if (this.connection.State != ConnectionState.Open)
            {
                this.connection.Open();
            }
            // The transaction is stored as well as returned so that Dispose can commit it.
            return this.transaction = this.connection.BeginTransaction();
        }

        public void Dispose()
        {
            // A committed or rolled-back ADO.NET transaction has no Connection, so only a
            // transaction that is still pending is committed here.
            if (this.transaction?.Connection != null)
            {
                this.transaction.Commit();
            }
            this.transaction?.Dispose();
            this.connection?.Dispose();
            // Set last, so ActiveTransaction returns null only once disposal has finished.
            this.isDisposed = true;
        }

        /// <summary>
        /// 文字（UTF-8）的 Base64
        /// </summary>
        public static string UnicodeStringToBase64(string value)
        {
            // Null becomes "", so the result is "".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? ""));
        }

        /// <summary>
        /// 对象的属性（值为文字；对象为其 JSON）
        /// </summary>
        public static StringDictionary ToStringDictionary(object value)
        {
            StringDictionary dictionary = new StringDictionary();
            foreach (KeyValuePair<string, object> item in ToDictionary(value))
            {
                // Strings, primitives and decimal are converted with the invariant culture, so 1.5
                // gives "1.5". Other objects, DateTime included, are stored as their JSON, and
                // null values stay null.
                dictionary[item.Key] = item.Value == null ? null
                    : item.Value is string || item.Value.GetType().IsPrimitive || item.Value is decimal ? Convert.ToString(item.Value, System.Globalization.CultureInfo.InvariantCulture)
                    : ObjectToJson(item.Value);
            }
            return dictionary;
        }

        /// <summary>
        /// 对象的 JSON
        /// </summary>
        public static string ObjectToJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// 对象的属性
        /// </summary>
        public static Dictionary<string, object> ToDictionary(object value)
        {
            // Only public instance properties are read. Null input gives an empty dictionary.
            return value == null ? new Dictionary<string, object>()
                : value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).ToDictionary(property => property.Name, property => property.GetValue(value));
        }

        /// <summary>
        /// JSON 转为签章设置
        /// </summary>
        public static ESignPostData ToDataObject(string json)
        {
            // Null, empty or "null" JSON deserializes to null, which is replaced by a default
            // ESignPostData, so the caller always gets an object.
            return JsonConvert.DeserializeObject<ESignPostData>(json ?? "") ?? new ESignPostData();
        }

        /// <summary>
        /// MD5（小写十六进制）
        /// </summary>
        public static string Md5Encode(string value)
        {
            // MD5 gives 16 bytes, so the result is 32 lowercase hex characters.
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(value ?? "")));
        }
    }
}

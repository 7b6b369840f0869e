/*
 * Wraps one SqlParameter built from a name and a value, so AdoHelper callers never build
 * SqlParameter themselves; Create maps null to DBNull and marks DateTime values as DateTime2.
 */
using Microsoft.Data.SqlClient;

namespace ExpressOA.Models
{
    /// <summary>
    /// SQL 参数（名称与值），由 AdoHelper 交给 SqlHelper
    /// </summary>
    public class AdoParameter
    {
        public SqlParameter Parameter { get; private set; }

        /// <summary>
        /// 创建参数；null 作为数据库空值，日期时间按不带时区的时间传递
        /// </summary>
        public static AdoParameter Create(string name, object value)
        {
            SqlParameter parameter = new SqlParameter(name, value ?? DBNull.Value);
            if (value is DateTime)
                parameter.DbType = DbType.DateTime2;
            return new AdoParameter { Parameter = parameter };
        }
    }
}

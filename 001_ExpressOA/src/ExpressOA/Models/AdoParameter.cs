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
        /// 创建参数；null 作为数据库空值
        /// </summary>
        public static AdoParameter Create(string name, object value)
        {
            return new AdoParameter { Parameter = new SqlParameter(name, value ?? DBNull.Value) };
        }
    }
}

using System.Globalization;
using System.Text.RegularExpressions;
using ZalvaDex.Unrestricted;

namespace ZalvaDex.Code
{
    /// <summary>
    /// 分页查询语句：SELECT 列表、FROM 列表、WHERE 条件（参数写作 :名称）、ORDER BY 与分页
    /// </summary>
    public class SelectSqlBuild
    {
        public string SelectList { get; set; }
        public string FromList { get; set; }
        public string WhereClause { get; set; }
        public string OrderByClause { get; set; }

        /// <summary>
        /// WHERE 条件中的参数
        /// </summary>
        public List<DataParameter> Parameters { get; } = new List<DataParameter>();

        private int intPageSize = 0;
        private int intOffset = 0;

        /// <summary>
        /// 每页条数与起始行（从 0 起）
        /// </summary>
        public void SetPagingInfo(int size, int offset)
        {
            intPageSize = size;
            intOffset = offset;
        }

        private string Where
        {
            get { return string.IsNullOrWhiteSpace(WhereClause) ? "" : " WHERE " + WhereClause; }
        }

        /// <summary>
        /// 一页的查询语句；调用方不另传参数，故参数值以 SQL 常量写入（字符串中的单引号成对）
        /// </summary>
        public string BuildQuery()
        {
            string sql = "SELECT " + SelectList + " FROM " + FromList + Where;
            foreach (DataParameter parameter in Parameters)
            {
                sql = Regex.Replace(sql, "(?<!:):" + Regex.Escape(parameter.ParameterName) + @"\b", _ => Literal(parameter), RegexOptions.IgnoreCase);
            }
            if (!string.IsNullOrWhiteSpace(OrderByClause))
            {
                sql += " ORDER BY " + OrderByClause;
            }
            if (intPageSize > 0)
            {
                sql += " LIMIT " + intPageSize;
            }
            return sql + (intOffset > 0 ? " OFFSET " + intOffset : "");
        }

        private static string Literal(DataParameter parameter)
        {
            switch (parameter.Value)
            {
                case null:
                case DBNull:
                    return "NULL";
                case sbyte or byte or short or ushort or int or uint or long or ulong or decimal or float or double:
                    return Convert.ToString(parameter.Value, CultureInfo.InvariantCulture);
                default:
                    return "'" + Convert.ToString(parameter.Value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
            }
        }

        /// <summary>
        /// 符合条件的总行数（不分页）
        /// </summary>
        public long GetTotalRows(MyDbContext dbContext)
        {
            DataTable dtb = Tools.GetDataTable(dbContext, "SELECT count(*) FROM " + FromList + Where, Parameters.ToArray());
            return Convert.ToInt64(dtb.Rows[0][0]);
        }
    }
}

using System.Text.RegularExpressions;

namespace ExpressOA.Code
{
    /// <summary>
    /// DataView 筛选条件
    /// </summary>
    public static class RowFilter
    {
        /// <summary>
        /// 模糊匹配条件 " AND 列 LIKE '%值%'"（通配符与引号转义）；值为空返回空串
        /// </summary>
        public static string Like(string strColumn, string strValue)
        {
            return string.IsNullOrEmpty(strValue) ? "" : " AND " + strColumn + " LIKE '%" + Regex.Replace(strValue, @"[\[\]*%]", "[$0]").Replace("'", "''") + "%'";
        }
    }
}

/*
 * Wraps a system-parameter lookup as an HttpContext extension. Only a null value from SysParaDao
 * gives null, so an empty-string value still yields a key-value pair.
 */
using Brasator.FlowCore.Data;

namespace ExpressOA.Pages.users
{
    /// <summary>
    /// 读取键值
    /// </summary>
    public static class DBKeyValueExtensions
    {
        /// <summary>
        /// 键的值（系统参数）；没有该键时为 null
        /// </summary>
        public static DBKeyValue GetDBKeyValueFromKey(this HttpContext httpContext, string strKey)
        {
            string strValue = SysParaDao.GetPara(strKey);
            return strValue == null ? null : new DBKeyValue { Key = strKey, KeyValue = strValue };
        }
    }
}

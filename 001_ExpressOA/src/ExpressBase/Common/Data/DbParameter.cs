namespace ExpressBase.Common.Data
{
    /// <summary>
    /// 管理页 SQL 的参数：名称（不带 @）、类型与值；执行时由 MySqlHelper 转成 SqlHelper 的参数
    /// </summary>
    public class DbParameter
    {
        /// <summary>
        /// 参数名，不带 @
        /// </summary>
        public string ParameterName { get; set; }

        /// <summary>
        /// 参数类型
        /// </summary>
        public EbDbTypes DbType { get; set; }

        /// <summary>
        /// 参数值（可为字符串、表单值、数字或 null）
        /// </summary>
        public object Value { get; set; }
    }
}

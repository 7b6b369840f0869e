namespace ExpressOA.Pages.users
{
    /// <summary>
    /// 一个键值（系统参数 org_sys_para：参数名/参数值）
    /// </summary>
    public class DBKeyValue
    {
        /// <summary>
        /// 键（参数名）
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// 值（参数值）
        /// </summary>
        public string KeyValue { get; set; }
    }
}

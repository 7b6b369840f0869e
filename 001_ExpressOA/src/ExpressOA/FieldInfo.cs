namespace ExpressOA
{
    /// <summary>
    /// 流程数据表的命名
    /// </summary>
    public static class FieldInfo
    {
        /// <summary>
        /// 流程数据表名的前缀（如 {前缀}_doing）
        /// </summary>
        public static string strTablePrefix = "oa_flow";
    }
}

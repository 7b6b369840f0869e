namespace ExpressOA.Models
{
    /// <summary>
    /// 列表页面设置
    /// </summary>
    public static class YuiConfig
    {
        /// <summary>
        /// 每页条数
        /// </summary>
        public static int PageSize { get; set; } = 15;
    }
}

namespace ExpressOA.Base
{
    /// <summary>
    /// 系统基础数据
    /// </summary>
    public static class BaseData
    {
        /// <summary>
        /// 启动时由配置载入的静态属性
        /// </summary>
        public static class StaticProperty
        {
            /// <summary>
            /// robots.txt 文本（设置 RobotsTxt）
            /// </summary>
            public static string strRobots_Txt { get; set; }
        }
    }
}

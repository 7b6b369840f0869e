namespace ExpressOA.Common
{
    /// <summary>
    /// 旧版页面的常量
    /// </summary>
    public static class ExpressOAConst
    {
        /// <summary>
        /// 输出参数
        /// </summary>
        public const ParameterDirection OUT = ParameterDirection.Output;
    }
}

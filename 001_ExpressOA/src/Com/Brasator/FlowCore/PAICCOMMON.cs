namespace Com.Brasator.FlowCore
{
    /// <summary>
    /// 文档接口的模块与参数名
    /// </summary>
    public static class PAICCOMMON
    {
        /// <summary>
        /// 模块类型：文档
        /// </summary>
        public const string MODULE_TYPE_PA = "PA";

        /// <summary>
        /// 文档整合模块名（安全令牌的一部分）
        /// </summary>
        public const string MODULE_NAME_ADMIN_INTEGRATION = "ADMIN_INTEGRATION";

        /// <summary>
        /// 参数：文档编号
        /// </summary>
        public const string PARAMETER_BIZ_DOC_ID = "BIZ_DOC_ID";
    }
}

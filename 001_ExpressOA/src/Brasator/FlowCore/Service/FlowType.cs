namespace Brasator.FlowCore.Service
{
    /// <summary>
    /// 流程类型的标记（与 org_flow_type.flow_type 比较）
    /// </summary>
    public static class FlowType
    {
        /// <summary>
        /// 系列编号
        /// </summary>
        public static string _flagDenoter = "1";

        /// <summary>
        /// 工作编号
        /// </summary>
        public static string _flagRefence = "2";

        /// <summary>
        /// 工号
        /// </summary>
        public static string _flagNuclear = "3";
    }
}

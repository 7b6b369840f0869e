namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 创建接口的设置名（设置节 FlowApi）
    /// </summary>
    public static class ConfigKeys
    {
        /// <summary>
        /// 发起后自动转交的步骤办理状态（逗号分隔）
        /// </summary>
        public const string TaskWF_Action_NoRecond_StopFlowType = "TaskWF_Action_NoRecond_StopFlowType";

        /// <summary>
        /// 自动转交时的意见
        /// </summary>
        public const string TaskWF_Default_DoNextComment_Agent = "TaskWF_Default_DoNextComment_Agent";
    }
}

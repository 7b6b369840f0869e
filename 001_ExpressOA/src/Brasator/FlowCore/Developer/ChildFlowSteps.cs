namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 自由流程发起时预设的步骤：prcs_to 为步骤号，prcs_set 为该步骤的办理部门
    /// </summary>
    public class ChildFlowSteps
    {
        public int prcs_to { get; set; }

        public string prcs_set { get; set; }
    }
}

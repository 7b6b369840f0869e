using Brasator.FlowCore;

namespace ExpressFlow.Data
{
    /// <summary>
    /// 一张表单：设计（org_flow_form 的表单数据）、所属流程、步骤、表单数据与审批意见、语言信息。
    /// 设计器只填设计与语言信息；运行中的表单另填其余各项
    /// </summary>
    public partial class WFFormRecord
    {
        /// <summary>
        /// 表单的设计（没有该表单时为 null）
        /// </summary>
        public FlowFormData FormDesignRecord { get; set; }

        /// <summary>
        /// 表单所属的流程（设计时为 null）
        /// </summary>
        public MDFlowRecord FlowRecord { get; set; }

        /// <summary>
        /// 步骤（设计时为 0）
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// 表单数据（JSON，控件名称 → 值）；是字段，可按 ref 传给修改它的方法
        /// </summary>
        public string ExtendedItemData = string.Empty;

        /// <summary>
        /// 审批意见（设计时为 null）
        /// </summary>
        public DataTable ApproveInfoList { get; set; }

        /// <summary>
        /// 表单的语言信息
        /// </summary>
        public MDFormCultureRecord FormCultureRecord { get; set; }
    }
}

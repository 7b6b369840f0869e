using ExpressFlow.Data;

namespace ExpressFlow.Shared.Objects
{
    /// <summary>
    /// 签章附件说明的数据
    /// </summary>
    public class ExtendedOperateData
    {
        /// <summary>
        /// 流程编号
        /// </summary>
        public long longFormId { get; set; }

        /// <summary>
        /// 流程的表单
        /// </summary>
        public WFFormRecord wfFormRecord { get; set; }

        /// <summary>
        /// 签章人的身份（发起人、审批人）
        /// </summary>
        public string initiatorName { get; set; }

        /// <summary>
        /// 签章的控件
        /// </summary>
        public string itemUniqueName { get; set; }

        /// <summary>
        /// 说明：先为格式（AppConst.ESIGN_SIGN_REMARK_FORMAT），OperateAttachmentFormat 之后为说明文字
        /// </summary>
        public string itemBodyContent { get; set; }
    }
}

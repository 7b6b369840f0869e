namespace ExpressFlow.Shared
{
    /// <summary>
    /// 流程上的一个签章的签章人（org_flow_sign 与签章人的 org_user）
    /// </summary>
    public class Sign
    {
        /// <summary>
        /// 签章人姓名
        /// </summary>
        public string user_name { get; set; }

        /// <summary>
        /// 签章人职务
        /// </summary>
        public string user_leader_title { get; set; }

        /// <summary>
        /// 签章人的身份（发起人、审批人）
        /// </summary>
        public string user_type { get; set; }

        /// <summary>
        /// 被代签的人的姓名（本人签章时为 null）
        /// </summary>
        public string on_behalf_name { get; set; }

        /// <summary>
        /// 被代签的人的职务
        /// </summary>
        public string on_behalf_leader_title { get; set; }
    }
}

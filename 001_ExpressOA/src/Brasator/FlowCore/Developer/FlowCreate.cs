namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 创建流程（webapi/v2/flow/create）的请求：发起人 CreateUserId（或代 toUserId 发起），流程 flowId，工作名称 runName，
    /// 发起意见 createComment，表单数据 GLO（字段 -> 值），图片字段 GOLs/itemImages 与文件字段 GFLs/itemFileDatas（下载后字段值为文件编号），
    /// 附件 fileList（已存文件编号，逗号分隔）。用户均为 org_user.id
    /// </summary>
    public class FlowCreate : FlowCreateInput
    {
        public string CreateUserId { get; set; }

        public string flowId { get; set; }

        public string runName { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        public int Sub_Flow_Id { get; set; }
    }
}

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 创建流程（webapi/v2/flow/create）的请求：发起人 CreateUserId（或代 toUserId 发起），流程 flowId，工作名称 runName，
    /// 发起意见 createComment，表单数据 GLO（字段 -> 值），图片字段 GOLs/itemImages 与文件字段 GFLs/itemFileDatas（下载后字段值为文件编号），
    /// 附件 fileList（已存文件编号，逗号分隔）。用户均为 org_user.id
    /// </summary>
    public class FlowCreate
    {
        public string CreateUserId { get; set; }

        public string toUserId { get; set; }

        public string flowId { get; set; }

        public string runName { get; set; }

        public string createComment { get; set; }

        /// <summary>
        /// 发起意见（同 createComment）
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public string CreateComment { get => createComment; set => createComment = value; }

        public string runUserId { get; set; }

        public List<ChildFlowSteps> childFlowSteps { get; set; } = new List<ChildFlowSteps>();

        public List<KV> GOLs { get; set; } = new List<KV>();

        public List<KV> GFLs { get; set; } = new List<KV>();

        public List<FlowCreateItemUrl> itemImages { get; set; } = new List<FlowCreateItemUrl>();

        public List<FlowCreateItemUrl> itemFileDatas { get; set; } = new List<FlowCreateItemUrl>();

        public GlobalVariables GLO { get; set; } = new GlobalVariables();

        public List<FileData> Files { get; set; }

        public string fileList { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        public string Attach_ID { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        public string Attach_Name { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        public long RunId { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        public long Flow_Id { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        public int Sub_Flow_Id { get; set; }

        /// <summary>
        /// 创建人（runUserId 对应的用户编号）
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public int RunUserId { get; set; }
    }
}

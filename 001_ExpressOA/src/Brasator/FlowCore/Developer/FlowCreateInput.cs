/*
 * Holds the request fields that every work-creation request shares. The camel-case members bind
 * from the JSON body, and the JsonIgnore members are filled on the server during creation and are
 * left out of System.Text.Json input and output.
 */
using System.Collections.Generic;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 创建工作的请求（FlowCreate、FlowCreateForward）共有的成员：toUserId 为代其发起的用户（org_user.id），createComment 发起意见，
    /// runUserId 创建人，GLO 表单数据，GOLs/itemImages 图片字段，GFLs/itemFileDatas 文件字段，fileList 已存文件编号
    /// </summary>
    public abstract class FlowCreateInput
    {
        public string toUserId { get; set; }

        public string createComment { get; set; }

        /// <summary>
        /// 发起意见（同 createComment）
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public string CreateComment { get => createComment; set => createComment = value; }

        public string runUserId { get; set; }

        /// <summary>
        /// This list, the four lists below it and GLO all start empty instead of null, so requests
        /// that omit them can still be enumerated without null checks.
        /// </summary>
        public List<ChildFlowSteps> childFlowSteps { get; set; } = new List<ChildFlowSteps>();

        public List<KV> GOLs { get; set; } = new List<KV>();

        public List<KV> GFLs { get; set; } = new List<KV>();

        public List<FlowCreateItemUrl> itemImages { get; set; } = new List<FlowCreateItemUrl>();

        public List<FlowCreateItemUrl> itemFileDatas { get; set; } = new List<FlowCreateItemUrl>();

        public GlobalVariables GLO { get; set; } = new GlobalVariables();

        /// <summary>
        /// Unlike the collections above, Files has no initializer and is null when the request
        /// omits it.
        /// </summary>
        public List<FileData> Files { get; set; }

        public string fileList { get; set; }

        /// <summary>
        /// This member and the JsonIgnore members after it cannot be set by clients through
        /// System.Text.Json; the server fills them while the work is created.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public string Attach_ID { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        public string Attach_Name { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        public long RunId { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        public long Flow_Id { get; set; }

        /// <summary>
        /// 创建人（runUserId 对应的用户编号）
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public int RunUserId { get; set; }
    }
}

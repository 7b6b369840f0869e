/*
 * Carries one work item through the create interface as a plain property bag; nothing here
 * validates or saves it.
 */
namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 创建接口中的工作（org_flow_run）：Id 为 run_id（0 为新工作），CreateUserId 为发起人（org_user.id），RunTitle 为工作名称；
    /// FormData、Ext2 等只在创建过程中使用（表单数据存入 org_flow_run_data，文件为工作的附件）
    /// </summary>
    public class OaFlowRun
    {
        public long Id { get; set; }

        public long FlowId { get; set; }

        public int ModuleId { get; set; }

        public int CreateUserId { get; set; }

        public int RunUserId { get; set; }

        public string FormData { get; set; }

        /// <summary>
        /// Left unset, this is DateTime.MinValue.
        /// </summary>
        public DateTime ConDate { get; set; }

        /// <summary>
        /// Nullable, so "no old file" stays distinct from an id of 0.
        /// </summary>
        public long? OldFileId { get; set; }

        public int RunCode { get; set; }

        public string RunTitle { get; set; }

        public string RunDeptId { get; set; }

        public string Ext2 { get; set; }

        public string Ext3 { get; set; }
    }
}

using System;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 与后台方法进程不同的进程实体类
    /// </summary>
    public class FlowRunStepItem
    {
        /// <summary>
        /// 工作流流程进程
        /// </summary>
        public long RunPrcsId { get; set; }

        /// <summary>
        /// 工作流ID
        /// </summary>
        public long WorkflowId { get; set; }

        /// <summary>
        /// Step number within the workflow; the pair WorkflowId and PrcsId identifies which
        /// configured step this record runs.
        /// </summary>
        public int PrcsId { get; set; }

        /// <summary>
        /// Step name shown with PrcsId in the step history.
        /// </summary>
        public string PrcsName { get; set; }

        /// <summary>
        /// 敏感字段权限(存储各表对应的权限)
        /// </summary>
        public int? FlowPrcs { get; set; }

        /// <summary>
        /// 隐藏公共附件列表
        /// </summary>
        public string HiddenItem { get; set; }

        /// <summary>
        /// 表单生成的随机数 便于查看历史轨迹
        /// </summary>
        public string FormsRandom { get; set; }

        public string FormsPassword { get; set; }

        /// <summary>
        /// 经办人
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Display copy of the handler named by UserId, held alongside the id so a step can be
        /// listed without a user lookup.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Department of the handler at the time of this step.
        /// </summary>
        public string DeptName { get; set; }

        /// <summary>
        /// 接收流程时间
        /// </summary>
        public DateTime? PrcsTime { get; set; }

        /// <summary>
        /// 送交时间
        /// </summary>
        public DateTime? DeliverTime { get; set; }

        /// <summary>
        /// 当前流程状态
        /// (0:不可接收,1:新工作,2:主办人已接收但未建立新流程,3:主办人已接收已建立新流程,4:被会签人接收,5.办结)
        /// </summary>
        public int PrcsFlag { get; set; }

        /// <summary>
        /// 是否主管人员或有权限者
        /// (0:普通,1:主管人员或有权限者)
        /// </summary>
        public int HostFlag { get; set; }

        /// <summary>
        /// 查看流程时是否可以办理本步骤
        /// (0:不可办理,1:直接处理)
        /// </summary>
        public int TopFlag { get; set; }

        /// <summary>
        /// 转交交办人
        /// </summary>
        public string RuleUser { get; set; }

        /// <summary>
        /// Display name of the user in RuleUser who received the delegated step.
        /// </summary>
        public string RuleUserName { get; set; }

        /// <summary>
        /// Department of the delegated user in RuleUser.
        /// </summary>
        public string RuleDeptName { get; set; }

        /// <summary>
        /// 转交办理时间
        /// </summary>
        public DateTime? RuleTime { get; set; }

        /// <summary>
        /// 办理人IP
        /// </summary>
        public string PrcsIp { get; set; }

        /// <summary>
        /// 办理超时(建立新流程时间与接收时间之差，单位为分钟)
        /// </summary>
        public int TimeOut { get; set; }
    }
}

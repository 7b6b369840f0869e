using System;

namespace Brasator.FlowCore
{
    /// <summary>
    /// Read-only run details for monitoring; it has no attachment-control lists and no approval
    /// fields.
    /// </summary>
    public class WorkflowRunInfoMonitor
    {
        #region 窗体属性

        // 错误信息
        public string strError;

        //工作ID
        public long RunId;
        //工作名称
        public string RunName;
        //创建时间
        public DateTime RunTime;
        //流程ID
        public int FlowId;
        //流程类型
        public int FlowType;
        //公共附件关联字段
        public string AttachmentId;
        //文号流水号
        public long AutoCounter;
        //关联工作Id
        public long TeamId;
        //一次性办理选项
        public int RuleOther;
        //文档流程
        public bool FlowDoc;
        //文档设置
        public string FlowDesc;
        //当前步骤编号
        public int PrcsId;
        //步骤名称
        public string PrcsName;
        //流程标记
        public int FlowPrcs;
        //是否允许此步骤取回标志
        public int AllowBack;
        //附件权限
        public string AttachPriv;
        //审批意见编辑权限
        public int Comment;
        //经办状况
        public bool IsOp;

        //表单编号
        public int FormsId;
        //表单标题
        public string FormsTitle;
        //表单的VerifyType
        public string FormsVerifyType;
        //表单随机串
        public string FormsRandom;
        //表单密码
        public string FormsPassword;
        //表单名称的工序
        public string PrcsItem;

        //自动赋值项
        public string AutoItem;
        //隐藏项信息
        public string HiddenItem;
        //表单列表中工序相关信息
        public string PrcsItemList;
        //表单列表中工序信息
        public string PrcsItemCheckboxList;
        #endregion

        /// <summary>
        /// 初始化工作信息
        /// </summary>
        /// <param name="runId">工作ID</param>
        /// <param name="userId">当前用户</param>
        public WorkflowRunInfoMonitor(long runId, string userId)
        {
            // Loads the data in the constructor, through the monitor-specific SQL.
            this.GetRunInfo(runId, userId);
        }

        /// <summary>
        /// 获取工作信息
        /// </summary>
        /// <param name="runId">工作ID</param>
        /// <param name="userId">当前用户</param>
        public void GetRunInfo(long runId, string userId)
        {
            // Fills this object's fields in place from WorkflowRunInfoMonitorSql.
            WorkflowRunInfoMonitorSql.GetRunInfo(runId, userId, this);
        }
    }
}

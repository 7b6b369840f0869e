/*
 * Holds the state of one workflow run as seen by a given user. The constructor calls GetRunInfo,
 * which hands this instance to WorkflowRunInfoSql.GetRunInfo to fill the public fields.
 * UpdateApprovalData needs RunId, PrcsId and FlowPrcs to be loaded first. It lets
 * WorkflowRunInfoSql.SetApprovalInfo update this instance, then derives ApprovalText and
 * ApprovalValue from ApprovalField.
 */
using ExpressBase;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Brasator.FlowCore
{
    public class WorkflowRunInfo
    {
        #region 窗体属性

        //错误信息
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

        //审批附件关联字段
        public string CommentAttachmentId;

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
        //是否开启附件控件
        public bool IsFiles;
        //是否可以上传附件
        public bool IsFilesUpload;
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

        /// <summary>
        /// ApprovalField decides whether UpdateApprovalData fills the next two fields: ApprovalText
        /// gets the user's real name and ApprovalValue the user id.
        /// </summary>
        public string ApprovalField;
        public string ApprovalText;
        public string ApprovalValue;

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

        //图片控件列表
        public List<string> ImageControlList;
        public Dictionary<string, string> AttachmentControlList;
        public List<string> RichtextControlList;
        #endregion

        #region 初始化方法
        /// <summary>
        /// 初始化工作信息
        /// </summary>
        /// <param name="runId">工作ID</param>
        /// <param name="userId">当前用户</param>
        public WorkflowRunInfo(long runId, string userId)
        {
            // Loading happens in the constructor, so each new instance queries the run
            // immediately.
            this.GetRunInfo(runId, userId);
        }

        /// <summary>
        /// 获取工作信息
        /// </summary>
        /// <param name="runId">工作ID</param>
        /// <param name="userId">当前用户</param>
        public void GetRunInfo(long runId, string userId)
        {
            // Passes this instance so that WorkflowRunInfoSql writes the fields directly; nothing
            // is returned.
            WorkflowRunInfoSql.GetRunInfo(runId, userId, this);
        }

        /// <summary>
        /// 更新审批人信息
        /// </summary>
        /// <param name="userId">当前用户</param>
        public void UpdateApprovalData(string userId)
        {
            //处理审批的特殊字段
            WorkflowRunInfoSql.SetApprovalInfo(this.RunId, this.PrcsId, this.FlowPrcs, userId, this);

            // A null or empty ApprovalField sets both values to empty strings, so a repeated call
            // for a step without an approval field clears any earlier values.
            if (string.IsNullOrEmpty(this.ApprovalField))
            {
                this.ApprovalText = string.Empty;
                this.ApprovalValue = string.Empty;
            }
            else
            {
                // 当前用户的真实姓名
                this.ApprovalText = ContextUser.GetRealName(userId);
                this.ApprovalValue = userId;
            }
        }
        #endregion
    }
}

/*
 * Holds the result of querying every node comment of a running flow. The header carries the return
 * code, base flow ID and name, existence and view/print permission flags, a message and the
 * elapsed time. The body is a list of FlowRunCommentItem records, one per comment. Both classes
 * are plain get/set carriers with no logic, so whoever fills them decides whether the fields
 * agree. The two flags start as true, and the list starts as null until it is assigned.
 */
using System;
using System.Collections.Generic;


namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 查询流程运行中的所有节点评论
    /// </summary>
    public class FlowQueryRunCommentsResult
    {
        /// <summary>
        /// The code is kept as a string rather than a number, so the documented values 001 for
        /// success and 002 for failure keep their leading zeros; callers should compare against
        /// these strings.
        /// </summary>
        private string returnCode;
        /// <summary>
        /// 返回代码
        /// 成功：001
        /// 失败：002
        /// </summary>
        public string ReturnCode { get => returnCode; set => returnCode = value; }
        private long workflowId;
        /// <summary>
        /// 基础流程ID
        /// </summary>
        public long WorkflowId { get => workflowId; set => workflowId = value; }
        private string workflowName;
        /// <summary>
        /// 基础流程名称
        /// </summary>
        public string WorkflowName { get => workflowName; set => workflowName = value; }
        /// <summary>
        /// Starts as true, so a result reports the flow as existing unless the producer explicitly
        /// sets it to false.
        /// </summary>
        private bool isExist = true;
        /// <summary>
        /// 是否存在 true:存在 false:不存在
        /// </summary>
        public bool IsExist { get => isExist; set => isExist = value; }
        /// <summary>
        /// Also defaults to true, so a missing view or print permission is visible only when this
        /// is set to false explicitly.
        /// </summary>
        private bool isHaveViewOrPrintPermissions = true;
        /// <summary>
        /// 是否有查看或者打印权限 true:有 false:没有
        /// </summary>
        public bool IsHaveViewOrPrintPermissions { get => isHaveViewOrPrintPermissions; set => isHaveViewOrPrintPermissions = value; }
        /// <summary>
        /// Has no initializer, so it is null until assigned; readers should check for null before
        /// iterating.
        /// </summary>
        private List<FlowRunCommentItem> flowRunCommentsList;
        /// <summary>
        /// 流程运行评论项
        /// </summary>
        public List<FlowRunCommentItem> FlowRunCommentsList { get => flowRunCommentsList; set => flowRunCommentsList = value; }
        private string errorMessage;
        /// <summary>
        /// 返回的消息;
        /// </summary>
        public string ErrorMessage { get => errorMessage; set => errorMessage = value; }
        /// <summary>
        /// The elapsed time is stored as text, so any numeric formatting is left to the producer.
        /// </summary>
        private string totalMillliseconds;
        /// <summary>
        /// 方法运行总共花费的时间（单位毫秒）
        /// </summary>
        public string TotalMilliseconds { get => totalMillliseconds; set => totalMillliseconds = value; }
    }

    /// <summary>
    /// 流程运行评论项
    /// </summary>
    public class FlowRunCommentItem
    {
        private long commentId;
        /// <summary>
        /// 评论ID
        /// </summary>
        public long CommentId { get => commentId; set => commentId = value; }
        /// <summary>
        /// The backing field is named flowId but is exposed as WorkflowId, which matches the
        /// header's WorkflowId property.
        /// </summary>
        private long flowId;
        /// <summary>
        /// 基础流程ID
        /// </summary>
        public long WorkflowId { get => flowId; set => flowId = value; }
        private int prcsId;
        /// <summary>
        /// 步骤ID
        /// </summary>
        public int PrcsId { get => prcsId; set => prcsId = value; }
        private string prcsName;
        /// <summary>
        /// 步骤名称
        /// </summary>
        public string PrcsName { get => prcsName; set => prcsName = value; }
        /// <summary>
        /// Nullable, so a comment can carry a step ID while having no node ID.
        /// </summary>
        private int? flowPrcs;
        /// <summary>
        /// 节点ID
        /// </summary>
        public int? FlowPrcs { get => flowPrcs; set => flowPrcs = value; }
        private string userId;
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserId { get => userId; set => userId = value; }
        private string userName;
        /// <summary>
        /// 用户姓名
        /// </summary>
        public string UserName { get => userName; set => userName = value; }
        private string deptName;
        /// <summary>
        /// 用户所属部门名称
        /// </summary>
        public string DeptName { get => deptName; set => deptName = value; }
        private string commentContent;
        /// <summary>
        /// 评论内容
        /// </summary>
        public string CommentContent { get => commentContent; set => commentContent = value; }
        private string attachmentId;
        /// <summary>
        /// 附件ID
        /// </summary>
        public string AttachmentId { get => attachmentId; set => attachmentId = value; }
        /// <summary>
        /// Nullable, so a missing time stays null rather than falling back to the DateTime default.
        /// </summary>
        private DateTime? editTime;
        /// <summary>
        /// 评论时间
        /// </summary>
        public DateTime? EditTime { get => editTime; set => editTime = value; }
        private string commentIp;
        /// <summary>
        /// 评论IP
        /// </summary>
        public string CommentIp { get => commentIp; set => commentIp = value; }
    }
}

using System;

namespace Brasator.FlowCore.Office;

/// <summary>
/// 工作计划评论数据域类 
/// </summary>
public class PlanCommentData
{
    /// <summary>
    /// 工作计划评论自增Id
    /// </summary>
    public long CommentId {get;set;}

    /// <summary>
    /// 计划Id
    /// </summary>
    public long PlanId {get;set;}

    /// <summary>
    /// 评论编号（c 开头）
    /// </summary>
    public string CommentGuid {get;set;}

    /// <summary>
    /// 父节点,可以为空
    /// </summary>
    public string ParentGuid {get;set;}

    /// <summary>
    /// 添加日期/回复时间
    /// </summary>
    public DateTime CommentTime {get;set;}

    /// <summary>
    /// 评论内容/回复内容
    /// </summary>
    public string CommentContent {get;set;}

    /// <summary>
    /// 附件主键
    /// </summary>
    public string AttachmentId {get;set;}

    /// <summary>
    /// 回复者或被回复者的Id
    /// </summary>
    public string CommentUserId {get;set;}

    /// <summary>
    /// 回复者或被回复者的姓名
    /// </summary>
    public string CommentUserName {get;set;}

    /// <summary>
    /// 回复者或被回复者的部门名称
    /// </summary>
    public string CommentDeptName {get;set;}
}

using System;

namespace Brasator.FlowCore.Office;

/// <summary>
/// 工作计划数据域类 
/// </summary>
public class OfficePlanData
{
    /// <summary>
    /// 工作计划自增Id
    /// </summary>
    public long PlanId {get;set;}

    /// <summary>
    /// 名称
    /// </summary>
    public string Name {get;set;}

    /// <summary>
    /// 计划内容
    /// </summary>
    public string PlanContent {get;set;}

    /// <summary>
    /// 参与人ID列表
    /// </summary>
    public string ToId {get;set;}

    /// <summary>
    /// 参与人列表
    /// </summary>
    public string Participator {get;set;}

    /// <summary>
    /// 负责人列表
    /// </summary>
    public string Manager {get;set;}

    /// <summary>
    /// 创建时间
    /// </summary>
    public DateTime CreateDate {get;set;}

    /// <summary>
    /// 附件ID
    /// </summary>
    public string AttachmentId {get;set;}

    /// <summary>
    /// 进度
    /// </summary>
    public int CompletedPercent {get;set;}

    /// <summary>
    /// 状态
    /// </summary>
    public int Status {get;set;}

    /// <summary>
    /// 团队领导人
    /// </summary>
    public string Leader {get;set;}

    /// <summary>
    /// 创建人用户ID
    /// </summary>
    public string Creator {get;set;}

    /// <summary>
    /// 创建人姓名
    /// </summary>
    public string CreatorUserName {get;set;}

    /// <summary>
    /// 创建人部门名称
    /// </summary>
    public string CreatorDeptName {get;set;}
}

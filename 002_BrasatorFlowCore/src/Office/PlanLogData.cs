using System;

namespace Brasator.FlowCore.Office;

/// <summary>
/// 计划日志跟进汇报评论数据域类 
/// </summary>
public class PlanLogData
{
    /// <summary>
    /// 计划日志跟进汇报评论自增Id
    /// </summary>
    public long LogId {get;set;}

    /// <summary>
    /// 计划Id
    /// </summary>
    public long PlanId {get;set;}

    /// <summary>
    /// 创建时间
    /// </summary>
    public DateTime LogTime {get;set;}

    /// <summary>
    /// 进度
    /// </summary>
    public string Progress {get;set;}

    /// <summary>
    /// 日志内容
    /// </summary>
    public string LogContent {get;set;}

    /// <summary>
    /// 附件ID
    /// </summary>
    public string AttachmentId {get;set;}

    /// <summary>
    /// 创建人用户ID
    /// </summary>
    public string LogUserId {get;set;}

    /// <summary>
    /// 创建人姓名
    /// </summary>
    public string LogUserName {get;set;}

    /// <summary>
    /// 创建人部门名称
    /// </summary>
    public string LogDeptName {get;set;}
}

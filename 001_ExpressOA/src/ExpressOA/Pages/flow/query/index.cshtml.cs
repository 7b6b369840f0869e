using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;

namespace ZalvaDex.Pages.flow.query;

#nullable disable
/// <summary>
/// Every POST to this page must carry a valid antiforgery token, or it is rejected before the
/// handler runs.
/// </summary>
[Authorize]
[ValidateAntiForgeryToken]

public class indexModel : PageModel
{
    private readonly IStringLocalizer<indexModel> _stringLocalizer;
    /// <summary>
    /// DateTime default is 0001-01-01 00:00, so it reads as "not set" until assigned.
    /// </summary>
    public DateTime runStartTime = default;

    [MethodImpl(MethodImplOptions.NoInlining)]


    public indexModel(IStringLocalizer<indexModel> stringLocalizer)
    {

    }
    [BindProperty]
    public List<SelectListItem> listFlowId { get; set; } // 流程列表
                                                         //查询条件
    [BindProperty]
    public string? strFlowId { get; set; }  //流程ID

    [BindProperty]
    public string? strStatus { get; set; }  //状态
    /// <summary>
    /// Holds the query scope: "0" means personal (runs the user took part in) and "1" means all
    /// runs in flows the user may see.
    /// </summary>
    [BindProperty]
    public string strQueryType { get; set; }  //个人查询-0；全部工作查询-1  全部表示：所有有权限的流程；个人：仅自己参与的


    [BindProperty]
    public string? ToId { get; set; } //经办人

    [BindProperty]
    public string ById { get; set; } //发起人


    [BindProperty]
    public string? strRunId { get; set; } //查询文号

    /// <summary>
    /// The serial number range and time range arrive as raw strings, so any number or date parsing
    /// happens later, not in binding.
    /// </summary>
    [BindProperty]
    public string? strRunIdStart { get; set; } //流水号开始

    [BindProperty]
    public string? strRunIdEnd { get; set; } //流水号结束

    [BindProperty]
    public string? strRunTimeStart { get; set; } //开始时间

    [BindProperty]
    public string? strRunTimeEnd { get; set; } //结束时间

    [BindProperty]
    public string? strRunName { get; set; } //查询主题

    /// <summary>
    /// Posted as a string, so an empty or non-numeric limit is not rejected by binding.
    /// </summary>
    [BindProperty]
    public string? strLimit { get; set; } //查询主题数量限制-最大化由OA返回传递处理

    /// <summary>
    /// These fields are not bound and are set only by server code.
    /// </summary>
    public bool isAdministrator;//是否为管理员
    public string strAdmin;//有权限管理的用户


    /// <summary>
    /// Date presets offered to the client for filling the time range.
    /// </summary>
    public string strToday; //可以传递回来的开始时间，也需要从客户端传递过来的。
    public string strThisMonthStart; //开始时间
    public string strThisMonthEnd; //结束时间
    public string strThisYearStart; //开始时间
    public string strThisYearEnd; //结束时间


    /// <summary>
    /// Plain fields, never bound from the request.
    /// </summary>
    public bool isPost;//是否点了查询按钮
    public long TotalItems; //总共的记录条数
    public DataTable dtbFlowRun; //数据表
    public string strCountText; //数量提示文本
    public string strMessage; //信息返回

    [MethodImpl(MethodImplOptions.NoInlining)]
    public  void OnGet()
    {

    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public  void OnPost()
    {

    }
    /// <summary>
    /// 格式化签章的发起人，加工展示部门名称用
    /// </summary>
    /// <param name="userName"></param>
    /// <param name="deptName"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string formatUserNameWithDeptName(string userName,string deptName)
    {
        return null;
    }
    /// <summary>
    /// 是否为待删除工作
    /// </summary>
    /// <param name="beginUser"></param>
    /// <param name="status"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string DisplayDeleteWork(long runId, string beginUser, int status)
    {
        return null;
    }
}

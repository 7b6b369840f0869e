using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;

namespace ZalvaDex.Pages.flow.recover;

#nullable disable
/// <summary>
/// Only authenticated users reach this page.
/// </summary>
[Authorize]

public class indexModel : PageModel
{
    private readonly IStringLocalizer<indexModel> _stringLocalizer;

    [MethodImpl(MethodImplOptions.NoInlining)]


    public indexModel(IStringLocalizer<indexModel> stringLocalizer)
    {

    }
    /// <summary>
    /// BindProperty without SupportsGet, so these filter values bind on POST only and are empty on
    /// a plain GET.
    /// </summary>
    [BindProperty]
    public List<SelectListItem> listFlowId { get; set; } // 流程列表
    //查询条件
    [BindProperty]
    public string? strFlowId { get; set; }  //流程ID

    [BindProperty]
    public string? ToId { get; set; } //经办人

    [BindProperty]
    public string? strBeginDate { get; set; } //开始时间

    [BindProperty]
    public string? strEndDate { get; set; } //结束时间

    [BindProperty]
    public string? strRunId { get; set; } //查询文号

    [BindProperty]
    public string? strRunName { get; set; } //查询主题


    /// <summary>
    /// Plain fields, never bound from the request.
    /// </summary>
    public bool isQuery;//是否点了查询按钮
    public bool isPost;//是否点了恢复按钮

    public long TotalItems; //总共的记录条数
    public DataTable dtbFlowRun; //数据表
    public string strMessage; //信息返回

    [MethodImpl(MethodImplOptions.NoInlining)]
    public  void OnGet()
    {

    }

    /// <summary>
    /// Runs as the POST handler named "Query", chosen by the handler value in the request.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public  void OnPostQuery()
    {

    }

    /// <summary>
    /// Runs as the POST handler named "Recove". The handler value must match this spelling or the
    /// POST does not reach this method.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public  void OnPostRecove()
    {

    }
    /// <summary>
    /// 查询流转单
    /// </summary>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    DataTable Query()
    {
        return null;
    }
}

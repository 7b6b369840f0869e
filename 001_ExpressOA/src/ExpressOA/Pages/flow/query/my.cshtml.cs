using System;
using System.Data;
using System.Runtime.CompilerServices;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;

namespace ZalvaDex.Pages.flow.query;

#nullable disable
/// <summary>
/// My_Work
/// </summary>
[Authorize]

public class myModel : PageModel
{
    private readonly IStringLocalizer<myModel> _stringLocalizer;
    /// <summary>
    /// DateTime default is 0001-01-01 00:00, so it reads as "not set" until assigned.
    /// </summary>
    public DateTime runStartTime = default;

    [MethodImpl(MethodImplOptions.NoInlining)]


    public myModel(IStringLocalizer<myModel> stringLocalizer)
    {

    }

    /// <summary>
    /// Bound from "pager" on GET. When it is missing it is 0, so paging code must treat values
    /// below 1 as the first page.
    /// </summary>
    [BindProperty(Name = "pager", SupportsGet = true)]
    public long CurrentPage { get; set; }

    /// <summary>
    /// Get-only, so it can be assigned only in the constructor or computed in the getter.
    /// </summary>
    public long TotalPages
    {
        [MethodImpl(MethodImplOptions.NoInlining)]

        get;
    }

    public long TotalItems; //总共的记录条数
    /// <summary>
    /// PageSize starts at 0 until set, so dividing by it before assignment would throw.
    /// </summary>
    public int PageSize; //每页的数量
    public string strPager; //分页字符串

    public DataTable dtbFlowRun; //数据表

    public string strMessage; //信息返回
    [MethodImpl(MethodImplOptions.NoInlining)]
    public  void OnGet()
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

/*
 * Shows the signed-in user's own work one page at a time. WorkflowCore.MyWork is called twice:
 * first in count mode, reading the total from a records column, then for the rows of the page
 * chosen after clamping. The page number must be clamped between those calls, because TotalPages
 * depends on TotalItems from the first call. The pager is built as raw HTML in strPager, with the
 * current page as a span.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using Brasator.FlowCore;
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
    public DateTime runStartTime = default;

    [MethodImpl(MethodImplOptions.NoInlining)]


    public myModel(IStringLocalizer<myModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "pager", SupportsGet = true)]
    public long CurrentPage { get; set; }

    /// <summary>
    /// This is ceiling division: 45 items at 20 per page give (45 + 19) / 20 = 3. A zero or
    /// negative PageSize yields 0 pages instead of dividing by zero.
    /// </summary>
    public long TotalPages
    {
        [MethodImpl(MethodImplOptions.NoInlining)]

        get => PageSize > 0 ? (TotalItems + PageSize - 1) / PageSize : 0;
    }

    public long TotalItems; //总共的记录条数
    public int PageSize; //每页的数量
    public string strPager; //分页字符串

    public DataTable dtbFlowRun; //数据表

    public string strMessage; //信息返回
    [MethodImpl(MethodImplOptions.NoInlining)]
    public  void OnGet()
    {
        // 我的工作（自己发起或经办过的），按页；pager 从 1 起
        runStartTime = DateTime.Now;
        string strUserId = User.Identity.Name;
        PageSize = new Belsalia.FlowCore.SystemConfig().PageSize;
        // Reads Rows[0], so the count-mode call must return at least one row, even when the user
        // has no work.
        TotalItems = Convert.ToInt64(WorkflowCore.MyWork(PageSize, 1, true, strUserId).Rows[0]["records"]);
        // Clamps the page into the range 1 to TotalPages: pager 0 becomes 1, and pager 9 with 3
        // pages becomes 3. With no items TotalPages is 0, so the upper bound is raised to 1.
        CurrentPage = Math.Min(Math.Max(CurrentPage, 1), Math.Max(TotalPages, 1));
        dtbFlowRun = WorkflowCore.MyWork(PageSize, CurrentPage, false, strUserId);
        StringBuilder sb = new StringBuilder();
        // With zero pages the loop never runs and strPager stays empty.
        for (long lngPage = 1; lngPage <= TotalPages; lngPage++)
            sb.Append(lngPage == CurrentPage ? "<span class=\"current\">" + lngPage + "</span> " : "<a href=\"/flow/query/my?pager=" + lngPage + "\">" + lngPage + "</a> ");
        strPager = sb.ToString();
        if (TotalItems == 0)
            strMessage = "没有工作";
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
        return StringHelper.FormatUserNameWithDeptName(userName, deptName, CultureInfo.CurrentUICulture.Name);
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
        // 发起人与监控人可以删除（放入回收站）
        return beginUser == User.Identity.Name || WorkflowCore.IsMonitor(runId, User.Identity.Name) ? "<a href=\"/flow/query/delete?run_id=" + runId + "\">删除</a>" : "";
    }
}

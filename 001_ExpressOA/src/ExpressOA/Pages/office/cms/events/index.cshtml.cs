/*
 * Shows one page of event notices from the events section through CmsPosts.List, with the page
 * number taken from the "pager" value of the query or form. GetNew picks the marker image for each
 * row.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using Brasator.FlowCore.Office;
using ExpressOA.Models;
#pragma warning disable

namespace ExpressOA.Pages.office.cms.events;

/// <summary>
/// 文章－活动通知
/// </summary>
[Authorize]
public class indexModel : PageModel
{
    /// <summary>
    /// </summary>
    private readonly IStringLocalizer<indexModel> _stringLocalizer;
    /// <summary>
    /// 
    /// </summary>
    /// <param name="stringLocalizer"></param>
    /// <date>2022-12-27 09:52:18 星期二</date>
    public indexModel(IStringLocalizer<indexModel> stringLocalizer)  
    {  
        _stringLocalizer = stringLocalizer;
    }
    [BindProperty(Name = "pager", SupportsGet = true)]
    public long CurrentPage { get; set; }
    public long TotalItems = 0L;
    /// <summary>
    /// Rounds up: 31 items at 15 per page give (31 + 15 - 1) / 15 = 3 pages, and 0 items give 0.
    /// </summary>
    public long TotalPages => (((TotalItems + PageSize) - 1) / PageSize);
    public int PageSize = 15;
    private long intCurrentUserId;
    public string strPager = null!;
    public DataTable? dtbCmsPost;
    public string strMessage = null!;
    /// <summary>
    /// 
    /// </summary>
    /// <date>2022-12-27 09:52:18 星期二</date>
    public void OnGet()
    {
        // A missing, zero or negative page number is read as page 1.
        dtbCmsPost = CmsPosts.List(CmsPosts.SectionTypeId(PostType.Events), true, "", null, null, Math.Max(1, CurrentPage), PageSize, out TotalItems);
    } // OnGet

    /// <summary>
    /// 获取最新通知的读取状态
    /// </summary>
    /// <param name="readers">通知ID串,用 - 分隔</param>
    /// <returns>打开过的通知ID串,用 - 分隔</returns>
    public string GetNew(string readers)
    {
        // Returns "new.gif" only when readers is null or exactly "|2"; any other value gives an
        // empty string.
        return readers == null || readers == "|2" ? "new.gif" : "";
    } // GetNew
}

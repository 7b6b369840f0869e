/*
 * Searches event notices by title and time range. OnGet only renders the empty form, and OnPost
 * runs the search and sets isPost so the page can tell a search result, even an empty one, from a
 * first visit.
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
/// 
/// </summary>
[ValidateAntiForgeryToken]
[Authorize]
public class queryModel : PageModel
{
    /// <summary>
    /// 
    /// </summary>
    private readonly IStringLocalizer<queryModel> _stringLocalizer;
    /// <summary>
    /// 
    /// </summary>
    /// <param name="stringLocalizer"></param>
    /// <date>2022-12-29 09:52:18 星期二</date>
    public queryModel(IStringLocalizer<queryModel> stringLocalizer)  
    {  
        _stringLocalizer = stringLocalizer;
    }
    [BindProperty]
    public string strPostTitle { get; set; } = null!;
    [BindProperty]
    public string strBeginTime { get; set; }=null!;
    [BindProperty]
    public string strEndTime { get; set; }=null!;
    /// <summary>
    /// Stays false on GET and becomes true only in OnPost.
    /// </summary>
    public bool isPost = false;
    public long TotalItems = 0L;
    private string strDeptIds = null!;
    private string strTitleTerm = null!;
    private string strTimeTerm = null!;
    public DataTable? dtbCmsPost;
    public string strMessage = null!;
    /// <summary>
    /// 
    /// </summary>
    public void OnGet() { } // OnGet

    /// <summary>
    /// 
    /// </summary>
    public void OnPost()
    {
        isPost = true;
        // Only page 1 is requested, with a page size of 1000, and the count is written to
        // TotalItems.
        dtbCmsPost = CmsPosts.List(CmsPosts.SectionTypeId(PostType.Events), true, strPostTitle, strBeginTime, strEndTime, 1, 1000, out TotalItems);
    } // OnPost

    /// <summary>
    /// 获取最新通知的读取状态
    /// </summary>
    /// <param name="readers">通知ID串,用 - 分隔</param>
    /// <returns>打开过的通知ID串,用 - 分隔</returns>
    public string GetNew(string readers)
    {
        // Gives "new.gif" when readers is null or exactly "|2", otherwise an empty string, by the
        // same rule as the list page.
        return readers == null || readers == "|2" ? "new.gif" : "";
    } // GetNew
}

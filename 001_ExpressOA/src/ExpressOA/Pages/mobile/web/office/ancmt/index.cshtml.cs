/*
 * Lists the announcements shown to the signed-in user on the mobile web, ten per page. OnGet
 * parses the user id from the identity name and asks Announcement for the total count. It then
 * clamps the requested page into range before fetching that page and building a mobile pager bar
 * linked to index.
 */
#pragma warning disable CA1806
using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.mobile.web.office.ancmt;

[Authorize]
public class indexModel : PageModel
{
    private readonly IStringLocalizer<indexModel> _stringLocalizer;
    public indexModel(IStringLocalizer<indexModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "pager", SupportsGet = true)]
    public long CurrentPage { get; set; } = 1;
    public long TotalItems = 0L;
    public int PageSize = 10;
    public string strPager;
    /// <summary>
    /// Uses a fixed 10 per page, which matches PageSize's initial value. For example, 25 items give
    /// 25/10+1 = 3 pages, 20 give 2 and 0 give 0.
    /// </summary>
    public long TotalPages { get => TotalItems > 0 ? (TotalItems % 10 > 0 ? TotalItems / 10 + 1 : TotalItems / 10) : 0; }

    public DataTable dtbAnnouncement;

    public string strMenu;
    public string strMessage;

    long longUserId;
    /// <summary>
    /// 页面加载
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnGet()
    {
        // 发给当前用户、在发布期内的公告
        longUserId = long.Parse(User.Identity.Name);
        var announcement = new ExpressOA.Base.Announcement(longUserId);
        TotalItems = announcement.GetTotalItem("", "", "");
        // The upper bound is at least 1 because Clamp needs min not above max, so with no items
        // the page becomes 1. With 3 pages, pager=9 becomes 3 and pager=0 becomes 1.
        CurrentPage = Math.Clamp(CurrentPage, 1, Math.Max(TotalPages, 1));
        dtbAnnouncement = announcement.GetAnnouncements(CurrentPage, PageSize, "", "", "");
        strPager = new Brasator.FlowCore.AppPager(TotalItems, CurrentPage, PageSize).GetMobilePagerBar("index");
    }
}

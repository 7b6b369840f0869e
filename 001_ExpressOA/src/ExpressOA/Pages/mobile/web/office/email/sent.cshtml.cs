/*
 * Lists the signed-in user's sent emails on the mobile web, ten per page. OnGet raises a page
 * number below 1 to 1 and has EmailService count the user's outbox and fetch the requested page.
 * It then builds pager HTML that points back at this page.
 */
#pragma warning disable CA1806

using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;
using ExpressOA.Common;
using Brasator.FlowCore.Office;

namespace ExpressOA.Pages.mobile.web.office.email;

[Authorize]
public class sentModel : PageModel
{
    private readonly IStringLocalizer<sentModel> _stringLocalizer;
    public sentModel(IStringLocalizer<sentModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    long longUserId;
    public long TotalItems = 0L;
    public int PageSize = 10;
    public string strPager;
    public DataTable dtbEmail;

    [BindProperty(Name = "pager", SupportsGet = true)]
    public long CurrentPage { get; set; } = 1;
    /// <summary>
    /// Uses a fixed 10 per page, like PageSize, so 11 items give 2 pages and 10 give 1.
    /// </summary>
    public long TotalPages { get => TotalItems > 0 ? (TotalItems % 10 > 0 ? TotalItems / 10 + 1 : TotalItems / 10) : 0; }

    public string strMenu;
    public string strMessage;

    /// <summary>
    /// 页面加载
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnGet()
    {
        strMenu = _stringLocalizer["邮件"];
        longUserId = ExpressOA.Base.Common.ConvertStrToLong(ExpressOA.Base.Common.getUserId(HttpContext), 0);
        // Only the lower bound is enforced here, so a page number above TotalPages reaches
        // GetOutbox unchanged.
        if (CurrentPage < 1)
            CurrentPage = 1;
        // PageSize is set on the service before GetOutbox is called, so the fetched page holds ten
        // rows.
        EmailService emailService = new() { PageSize = PageSize };
        TotalItems = emailService.GetTotalOutbox(longUserId);
        // The long page number is cast to int for GetOutbox.
        dtbEmail = emailService.GetOutbox((int)CurrentPage);
        strPager = ExpressOA.Base.Utilities.Pager.generatePagerHTML(CurrentPage, TotalPages, "/mobile/web/office/email/sent", new string[,] { }, HttpContext);
    }
}

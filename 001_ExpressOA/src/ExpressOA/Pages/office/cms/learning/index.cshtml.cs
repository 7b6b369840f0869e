/*
 * Lists learning-section CMS posts a page at a time. OnGet resolves the section's type id, asks
 * CmsPosts.List for the requested page, and fills the table and total count the view uses for
 * paging and new-post icons.
 */
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ExpressOA.Models;
using Microsoft.Extensions.Localization;
using Brasator.FlowCore.Office;

namespace ExpressOA.Pages.office.cms.learning;

[Authorize]
public class indexModel(IStringLocalizer<indexModel> stringLocalizer) : PageModel
{
    private readonly IStringLocalizer<indexModel> _stringLocalizer = stringLocalizer;
    [BindProperty(Name = "pager", SupportsGet = true)]
    public long CurrentPage { get; set; }
    public long TotalItems;
    public long TotalPages
    {
        // Rounds up: 45 items at size 20 give 2.25, so 3 pages. PageSize must be set nonzero by
        // OnGet first, because decimal division by zero throws.
        get { return (long)(Math.Ceiling((decimal)TotalItems / PageSize)); }
    }

    public int PageSize;
    public string? strPager;
    public DataTable? dtbCmsPost;
    public string? strMessage;
    private long intUserId;
    public void OnGet()
    {



        PageSize = YuiConfig.PageSize;
        // A missing, zero or negative pager becomes page 1.
        dtbCmsPost = CmsPosts.List(CmsPosts.SectionTypeId(PostType.Learning), true, "", null, null, Math.Max(1, CurrentPage), PageSize, out TotalItems);
    }


    public string GetNew(string readers)
    {
        if (readers == null || readers == "|2") return "new.gif";
        else return "";
    }
}

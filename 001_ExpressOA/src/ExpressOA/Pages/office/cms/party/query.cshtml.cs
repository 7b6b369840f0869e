/*
 * Searches party-section CMS posts by title and time range. GET only renders the empty form. POST
 * binds the three filters and asks CmsPosts.List for page 1 with size 1000, filling the table and
 * total count.
 */
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ExpressOA.Models;
using Microsoft.Extensions.Localization;
using Brasator.FlowCore.Office;

namespace ExpressOA.Pages.office.cms.party;

[Authorize]
[ValidateAntiForgeryToken]
public class queryModel(IStringLocalizer<queryModel> stringLocalizer) : PageModel
{
    private readonly IStringLocalizer<queryModel> _stringLocalizer = stringLocalizer;
    private string strTitleWhere = "", strBeginWhere = "", strEndWhere = "";
    [BindProperty]
    public string? strPostTitle { get; set; }

    [BindProperty]
    public string? strBeginTime { get; set; }

    [BindProperty]
    public string? strEndTime { get; set; }
    /// <summary>
    /// Set only by OnPost, so the view can tell a search result from the first GET.
    /// </summary>
    public bool isPost;
    public long TotalItems;
    public DataTable? dtbCmsPost;
    public string? strMessage;
    public void OnGet()
    {


        AdoHelper ado = new();

    }

    public void OnPost()
    {
        isPost = true;

        AdoHelper ado = new();
        // Fields left empty arrive as null through model binding and are passed on unchanged.
        dtbCmsPost = CmsPosts.List(CmsPosts.SectionTypeId(PostType.Party), true, strPostTitle, strBeginTime, strEndTime, 1, 1000, out TotalItems);

    }

    public string GetNew(string readers)
    {
        // Returns the icon name only for a null readers value or the exact text "|2"; any other
        // value gets an empty string.
        if (readers == null || readers == "|2") return "new.gif";
        else return "";
    }
}

/*
 * Serves an authenticated page listing non-deleted CmsPost rows, newest PostId first, one page at
 * a time. OnGet reads the page size from session, counts matching rows, then loads just the
 * requested page with a second query using the same filter and order. TotalPages is derived from
 * that count.
 */
using System;
using System.Data;
using System.Data.Common;
using ExpressOA.Code;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
 
using NewType = ExpressOA.Code.DataHelper;

namespace ExpressOA.Pages.office.mgmt.cms.regulation;

[Authorize]
public class indexModel : PageModel
{
    private readonly IStringLocalizer<indexModel> _stringLocalizer;

    private long intModuleId;

    [BindProperty(Name = "pager", SupportsGet = true)]
    public long CurrentPage { get; set; }
    public long TotalPages
    {
        get
        {
            // Ceiling division: 25 items at 10 per page gives (25 + 9) / 10 = 3 pages.
            return (TotalItems + PageSize - 1) / PageSize;
        }
    }

    public long TotalItems;
    public int PageSize;
    public string strPager;
    public DataTable dtbCmsPost;
    public string strMessage;
    public indexModel(IStringLocalizer<indexModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }
    public void OnGet()
    {
        intModuleId = Convert.ToInt64("7005000");
        System.Text.StringBuilder strSql = new System.Text.StringBuilder();
        // The page size comes from the session value keyed PageSize and falls back to 10 when it
        // is absent.
        this.PageSize = Convert.ToInt32(DataHelper.Session_Get(this.HttpContext, System.Convert.ToString("PageSize"), "10"));
        // A pager value below 1, including a missing one bound as 0, is raised to 1.
        this.CurrentPage = Math.Max(1, this.CurrentPage);
        long intStartRow = (this.CurrentPage == 1) ? 0 : (this.CurrentPage - 1) * this.PageSize;

        strSql.Append(" SELECT PostId,IssueDate,Title,dbo.funHrEmployeeName(ToUser) as ToUser,dbo.funHrDepartmentName(CreateUser) as CreateUser,CreateDate" +
        " FROM CmsPost" + " WHERE DeleteYn=0" + " ORDER BY PostId DESC");
        this.TotalItems = Convert.ToInt64(DataHelper.RecordsCount(strSql.ToString()));
        // An empty table reports page 0 rather than 1.
        this.CurrentPage = (this.TotalItems == 0) ? 0 : this.CurrentPage;
        // This is recomputed after the count, so page 3 at 10 per page skips 20 rows.
        intStartRow = (this.CurrentPage == 1) ? 0 : (this.CurrentPage - 1) * this.PageSize;
        strSql.Clear();
        strSql.Append(" SELECT PostId,IssueDate,Title,dbo.funHrDepartmentName(ToId) as ToId,dbo.funHrEmployeeName(ToUser) as ToUser,dbo.funHrDepartmentName(CreateUser) as CreateUser,CreateDate" +
        " FROM CmsPost" + " WHERE DeleteYn=0" + " ORDER BY PostId DESC");
        this.dtbCmsPost = DataHelper.CreateDataTable(strSql.ToString(), intStartRow, this.PageSize);

    }
}

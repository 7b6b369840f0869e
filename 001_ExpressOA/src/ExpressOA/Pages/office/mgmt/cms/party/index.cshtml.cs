/*
 * Lists CMS posts a page at a time for users who can read at least one post subtype. It counts the
 * matching rows first, stopping with a message at zero, then loads one page joined with its type
 * name and builds pager HTML that keeps any type_id filter.
 */
using System;
using System.Data;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using ZalvaDex.Common;
using ZalvaDex.Utils;
using static ZalvaDex.Common.Common;

namespace ZalvaDex.Pages.office.mgmt.cms.party
{
  [Authorize()]
  public class indexModel : PageModel
  {
    private readonly IStringLocalizer<indexModel> _stringLocalizer;

    public indexModel(IStringLocalizer<indexModel> stringLocalizer)
    {
      _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "pager", SupportsGet = true)]
    public long CurrentPage { get; set; }
    /// <summary>
    /// Rounds up: 250 items with PageSize 100 gives 3 pages; a zero PageSize returns 0 instead of
    /// dividing.
    /// </summary>
    public long TotalPages
    {
      get
      {
        if (PageSize == 0) return 0;
        return Convert.ToInt64(Math.Ceiling(TotalItems / (double)PageSize));
      }
    }
    public long TotalItems = 0;
    public int PageSize = 100;
    public string strPager;
    public DataTable dtbCmsPost = null;
    private long intReadableTypeCount;
    public string strMessage;

    public void OnGet()
    {
      dtbCmsPost = new DataTable();


      dbconn conn = new dbconn(ZalvaDex.GVariable.strOaDbConnection);
      intReadableTypeCount = conn.CheckReadCmsSubtypeCount(emCmsType.post, ExpressOA.Base.UserInfo.Current.strDeptId, ExpressOA.Base.UserInfo.Current.strUserID,
                          Jdge.IsAdmin() ? true : false);
      if (intReadableTypeCount <= 0)
      {
        strMessage = _stringLocalizer["current-mgmt-no-auth-page"];
        return;
      }

      // The $RIGHTS$ token stays in the SQL text, and UseJdgeRight is set on the connection before
      // each query that carries it.
      strSql = @"SELECT id FROM cms_post $RIGHTS$";
      conn.UseJdgeRight = true;
      strSql += " ORDER BY display_order, create_time DESC";
      // Counts rows before paging; zero or fewer shows the no-match message with an empty table.
      TotalItems = conn.RecordCount(strSql);
      if (TotalItems <= 0)
      {
        strMessage = _stringLocalizer["no-matching-page-post"];
        return;
      }

      strSql = @"SELECT A.id, A.title, TO_CHAR(A.create_time, '" + strSqlTimeFmt("YYYY-MM-DD") + @"') AS create_time, 
					A.is_published, A.is_allow_comment, A.public_attach, A.private_attach, B.name AS type_name 
					FROM cms_post A INNER JOIN cms_type B ON A.type_id=B.id LEFT JOIN sys_dir C ON A.to_id=C.id $RIGHTS$";
      conn.UseJdgeRight = true;
      strSql += " ORDER BY A.display_order, A.create_time DESC";

      // CurrentPage is cast to int and passed with PageSize to fetch one page.
      dtbCmsPost = conn.GetPageDataTable((int)CurrentPage, PageSize, strSql);
      strPager = Request.Path.ToString();

      if (!string.IsNullOrWhiteSpace(strPager))
      {
        // Carries type_id from the query into the pager links so paging keeps the filter.
        strPager = GlobalUtils.PagerUrl(strPager, "type_id", Request.Query["type_id"]);
        HPager hpager = new HPager()
        {
          TotalCount = TotalItems,
          CurrentPage = (int)CurrentPage,
          TotalPages = (int)TotalPages,
          PagerUrl = strPager,
          CustomString = ""
        };
        // The same pager HTML goes to ViewData and strPager.
        ViewData["PagerList"] = hpager.ToString();
        strPager = hpager.ToString();
      }
      return;
    }
  }
}

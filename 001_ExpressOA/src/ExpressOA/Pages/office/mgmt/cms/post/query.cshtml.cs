/*
 * Lists the posts of one post category for a user allowed to manage it. OnGet checks type_id,
 * loads the category's name and access lists from cms_type, and sets isPost only after the access
 * check passes. OnPost reruns OnGet to repeat those checks and fill the list fields, then builds a
 * filtered, ordered query over cms_post and loads one page of it. A non-empty strMessage marks
 * failure in both handlers, and OnPost stops on it.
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

namespace ZalvaDex.Pages.office.mgmt.cms.post
{
  [Authorize()]
  [ValidateAntiForgeryToken]
  public class queryModel : PageModel
  {
    private readonly IStringLocalizer<queryModel> _stringLocalizer;

    public queryModel(IStringLocalizer<queryModel> stringLocalizer)
    {
      _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "type_id", SupportsGet = true)]
    public string strTypeId { get; set; }
    [BindProperty]
    public string strPostTitle { get; set; }
    [BindProperty]
    public string strBeginTime { get; set; }
    [BindProperty]
    public string strEndTime { get; set; }
    public string strTypeName { get; set; }
    public bool isPost = false;
    public long TotalItems = 0;
    public DataTable dtbCmsPost = null;
    /// <summary>
    /// OnGet fills these fields and OnPost reads them when it builds the data range, so OnGet must
    /// run first in the same request.
    /// </summary>
    private string strSafeTypeId;
    private string strAllowOrgIds;
    private string strAllowUsers;
    private string strForbiddenOrgIds;
    private string strForbiddenUsers;
    public string strMessage;

    public void OnGet()
    {
      dtbCmsPost = new DataTable();
      // After ToSafeSQL, any length other than 36 characters is rejected; the hyphenated text form
      // of a GUID is 36 characters, so a 32-character form without hyphens fails here.
      strSafeTypeId = ToSafeSQL(strTypeId);
      if (string.IsNullOrWhiteSpace(strSafeTypeId))
      {
        strMessage = _stringLocalizer["please-specify-attribute", _stringLocalizer["including"] + _stringLocalizer["page-classification"] + _stringLocalizer["attribute"]];
        return;
      }
      else if (strSafeTypeId.Length != 36)
      {
        strMessage = _stringLocalizer["please-specify-correct-attribute", _stringLocalizer["including"] + _stringLocalizer["page-classification"] + _stringLocalizer["attribute"]];
        return;
      }

      dbconn conn = new dbconn(ZalvaDex.GVariable.strOaDbConnection);
      // func_id limits the lookup to categories of the post kind, so a category id from another
      // module finds no row.
      strSql = @"SELECT name, allow_org_id, allow_user, forbidden_org_id, forbidden_user, manage_user 
					FROM cms_type WHERE id='" + strSafeTypeId + "' AND func_id='" + (int)emCmsType.post + "'";
      dtbCmsPost = conn.GetDataTable(strSql);
      if (dtbCmsPost.Rows.Count <= 0)
      {
        strMessage = _stringLocalizer["not-have-page-classification"];
        return;
      }

      strTypeName = Convert.ToString(dtbCmsPost.Rows[0]["name"]);
      strAllowOrgIds = Convert.ToString(dtbCmsPost.Rows[0]["allow_org_id"]);
      strAllowUsers = Convert.ToString(dtbCmsPost.Rows[0]["allow_user"]);
      strForbiddenOrgIds = Convert.ToString(dtbCmsPost.Rows[0]["forbidden_org_id"]);
      strForbiddenUsers = Convert.ToString(dtbCmsPost.Rows[0]["forbidden_user"]);
      string strManageGids = Convert.ToString(dtbCmsPost.Rows[0]["manage_user"]);

      // Access is refused only when IsAdminRdlv() is false, CurUserHasAuth rejects the user and
      // Jdge.IsAdmin() is also false.
      if (!IsAdminRdlv())
      {
        if ((!Jdge.CurUserHasAuth(ExpressOA.Base.UserInfo.Current.strDeptId, ExpressOA.Base.UserInfo.Current.strUserID, strAllowOrgIds, strAllowUsers, strForbiddenOrgIds, strForbiddenUsers, strManageGids))
          && !Jdge.IsAdmin())
        {
          strMessage = _stringLocalizer["current-mgmt-no-auth-page"];
          return;
        }
      }

      isPost = true;

      return;
    }

    public void OnPost()
    {
      // This is set before OnGet runs, so it stays true even when OnGet returns early with a
      // message.
      isPost = true;
      OnGet();
      if (!string.IsNullOrWhiteSpace(strMessage)) return;
      // An empty title gives LIKE '%%', which matches every non-null title.
      string strSafeTitle = ToSafeSQLForLike(strPostTitle);

      // The correlated subquery counts each post's rows in cms_comment, and create_time comes back
      // as formatted text.
      strSql = @"SELECT id, title, creator, TO_CHAR(create_time, '"+ strSqlTimeFmt("YYYY-MM-DD") + @"') AS create_time,
                       (SELECT COUNT(id) FROM cms_comment WHERE post_id=V.id) AS comment_count, is_top, is_bottom, to_id 
                FROM cms_post V WHERE type_id='" + strSafeTypeId + "' AND title LIKE '%" + strSafeTitle + @"%' ";

      if (!string.IsNullOrWhiteSpace(strBeginTime))
        strSql += " AND create_time>=" + ToTime(strBeginTime);
      if (!string.IsNullOrWhiteSpace(strEndTime))
        strSql += " AND create_time<=" + ToTime(strEndTime);

      // The data-range condition goes before ORDER BY, which lists is_top posts first, then by
      // display_order, then newest first.
      strSql += " " + Jdge.GetDataRange(emSqlPermissionType.Type, strAllowOrgIds, strAllowUsers, strForbiddenOrgIds, strForbiddenUsers, true) + " ORDER BY is_top DESC, display_order, create_time DESC";

      dbconn conn = new dbconn(ZalvaDex.GVariable.strOaDbConnection);
      TotalItems = conn.RecordCount(strSql);
      if (TotalItems <= 0)
      {
        strMessage = _stringLocalizer["no-matching-page-post"];
        return;
      }

      dtbCmsPost = conn.GetPageDataTable(null, null, strSql);

      return;
    }
  }
}

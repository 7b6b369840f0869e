/*
 * Deletes one CMS post on POST: it returns silently when the bound id is not positive or the user
 * lacks the CMS delete privilege; otherwise it removes the cms_post row and then the upload
 * directory found from the same id.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ZalvaDex.Common;
using ZalvaDex.Utils;
using static ZalvaDex.Common.Common;

namespace ZalvaDex.Pages.office.mgmt.cms.party
{
  [Authorize()]
  public class deleteModel : PageModel
  {
    [BindProperty(Name = "id", SupportsGet = true)]
    public long intPostId { get; set; }
    [BindProperty(Name = "pager", SupportsGet = true)]
    public long intPage { get; set; }
    private long postId;
    private long pageNo;

    public void OnPost()
    {
      postId = intPostId;
      if (postId <= 0 || !OA.Fun.isUserPrivMgmt(OA.MyOfficeDefine.OFFICE_CMS, OA.MyOfficeDefine.PRIV_DELETE))
      {
        return;
      }
      pageNo = intPage;

      dbconn conn = new dbconn(ZalvaDex.GVariable.strOaDbConnection);

      strSql = "DELETE FROM cms_post WHERE id='" + postId + "'";
      conn.ExecuteNonQuery(strSql);
      // The upload folder is removed only after the row delete call has returned.
      ZalvaDex.Utils.helper.DelDir(GlobalUtils.strGetUploadPathByFunc("post", postId));

      return;
    }

  }
}

/*
 * Soft-deletes one CmsPost row when the user holds the CMS delete privilege, then sends the
 * browser back to the index page at the bound pager value whether or not the update ran.
 */
using System;
using System.Net.Mail;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using System.Data.Common;
using ExpressOA.Code;
using System.Web;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
// 使用 using 别名指定
using NewType = ExpressOA.Code.DataHelper;

namespace ExpressOA.Pages.office.mgmt.cms.regulation;

[Authorize]
public class deleteModel : PageModel
{

    private long intModuleId;
    private long lngPostId;
    [BindProperty(Name = "id", SupportsGet = true)]
    public long intPostId { get; set; }
    [BindProperty(Name = "pager", SupportsGet = true)]
    public long intPage { get; set; }
    public void OnPost()
    {
        intModuleId = Convert.ToInt64("7005000");
        // A missing or non-numeric id becomes 0 rather than throwing in Convert.ToInt64; for
        // example, id=abc gives lngPostId 0.
        lngPostId = Convert.ToInt64(!DataHelper.String_IsNumber(DataHelper.QS(this.Request, "id")) ? System.Convert.ToString(0) : DataHelper.QS(this.Request, "id"));
        // The row is only flagged with DeleteYn=1 plus the deleting user and time, not removed.
        // The user name must parse as a long, or the conversion throws before the statement is
        // sent.
        if (ZalvaDex.OA.Fun.isUserPrivMgmt(ZalvaDex.OA.MyOfficeDefine.OFFICE_CMS, ZalvaDex.OA.MyOfficeDefine.PRIV_DELETE))
            DataHelper.ExecuteNonQuery(System.Convert.ToString("UPDATE CmsPost SET DeleteYn=1, DeleteUser=") + System.Convert.ToString(Convert.ToInt64(this.User.Identity.Name)) + System.Convert.ToString(",DeleteDate=getdate() WHERE PostId=") + System.Convert.ToString(lngPostId) + System.Convert.ToString(""));
        Response.Redirect(("index?Pager=" + System.Convert.ToString(this.intPage)));
        return;
    }
}

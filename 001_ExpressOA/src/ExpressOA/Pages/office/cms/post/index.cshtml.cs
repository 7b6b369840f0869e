/*
 * Lists CMS posts of the type given by type_id, a page at a time. OnGet looks up the user's role
 * and wraps it as "|role|" in strReadRoles. It then resolves the type name for the heading and
 * fetches the page through CmsPosts.List. GetNew checks each post's readers value against that
 * role string.
 */
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ExpressOA.Models;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.cms.post;

[Authorize]
public class indexModel(IStringLocalizer<indexModel> stringLocalizer) : PageModel
{
    private readonly IStringLocalizer<indexModel> _stringLocalizer = stringLocalizer;
    [BindProperty(Name = "type_id", SupportsGet = true)]
    public string? strTypeId { get; set; }

    [BindProperty(Name = "pager", SupportsGet = true)]
    public long CurrentPage { get; set; }

    public long TotalItems;
    public long TotalPages
    {
        get { return (long)(Math.Ceiling((decimal)TotalItems / PageSize)); }
    }

    public string? strTypeName { get; set; }

    public int PageSize;
    public string? strPager;
    public DataTable? dtbCmsPost;
    private string? strReadRoles;
    private long intUserId;
    private string? strUserRoles;
    public string? strMessage;
    public void OnGet()
    {


        AdoHelper ado = new();
        string SQL;

        //根据权限做数据集过滤
        SQL = "select role_id from user_role where user_id= @user_id ";
        List<AdoParameter> lstUser = [];
        lstUser.Add(AdoParameter.Create("@user_id", long.Parse(HttpContext.Session.GetString("UserId")!)));
        // The pipes let GetNew find a readers value such as "|5" inside "|5|". A null scalar
        // concatenates as empty, giving "||".
        strUserRoles = "|" + ado.ExecuteScalar<string?>(SQL, lstUser) + "|";
        if (strUserRoles == "" || strUserRoles == null)
            strUserRoles = "|2') ";
        SQL = "SELECT type_name from cms_type where type_id= @type_id ";
        List<AdoParameter> lstType = [];
        // An unparsable type_id leaves typeId 0, and that 0 is also what CmsPosts.List receives.
        lstType.Add(AdoParameter.Create("@type_id", long.TryParse(strTypeId, out long typeId) ? typeId : 0L));
        strTypeName = ado.ExecuteScalar<string?>(SQL, lstType);

        PageSize = YuiConfig.PageSize;
        strReadRoles = strUserRoles;
        dtbCmsPost = CmsPosts.List((int)typeId, true, "", null, null, Math.Max(1, CurrentPage), PageSize, out TotalItems);

    }


    public string GetNew(string readers)
    {
        if (readers == null || readers == "|2") return "new.gif";
        // A substring test: readers "|5" is found in roles "|5|", so the post gets the icon.
        if (strReadRoles!.IndexOf(readers) >= 0) return "new.gif";
        else return "";
    }
}

/*
 * Searches CMS posts of one type by title and time range. GET only resolves the type name for the
 * form heading. POST resolves it again, runs the search through CmsPosts.List with page 1 and size
 * 1000, and sets isPost so the view shows results.
 */
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using ExpressOA.Models;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.office.cms.post;

[Authorize]
[ValidateAntiForgeryToken]
public class queryModel(IStringLocalizer<queryModel> stringLocalizer) : PageModel
{
    private readonly IStringLocalizer<queryModel> _stringLocalizer = stringLocalizer;
    private string strTypeWhere = "", strTitleWhere = "", strBeginWhere = "", strEndWhere = "";
    [BindProperty(Name = "type_id", SupportsGet = true)]
    public string? strTypeId { get; set; }

    [BindProperty]
    public string? strPostTitle { get; set; }

    [BindProperty]
    public string? strBeginTime { get; set; }

    [BindProperty]
    public string? strEndTime { get; set; }

    public string? strTypeName { get; set; }
    public bool isPost;
    public long TotalItems;
    public DataTable? dtbCmsPost;
    private string? strReadRoles;
    public string? strMessage;
    public void OnGet()
    {


        AdoHelper ado = new();
        string SQL;

        SQL = "SELECT type_name from cms_type where type_id= @type_id ";
        List<AdoParameter> lstType = [];
        lstType.Add(AdoParameter.Create("@type_id", long.TryParse(strTypeId, out long typeId) ? typeId : 0L));
        strTypeName = ado.ExecuteScalar<string?>(SQL, lstType);

    }

    public void OnPost()
    {
        isPost = true;

        AdoHelper ado = new();
        string SQL;

        SQL = "SELECT type_name from cms_type where type_id= @type_id ";
        List<AdoParameter> lstType = [];
        // An unparsable type_id gives typeId 0 for both the name lookup and the search.
        lstType.Add(AdoParameter.Create("@type_id", long.TryParse(strTypeId, out long typeId) ? typeId : 0L));
        strTypeName = ado.ExecuteScalar<string?>(SQL, lstType);
        dtbCmsPost = CmsPosts.List((int)typeId, true, strPostTitle, strBeginTime, strEndTime, 1, 1000, out TotalItems);
        // No role lookup happens here, so GetNew has an empty role string to search.
        strReadRoles = "";
    }

    public string GetNew(string readers)
    {
        if (readers == null || readers == "|2") return "new.gif";
        // With strReadRoles empty, IndexOf returns 0 only for an empty readers value, so in
        // practice only null or "|2" readers get the icon.
        if (strReadRoles!.IndexOf(readers) >= 0) return "new.gif";
        else return "";
    }
}

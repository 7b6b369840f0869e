using ZalvaDex.Base.B520.special;
using ZalvaDex.Base.TableAndClass.tableClass;
using ZalvaDex.Base.TableAndClass.tableComponent;
using ZalvaDex.DDDTableFlow1.my1234567890123456789012345678901234567890123456789012345678901234567890g2042;
using ZalvaDex.DDDTableFlow6.my1234567890123456789012345678901234567890123456789012345678901234567890u5777;
using ZalvaDex.DDDTableFlow8.my1234567890123456789012345678901234567890123456789012345678901234567890g5093;
using ZalvaDex.DDDTableFlow11.my1234567890123456789012345678901234567890123456789012345678901234567890t4588;
using ZalvaDex.DDDTableFlow14.my1234567890123456789012345678901234567890123456789012345678901234567890h7120;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Data;
using ZalvaDex.DDDTableFlow55.my1234567890123456789012345678901234567890123456789012345678901234567890h8789;

namespace ZalvaDex.Pages.mobile.web.flow.create;

/// <summary>
/// Posting a new run needs a valid antiforgery token and a signed-in user.
/// </summary>
[ValidateAntiForgeryToken]
[Authorize]
public class newModel : PageModel
{
    private readonly IStringLocalizer<newModel> _stringLocalizer;

    public newModel(IStringLocalizer<newModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }


    /// <summary>
    /// Bound from "id" on GET too. A missing or non-numeric value leaves 0.
    /// </summary>
    [BindProperty(Name = "id", SupportsGet = true)]
    public int intFlowId { get; set; }

    /// <summary>
    /// Bound from "team_id" as a long, even though the name starts with "int". When absent it stays
    /// 0.
    /// </summary>
    [BindProperty(Name = "team_id", SupportsGet = true)]
    public long intTeamId { get; set; }

    /// <summary>
    /// The left, middle and right parts of the run name are bound only from the posted form.
    /// </summary>
    [BindProperty] public string strRunNameLeft { get; set; }

    [BindProperty] public string strRunName { get; set; }

    [BindProperty] public string strRunNameRight { get; set; }

    public bool isFlowNew;

    public bool isFlowDiagram;

    private int _intFormId;

    public DataTable dtbFlowProcess;

    private long _longRunId;

    public string strFlowName;

    private string _strUserId;

    private string _strUserName;

    private string _strDeptId;

    /// <summary>
    /// Starts at 0 unless a handler sets it.
    /// </summary>
    public int intAutoEdit = 0;

    public string strLitLeft;
    public string strLitRight;
    public bool isReadOnly;
    public string strMenu;
    public string strNav;
    public string strFlowDesc;

    public string strTeamName;

    public string strMessage;

    public void OnGet()
    {
        ;
    }


    public void OnPost()
    {
        ;
    }

    /// <summary>
    /// Returns an empty string for any input.
    /// </summary>
    public string FormatPrcsTo(string prcsTo)
    {
        return "";
    }

    public string FormatPrcs(string strConditionInOut)
    {
        return "";
    }

    public string GetPrcsUserPrcsDept(string strPrcsUser, string strPrcsDept)
    {
        return "";
    }

    /// <summary>
    /// Takes deptName by ref so the caller's string can be rewritten in place. Here the body leaves
    /// it unchanged.
    /// </summary>
    public void PrentDeptName(int deptId, ref string deptName, DataTable dtbDepartment)
    {
    }
}

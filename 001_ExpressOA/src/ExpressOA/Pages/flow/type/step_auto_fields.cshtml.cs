using ExpressBase.Workflow;
using ExpressOA.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.flow.type;

/// <summary>
/// Only signed-in users reach this page; anonymous requests are challenged before any handler runs.
/// </summary>
[Authorize]
public class step_auto_fieldsModel : PageModel
{
    private readonly IStringLocalizer<step_auto_fieldsModel> _stringLocalizer;
    public step_auto_fieldsModel(IStringLocalizer<step_auto_fieldsModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    /// <summary>
    /// Bound from the query string on GET as well as POST because the property sets SupportsGet; an
    /// absent or non-numeric value leaves zero.
    /// </summary>
    [BindProperty(Name = "flow_id", SupportsGet = true)]
    public int intFlowId { get; set; }

    [BindProperty(Name = "id", SupportsGet = true)]
    public int intProcessId { get; set; }

    /// <summary>
    /// Names the graph the step belongs to; when absent it stays null, so null-check it before use.
    /// </summary>
    [BindProperty(Name = "graph", SupportsGet = true)]
    public string strGraph { get; set; }

    int intSelectTime;
    int intClsSelected;
    string strUsleId;
    public string strFlowName;
    public string strPrcsId;
    public string strPrcsName;
    List<SelectListItem> clsSelectList;
    List<SelectListItem> clsSelectedList;
    List<SelectListItem> clsDescList;
    /// <summary>
    /// The three item lists and their selected-value lists are bound only on POST, since they lack
    /// SupportsGet; on GET they stay null.
    /// </summary>
    [BindProperty]
    public List<SelectListItem> listAutoItem { get; set; }
    [BindProperty]
    public List<SelectListItem> listAutoItem2 { get; set; }
    [BindProperty]
    public List<SelectListItem> listAutoItem3 { get; set; }
    List<string> arrItems;
    List<string> arrRole;
    List<string> arrReadonly;
    [BindProperty]
    public List<string> AutoItem { get; set; }
    [BindProperty]
    public List<string> AutoItem2 { get; set; }
    [BindProperty]
    public List<string> AutoItem3 { get; set; }
    public string strFormName;
    public string strFormName2;
    public string strFormName3;
    public string strMessage;

    /// <summary>
    /// Both handlers return void, so the page re-renders itself after a post rather than
    /// redirecting.
    /// </summary>
    public void OnGet()
    {
    }

    public void OnPost()
    {
    }
}

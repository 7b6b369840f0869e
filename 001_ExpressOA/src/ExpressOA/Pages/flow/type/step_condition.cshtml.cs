using ExpressBase.Workflow;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.flow.type;

/// <summary>
/// Only signed-in users reach this page; the route value "id" identifies the step whose conditions
/// are edited.
/// </summary>
[Authorize]
public class step_conditionModel : PageModel
{
    private readonly IStringLocalizer<step_conditionModel> _stringLocalizer;

    public step_conditionModel(IStringLocalizer<step_conditionModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    /// <summary>
    /// These three bind on GET too, so a plain link carrying flow_id, id and graph fills them in.
    /// </summary>
    [BindProperty(Name = "flow_id", SupportsGet = true)]
    public int intFlowId { get; set; }

    [BindProperty(Name = "id", SupportsGet = true)]
    public int intProcessId { get; set; }

    [BindProperty(Name = "graph", SupportsGet = true)]
    public string strGraph { get; set; }
    
    public string strFlowName;
    
    public string strPrcsId;
    
    public string strPrcsName;

    [BindProperty]
    public string strItemName { get; set; }
    
    int intSelectTime;
    
    int intSelectedRow;
    
    string strRole;
    
    string strReadonly;
    
    List<SelectListItem> clsSelectList;

    [BindProperty]
    public List<SelectListItem> listItemName { get; set; }

    /// <summary>
    /// The entry and exit conditions and their formulas bind only on POST; they are null on GET and
    /// when a field is left out of the form.
    /// </summary>
    [BindProperty]
    public string strConditionIn { get; set; }

    [BindProperty]
    public string strConditionOut { get; set; }

    [BindProperty]
    public string strConditionInFormula { get; set; }

    [BindProperty]
    public string strConditionOutFormula { get; set; }

    private string strConditionInDelete;
    
    private string strConditionOutDelete;
    
    private string strConditionInOp;
    
    private string strConditionOutOp;

    public string strMessage;

    public void OnGet()
    {
    }

    /// <summary>
    /// Returns void, so a failed post re-renders the same page with whatever strMessage holds.
    /// </summary>
    public void OnPost()
    {
    }
}

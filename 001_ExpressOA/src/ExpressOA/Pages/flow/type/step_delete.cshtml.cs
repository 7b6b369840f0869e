using ExpressBase.Workflow;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.flow.type;

/// <summary>
/// Only signed-in users reach this page, which deletes the step identified by "id".
/// </summary>
[Authorize]
public class step_deleteModel : PageModel
{
    private readonly IStringLocalizer<step_deleteModel> _stringLocalizer;

    public step_deleteModel(IStringLocalizer<step_deleteModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    /// <summary>
    /// All three route values bind on GET, so the deletion runs from a GET request and has no POST
    /// handler.
    /// </summary>
    [BindProperty(Name = "flow_id", SupportsGet = true)]
    public int intFlowId { get; set; }

    [BindProperty(Name = "id", SupportsGet = true)]
    public int intProcessId { get; set; }

    [BindProperty(Name = "graph", SupportsGet = true)]
    public string strGraph { get; set; }

    int intPrcsId;
    
    int intPrcsNext;
    
    string strLeavelStep;
    
    public string strMessage;

    public void OnGet()
    {
    }
}

/// <summary>
/// A plain id-and-text pair with no validation; Text may be null.
/// </summary>
public class FormItemId
{
    public int Id { get; set; }
    public string Text { get; set; }
}

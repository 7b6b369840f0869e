using ExpressBase.Workflow;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;

namespace ExpressOA.Pages.flow.type;

/// <summary>
/// Only signed-in users reach this page; the step comes from the "id" value.
/// </summary>
[Authorize]
public class step_default_userModel : PageModel
{
    private readonly IStringLocalizer<step_default_userModel> _stringLocalizer;

    public step_default_userModel(IStringLocalizer<step_default_userModel> stringLocalizer)
    {
        _stringLocalizer = stringLocalizer;
    }

    [BindProperty(Name = "id", SupportsGet = true)]
    public int intProcessId { get; set; }

    /// <summary>
    /// Unlike the other step pages, flow_id is a plain field here, so it is never bound from the
    /// request.
    /// </summary>
    int intFlowId;
    
    public DataTable dtbDept;
    
    public DataView dvwUser;
    
    public int intCurrentDeptId;
    
    public string strMessage { get; set; }
    
    public string strUserList;
    
    public string strTitle;
    
    private string strParticipant;

    public void OnGet()
    {
    }
}

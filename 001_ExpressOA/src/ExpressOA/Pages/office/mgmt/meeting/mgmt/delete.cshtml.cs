using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.office.mgmt.meeting.mgmt
{
    /// <summary>
    /// Route values id and pager are not bound here; this model is empty.
    /// </summary>
    public partial class deleteModel : PageModel
    {
    }
}

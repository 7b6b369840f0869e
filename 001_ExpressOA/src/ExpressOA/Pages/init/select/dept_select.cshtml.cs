using System.Text;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using static ExpressOA.Base.Init;
using static ExpressOA.Base.Lib;

namespace ExpressOA.Pages.init.select;

[Authorize]
public class dept_selectModel : PageModel
{
    private string strValue1;
    private string strValue2;
    private string strValue3;

    [BindProperty(Name = "to_id", SupportsGet = true)]
    public string? strToId { get; set; }

    [BindProperty(Name = "to_name", SupportsGet = true)]
    public string? strToName { get; set; }

    /// <summary>
    /// Bound on GET from "all_departments"; null when the query omits it.
    /// </summary>
    [BindProperty(Name = "all_departments", SupportsGet = true)]
    public string? strAllDepartments { get; set; }

    /// <summary>
    /// Starts at zero for each request, since a new page model is created per request.
    /// </summary>
    private int index = 0;
    private string strTemp;
    public string strDeptList;
    private string strClassName;
    private StringBuilder sbDept;
    public string strDeptText;

    public void OnGet()
    {
    }

    /// <summary>
    /// Takes the builder by ref, so a reassignment inside the method would replace the caller's
    /// instance.
    /// </summary>
    private void ChildDepartment(ref StringBuilder sbDept, int deptId, string strTemp)
    {
    }
}

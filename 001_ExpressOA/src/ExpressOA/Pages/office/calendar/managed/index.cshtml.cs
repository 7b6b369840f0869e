/*
 * Builds, for the signed-in user, an HTML fragment of indented department lines, each listing
 * links to the calendar page of users within that user's management scope. OnGet starts a
 * recursive walk at each top-level department. ChildDepartment appends to the shared sbDept
 * builder, which OnGet must create first, and asks GetUserNames for each department's links.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Net;
using System.Security.Claims;
using System.Text;
using Brasator.FlowCore.Data;
#pragma warning disable

namespace ExpressOA.Pages.office.calendar.managed;

/// <summary>
/// 我管理的
/// </summary>
[Authorize]
public class indexModel : PageModel 
{
    /// <summary>
    /// 
    /// </summary>
    private readonly IStringLocalizer<indexModel> _stringLocalizer;
    /// <summary>
    /// 
    /// </summary>
    /// <param name="stringLocalizer"></param>
    /// <date>2022-09-05 10:52:18 星期二</date>
    public indexModel(IStringLocalizer<indexModel> stringLocalizer)  
    {  
        _stringLocalizer = stringLocalizer;
    }
    protected StringBuilder sbDept = null!;
    string strClassName = null!;
    protected string strTemp = null!;
    public string strUserText = null!;
    public string strMessage = null!;
    public string strTest = null!;
    /// <summary>
    /// 
    /// </summary>
    /// <date>2022-09-05 10:52:18 星期二</date>
    public void OnGet()
    {
        sbDept = new StringBuilder();
        // For a top department A with child B and grandchild C, the lines come out as A, then B
        // after two non-breaking spaces, then C after four.
        foreach (DataRow dr in DepartmentDao.SelectParentAll().Rows)
        {
            ChildDepartment(Convert.ToInt32(dr["dept_id"]), "");
        }
        strUserText = sbDept.ToString();
        // An empty fragment means no department had a visible user, so a localized message is
        // shown instead.
        if (strUserText == "")
        {
            strMessage = _stringLocalizer["No user is in your management scope."];
        }
    } // OnGet

    /// <summary>
    /// 部门层级
    /// </summary>
    /// <param name="deptId"></param>
    /// <param name="strTemp"></param>
    private void ChildDepartment(int deptId, string strTemp)
    {
        DataTable dtbDept = DepartmentDao.SelectByDeptId(deptId);
        string strUserNames = GetUserNames(deptId);
        // A department with no in-scope users is skipped, yet its children are still visited, so a
        // child line can appear without its parent line.
        if (strUserNames != "" && dtbDept.Rows.Count > 0)
        {
            sbDept.Append("<div class=\"dept\">" + strTemp + WebUtility.HtmlEncode(Convert.ToString(dtbDept.Rows[0]["dept_name"])) + ": " + strUserNames + "</div>\n");
        }
        foreach (DataRow dr in DepartmentDao.SelectChildAll(deptId).Rows)
        {
            ChildDepartment(Convert.ToInt32(dr["dept_id"]), strTemp + "&nbsp;&nbsp;");
        }
    } // ChildDepartment
    /// <summary>
    /// 
    /// </summary>
    /// <param name="deptId"></param>
    /// <returns></returns>
    private string GetUserNames(int deptId)
    {
        string strUserId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        // Each user is checked against the scope of the current user's NameIdentifier claim. Names
        // are HTML-encoded and ids URL-escaped, and the links are joined with ", ", giving an
        // empty string when none pass.
        return string.Join(", ", UserDao.SelectByDeptId(deptId).Rows.Cast<DataRow>()
            .Where(dr => UserManagementScopeDao.IsUserInManagementScope(strUserId, Convert.ToString(dr["user_id"])))
            .Select(dr => "<a href=\"/office/calendar/managed/user?user_id=" + Uri.EscapeDataString(Convert.ToString(dr["user_id"])) + "\">" + WebUtility.HtmlEncode(Convert.ToString(dr["user_name"])) + "</a>"));
    } // GetUserNames
} // end class

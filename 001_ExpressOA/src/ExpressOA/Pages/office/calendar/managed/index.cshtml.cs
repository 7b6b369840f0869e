using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System.Text;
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
        // Resources are looked up by this type's full name, apart from the calendar indexModel.
        _stringLocalizer = stringLocalizer;
    }
    /// <summary>
    /// Null until assigned, so appending to it before then throws.
    /// </summary>
    protected StringBuilder sbDept = null!;
    /// <summary>
    /// No access modifier, so private.
    /// </summary>
    string strClassName = null!;
    /// <summary>
    /// ChildDepartment has a parameter also named strTemp, which hides this field inside that
    /// method.
    /// </summary>
    protected string strTemp = null!;
    public string strUserText = null!;
    public string strMessage = null!;
    public string strTest = null!;
    /// <summary>
    /// 
    /// </summary>
    /// <date>2022-09-05 10:52:18 星期二</date>
    public void OnGet() { } // OnGet

    /// <summary>
    /// 部门层级
    /// </summary>
    /// <param name="deptId"></param>
    /// <param name="strTemp"></param>
    private void ChildDepartment(int deptId, string strTemp) { return; } // ChildDepartment
    /// <summary>
    /// 
    /// </summary>
    /// <param name="deptId"></param>
    /// <returns></returns>
    private string GetUserNames(int deptId) { return null!; } // GetUserNames
} // end class

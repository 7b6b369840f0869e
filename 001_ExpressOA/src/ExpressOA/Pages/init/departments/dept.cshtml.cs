/*
 * Shows one department, chosen by the dept_id query value, with its users, and gives the view a
 * helper that blanks hidden mobile numbers.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;

using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using ExpressOA.Code;
using Brasator.FlowCore.Data;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.init.departments
{
    [Authorize]
    public class deptModel : PageModel
    {
        private readonly IStringLocalizer<deptModel> _stringLocalizer;
       [BindProperty(Name="dept_id",SupportsGet=true)]
        public int intDeptId{get;set;}
    	private int deptId;
	public int listWidth;
	public int TotalItems;
	public System.Data.DataTable dtbUsers;
	public string strDeptName;
	public string strMessage;

		public deptModel(IStringLocalizer<deptModel> stringLocalizer)
    		{
        		_stringLocalizer = stringLocalizer;
        	}
        public void OnGet()
        {
            DataTable dtbDept = DepartmentDao.SelectByDeptId(intDeptId);
            // For an unknown id, only strMessage is set before returning, so strDeptName and
            // dtbUsers stay null and TotalItems stays 0.
            if (dtbDept.Rows.Count == 0)
            {
                strMessage = _stringLocalizer["部门不存在"];
                return;
            }
            strDeptName = Convert.ToString(dtbDept.Rows[0]["dept_name"]);
            dtbUsers = UserDao.SelectBaseByDeptId(intDeptId);
            // TotalItems counts every user row returned for the department; there is no paging.
            TotalItems = dtbUsers.Rows.Count;
        }

	/// <summary>
	/// The flag decides whether the number is shown; a hidden number shows as empty.
	/// </summary>
	public string DisplayMobile(string mobile, bool isHideMobile)
	{
		return isHideMobile ? "" : mobile;
	}
    }
}

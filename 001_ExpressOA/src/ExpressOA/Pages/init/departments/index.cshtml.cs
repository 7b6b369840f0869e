/*
 * Searches users by name, department, mobile and email. A GET only builds the department
 * drop-down. A POST rebuilds it through OnGet, then filters the full user table in memory with a
 * DataView row filter, sorted by department and then id. The drop-down is built depth first, so
 * each child follows its parent, indented one full-width space per level.
 */
using System.Collections.Generic;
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
    [ValidateAntiForgeryToken]
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
       [BindProperty]
        public string strUserName{get;set;}
       [BindProperty]
        public string strDeptId{get;set;}
       [BindProperty]
        public List<SelectListItem> listDeptId{get;set;}
       [BindProperty]
        public string strMobile{get;set;}
       [BindProperty]
        public string strEmail{get;set;}
    	private string userName;
	private string deptIdValue;
	private List<SelectListItem> deptIdList;
	private string mobileValue;
	private string emailValue;
	protected string strTemp;
	public bool isPost;
	public long TotalItems;
	public System.Data.DataTable dtbUsers;
	public string strMessage;

		public indexModel(IStringLocalizer<indexModel> stringLocalizer)
    		{
        		_stringLocalizer = stringLocalizer;
        	}
    public void OnGet()
    {
        listDeptId = new List<SelectListItem>();
        ChildDepartment(0, "");
    }
    public void OnPost()
    {
        // OnGet runs first so the re-rendered form has its department list again, with the posted
        // department marked selected.
        OnGet();
        isPost = true;
        userName = strUserName;
        deptIdValue = strDeptId;
        mobileValue = strMobile;
        // The filter below starts from "1 = 1" so every optional clause can be appended with a
        // leading AND. A department id of 0 or less adds no department clause; for example, a
        // posted "3" appends " AND dept_id = 3".
        emailValue = strEmail;
        // 隐藏的手机号不参与查找
        dtbUsers = new DataView(UserDao.SelectBaseAll(), "1 = 1" + RowFilter.Like("user_name", userName) + (deptIdValue.ToInt32() > 0 ? " AND dept_id = " + deptIdValue.ToInt32() : "")
            + RowFilter.Like("mobile", mobileValue) + (string.IsNullOrEmpty(mobileValue) ? "" : " AND is_hide_mobile = false") + RowFilter.Like("email", emailValue),
            "dept_id, id", DataViewRowState.CurrentRows).ToTable();
        TotalItems = dtbUsers.Rows.Count;
    }

	private void ChildDepartment(int DeptId, string strTemp)
	{
		foreach (DataRow dr in DepartmentDao.SelectChildAll(DeptId).Rows)
		{
			// The option value is the dept_id. The option starts selected when it equals the bound
			// strDeptId, which is filled only on POST.
			listDeptId.Add(new SelectListItem(strTemp + dr["dept_name"], Convert.ToString(dr["dept_id"]), Convert.ToString(dr["dept_id"]) == strDeptId));
			// Recursion stops at departments that return no child rows.
			ChildDepartment(Convert.ToInt32(dr["dept_id"]), strTemp + "　");
		}
	}

	public string DisplayMobile(string mobile, bool isHideMobile)
	{
		return isHideMobile ? "" : mobile;
	}
    }
}

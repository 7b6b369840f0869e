/*
 * Creates a department. OnGet builds the parent dropdown, starting with a "-1" top-level entry and
 * then listing the department tree recursively from root 0, with one more underscore for each
 * level. OnPost refuses a name or number that already exists, otherwise inserts the department,
 * and then calls OnGet so the dropdown is rebuilt for the returned page. Manager and leader are
 * stored by id only; their name fields are bound but not saved.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using ExpressOA.Code;
using Brasator.FlowCore.Data;

namespace ExpressOA.Pages.system.dept
{

	[ValidateAntiForgeryToken]
	[Authorize]
	public class newModel : PageModel
	{
		protected string strTemp = string.Empty;
		public string strTopMessage = string.Empty;
		public string strMessage = string.Empty;
		private readonly IStringLocalizer<newModel> _stringLocalizer;
		public newModel(IStringLocalizer<newModel> stringLocalizer)
		{
			_stringLocalizer = stringLocalizer;
		}

		[BindProperty]
		public string strDeptNo { get; set; } = default!;

		[BindProperty]
		public string strDeptName { get; set; } = default!;

		[BindProperty]
		public List<SelectListItem> listParentDept { get; set; } = default!;

		[BindProperty]
		public string strParentDept { get; set; } = default!;

		[BindProperty]
		public string ManagerId { get; set; } = default!;

		[BindProperty]
		public string ManagerName { get; set; } = default!;

		[BindProperty]
		public string LeaderId { get; set; } = default!;

		[BindProperty]
		public string LeaderName { get; set; } = default!;

		[BindProperty]
		public string strTelNo { get; set; } = default!;

		[BindProperty]
		public string strDeptFunc { get; set; } = default!;
		public void OnGet()
		{
			listParentDept = new List<SelectListItem> { new SelectListItem { Text = "+" + _stringLocalizer["TopDepartment"], Value = "-1" } };
			// The root id 0 is the same value OnPost stores for a department with no parent.
			ChildDepartment(0, "_");
		}

		public void OnPost()
		{
			DataTable dtbDept = DepartmentDao.SelectAll();
			// The name is always compared, but the number only when one was entered, so several
			// departments may have an empty number.
			if (dtbDept.AsEnumerable().Any(dr => dr["dept_name"].ToString() == strDeptName || (!string.IsNullOrEmpty(strDeptNo) && dr["dept_no"].ToString() == strDeptNo)))
			{
				strMessage = "<span style=color:#ff0000>" + _stringLocalizer["DepartmentNameorCodeAlreadyExists"] + "</span>";
			}
			else
			{
				// An empty, non-numeric or non-positive parent becomes 0; for example, the
				// top-level option "-1" is stored as parent 0, that is, a root department.
				DepartmentDao.Insert(new DepartmentData { DeptNo = strDeptNo, DeptName = strDeptName, ParentDept = int.TryParse(strParentDept, out int intParentDept) && intParentDept > 0 ? intParentDept : 0,
					Manager = ManagerId, Leader = LeaderId, TelNo = strTelNo, DeptFunc = strDeptFunc });
				strMessage = "<span style=color:#ff0000>" + _stringLocalizer["AddSuccessfully"] + "</span>";
			}
			// OnGet runs after both outcomes to refill listParentDept, so the dropdown shows the
			// new department and keeps the posted parent selected.
			OnGet();
		}

		/// <summary>
		/// 递归方法取出当前部门下子部门
		/// </summary>
		/// <param name="DeptId">当前部门Id</param>
		/// <param name="strTemp">默认“_”用于-拼接</param>
		private void ChildDepartment(int DeptId, string strTemp)
		{
			// The recursion ends at departments that have no children.
			foreach (DataRow dr in DepartmentDao.SelectChildAll(DeptId).Rows)
			{
				// Example: a root department "Sales" appears as "_Sales" and its child "East" as
				// "__East"; the entry whose id matches the posted parent is marked selected.
				listParentDept.Add(new SelectListItem { Text = strTemp + dr["dept_name"], Value = dr["dept_id"].ToString(), Selected = dr["dept_id"].ToString() == strParentDept });
				// The cast requires dept_id to be held as an int in the DataTable.
				ChildDepartment((int)dr["dept_id"], strTemp + "_");
			}
		}


	}
}

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using ExpressOA.Code;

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

		}

		public void OnPost()
		{

		}

		/// <summary>
		/// 递归方法取出当前部门下子部门
		/// </summary>
		/// <param name="DeptId">当前部门Id</param>
		/// <param name="strTemp">默认“_”用于-拼接</param>
		private void ChildDepartment(int DeptId, string strTemp)
		{

		}


	}
}

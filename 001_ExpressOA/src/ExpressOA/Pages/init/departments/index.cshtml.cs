using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;

using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using ExpressOA.Code;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.init.departments
{
    /// <summary>
    /// Antiforgery is validated on POST only; GET requests skip the check.
    /// </summary>
    [ValidateAntiForgeryToken]
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
       /// <summary>
       /// These bind on POST only, since SupportsGet is not set; a GET leaves them null.
       /// </summary>
       [BindProperty]
        public string strUserName{get;set;}
       [BindProperty]
        public string strDeptId{get;set;}
       /// <summary>
       /// Bound as a POST field too, so the dropdown items are not kept from a prior GET unless
       /// rebuilt.
       /// </summary>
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
	/// <summary>
	/// Lets the view tell a search result apart from the first empty load.
	/// </summary>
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
    }
    public void OnPost()
    {
    }

	private void ChildDepartment(int DeptId, string strTemp)
	{

	}

	public string DisplayMobile(string mobile, bool isHideMobile)
	{
		return null;
	}
    }
}

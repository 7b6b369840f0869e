using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;

using System.Text;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using ExpressOA.Code;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.init.select
{
    /// <summary>
    /// Sign-in is required before the colleague picker loads.
    /// </summary>
    [Authorize]
    public class user_selectModel : PageModel
    {
        private readonly IStringLocalizer<user_selectModel> _stringLocalizer;
       /// <summary>
       /// SupportsGet lets to_id and to_name arrive on the GET query string; without it they bind
       /// only on POST.
       /// </summary>
       [BindProperty(Name="to_id",SupportsGet=true)]
        public string strToId{get;set;}
       [BindProperty(Name="to_name",SupportsGet=true)]
        public string strToName{get;set;}
    	private string toId;
	private string toName;
	protected StringBuilder sbDept;
	protected string strTemp;
	private string strClassName;
	public string strUserText;

		public user_selectModel(IStringLocalizer<user_selectModel> stringLocalizer)
    		{
        		_stringLocalizer = stringLocalizer;
        	}
        public void OnGet()
        {
        }

		private void ChildDepartment(int deptId, string strTemp)
	{

	}

		/// <summary>
		/// Returns null for every department, so callers must handle a null name list.
		/// </summary>
		private string GetUserNames(int deptId)
	{
		return null;
	}
    }
}

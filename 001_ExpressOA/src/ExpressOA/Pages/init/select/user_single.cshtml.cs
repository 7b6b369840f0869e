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
    /// Sign-in is required before the single colleague picker loads.
    /// </summary>
    [Authorize]
    public class user_singleModel : PageModel
    {
        private readonly IStringLocalizer<user_singleModel> _stringLocalizer;
       /// <summary>
       /// to_id and to_name bind from the query string on GET because SupportsGet is set.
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

		public user_singleModel(IStringLocalizer<user_singleModel> stringLocalizer)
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
		/// Always returns null here; any caller concatenating the result gets an empty piece.
		/// </summary>
		private string GetUserNames(int deptId)
	{
		return null;
	}
    }
}

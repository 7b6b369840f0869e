using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using ExpressOA.Code;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.flow.view
{
    /// <summary>
    /// Sign-in is required to view a workflow diagram.
    /// </summary>
    [Authorize]
    public class diagramModel : PageModel
    {
        private readonly IStringLocalizer<diagramModel> _stringLocalizer;
       /// <summary>
       /// The query key is id; a missing or invalid value binds as 0.
       /// </summary>
       [BindProperty(Name="id",SupportsGet=true)]
        public int intFlowId{get;set;}
    	private int flowId;
	public string strTitle;
	public int intFlowType;
	public string strTypeName;
	public string strFlowDesc;
	public string strVmlDiv;
	public string strVmlLine;

		public diagramModel(IStringLocalizer<diagramModel> stringLocalizer)
    		{
        		_stringLocalizer = stringLocalizer;
        	}
        public void OnGet()
        {
        }
    }
}

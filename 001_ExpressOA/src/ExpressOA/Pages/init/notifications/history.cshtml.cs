using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;

using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using ExpressOA.Code;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;

namespace ExpressOA.Pages.init.notifications
{
    /// <summary>
    /// Sign-in is required to read or clear notification history.
    /// </summary>
    [Authorize]
    public class historyModel : PageModel
    {
        /// <summary>
        /// Typed to indexModel, so strings resolve from the notifications index resources, not a
        /// history-specific set.
        /// </summary>
        private readonly IStringLocalizer<indexModel> _stringLocalizer;
        private long currentPage;
    	public long TotalItems;
    	public int PageSize;
	    public string strPager;
        /// <summary>
        /// The query key is pager, not CurrentPage; paging links must use that name.
        /// </summary>
        [BindProperty(Name="pager",SupportsGet=true)]
        public long CurrentPage {get;set;}
        /// <summary>
        /// Always 0, so any loop from 1 to TotalPages renders no page links.
        /// </summary>
        public long TotalPages
        {get{
             return 0L;
        }}
	public System.Data.DataTable dtbNotification;
	public string strMessage;

		public historyModel(IStringLocalizer<indexModel> stringLocalizer)
    		{
        		_stringLocalizer = stringLocalizer;
        	}
        public void OnGet()
        {
        }
    /// <summary>
    /// Reached as a GET handler via handler=DelAll on the query string.
    /// </summary>
    public void OnGetDelAll()
    {
    }
    public void OnGetDelOne()
    {
    }
	public string FormatTime(string noticeTime)
	{
		return null;
	}

	public string GotoUrl(string strUrl)
	{
		return null;
	}

	public string FormatNotificationContent(string zhContent, string content, string parameter)
	{
		return null;
	}

	public string GetWorkflowName(string strRunId, string strNotificationType)
	{
		return null;
	}
    }
}

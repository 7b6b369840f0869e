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
    /// Sign-in is required to view or mark notifications read.
    /// </summary>
    [Authorize]
    public class indexModel : PageModel
    {
        private readonly IStringLocalizer<indexModel> _stringLocalizer;

		public indexModel(IStringLocalizer<indexModel> stringLocalizer)
    		{
        		_stringLocalizer = stringLocalizer;
        	}
	public System.Data.DataTable dtbNotification;
	public string strMessage;

    public void OnGet()
    {
    }

    /// <summary>
    /// Returns null, which Razor Pages treats like a void handler and renders the page.
    /// </summary>
    public ActionResult OnGetReadOne()
    {
        return null;
    }
    /// <summary>
    /// Invoked by handler=ReadAll on a GET request.
    /// </summary>
    public void OnGetReadAll()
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

/*
 * Serves a script: GetScriptString returns the text for the bound id into strHtmlText, and the
 * response is typed as UTF-8 JavaScript.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.init;

[Authorize]
public class jsModel : PageModel
{
    private string strValue1;

    public string? strHtmlText;

    [BindProperty(Name = "id", SupportsGet = true)]
    public string? strId { get; set; }

    public void OnGetAsync()
    {
        strHtmlText = new Brasator.FlowCore.ScriptPage().GetScriptString(strId);
        Response.ContentType = "text/javascript; charset=utf-8";
    }
}

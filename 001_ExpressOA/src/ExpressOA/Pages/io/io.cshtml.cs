/*
 * Serves the same script output as the signed-in js page, without an Authorize attribute and under
 * the "openEndpoints" rate-limiting policy: the bound id goes to GetScriptString, and the response
 * is typed as UTF-8 JavaScript.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.RateLimiting;

namespace ExpressOA.Pages.io;

[EnableRateLimiting("openEndpoints")]
public class jsModel : PageModel
{
    private string strValue1;
    private string strValue2;

    [BindProperty(Name = "id", SupportsGet = true)]
    public string? strId { get; set; }

    [BindProperty(Name = "name", SupportsGet = true)]
    public string? strName { get; set; }

    public string? strHtmlText;

    public void OnGetAsync()
    {
        strHtmlText = new Brasator.FlowCore.ScriptPage().GetScriptString(strId);
        Response.ContentType = "text/javascript; charset=utf-8";
    }
}

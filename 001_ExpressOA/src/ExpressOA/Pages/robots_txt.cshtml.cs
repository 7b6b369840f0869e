/*
 * Serves the configured robots.txt text from BaseData.StaticProperty.strRobots_Txt as UTF-8 plain
 * text, writing the bytes straight into the response body so that no Razor view is rendered.
 */
using ExpressOA.Base;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Primitives;

using System.ComponentModel.DataAnnotations;

namespace ExpressOA.Pages
{
    /// <summary>
    /// Requests are throttled under the "openEndpoints" rate-limiter policy.
    /// </summary>
    [EnableRateLimiting("openEndpoints")]
    public class robots_txtModel : PageModel
    {
        public IActionResult OnGetAsync()
        {
            Response.ContentType = "text/plain;charset=UTF-8";
            Response.Body.Write(System.Text.Encoding.UTF8.GetBytes(BaseData.StaticProperty.strRobots_Txt));
            // The body is complete; rendering the view would try to set headers again.
            return new EmptyResult();
        }
    }
}

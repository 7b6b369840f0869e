using ExpressOA.Model;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.StaticFiles;
using System.Data.Common;
using System.Dynamic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Primitives;
using System.Web;
using AspNetCoreGeneratedDocument;
using ExpressOA.Common;

namespace ExpressOA.Pages.flow.type;

/// <summary>
/// The attribute covers every handler in the class, including the named ones below.
/// </summary>
[Authorize]
public class step_formsModel : PageModel
{
    public void OnGet()
    {
    }
    /// <summary>
    /// Reached through the handler name "ShortCode", for example ?handler=ShortCode, not through a
    /// plain GET.
    /// </summary>
    public ActionResult OnGetShortCode()
    {
        return null;
    }
    public ActionResult OnGetQrCode()
    {
        return null;
    }
}

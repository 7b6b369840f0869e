/*
 * Serves the step forms page and two helper handlers. One returns a random short code as JSON, and
 * the other returns a PNG QR code for the text given in the query string.
 */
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

namespace ExpressOA.Pages.flow.type;

[Authorize]
public class step_formsModel : PageModel
{
    public void OnGet()
    {
    }
    /// <summary>
    /// Called as the ShortCode handler; each request makes a new code from ImageHelper.IdGenerator.
    /// </summary>
    public ActionResult OnGetShortCode()
    {
        // 开放表单链接的随机短码
        return new JsonResult(new { code = Brasator.FlowCore.ImageHelper.IdGenerator() });
    }
    public ActionResult OnGetQrCode()
    {
        // 文本（?text=，如开放表单的链接）的二维码 PNG
        string strText = Request.Query["text"].ToString();
        if (strText == "")
        {
            return BadRequest();
        }
        // The generated image bytes are returned inline as image/png.
        return File(Brasator.FlowCore.ImageHelper.MakeQrCode(strText), "image/png");
    }
}

using ExpressOA.Base;
using ExpressOA.Code;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Brasator.FlowCore;

namespace ExpressOA.Pages.system.connector
{

    [ValidateAntiForgeryToken]
    [Authorize]
    public class indexModel : PageModel
    {
        public void OnGet()
        {

        }

        public async Task<ActionResult> OnPostSendSms()
        {

            return new JsonResult(new { result = true, message = "" });
        }
    }
}

/*
 * Authorized page model with no handlers; it only exposes the strPdfError field to its view.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace ExpressOA.Pages.flow.archiving
{
    [Authorize]
    public class testModel : PageModel
    {

        public string strPdfError;
    }

}

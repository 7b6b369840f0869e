using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Developer;
using Microsoft.AspNetCore.RateLimiting;
using System.Threading.RateLimiting;

namespace Brasator.FlowCore.Controllers
{
    /// <summary>
    /// The multi-page route is distinct from convert_html_pdf, so each endpoint keeps its own URL.
    /// </summary>
    [ApiController]
    [Route("webapi/v2/power/convert_multi_html_pdf")]
    [EnableRateLimiting("webAPI")]
    public class PowerMultiHtmlToPdfController : ControllerBase
    {
        /// <summary>
        /// multiSettings binds from the request body, and an invalid model returns 400 before this
        /// method runs.
        /// </summary>
        [HttpPost]
        public MultiHtmlToPdfResult Post(MultiHtmlToPdfSettings multiSettings)
        {
            return null;
        }
    }
}

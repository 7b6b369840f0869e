using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Developer;
using Microsoft.AspNetCore.RateLimiting;
using System.Threading.RateLimiting;

namespace Brasator.FlowCore.Controllers
{
    /// <summary>
    /// This endpoint is limited by the same "webAPI" policy as the Word conversion endpoint.
    /// </summary>
    [ApiController]
    [EnableRateLimiting("webAPI")]
    [Route("webapi/v2/power/convert_html_pdf")]
    public class PowerHtmlToPdfController : ControllerBase
    {
        /// <summary>
        /// convertSettings binds from the request body, and validation errors return 400
        /// automatically.
        /// </summary>
        [HttpPost]
        public HtmlToPdfResult Post(HtmlToPdfSettings convertSettings)
        {
            return null;
        }
    }
}

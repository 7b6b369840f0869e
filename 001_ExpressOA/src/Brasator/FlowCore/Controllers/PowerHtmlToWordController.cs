using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Developer;
using Microsoft.AspNetCore.RateLimiting;
using System.Threading.RateLimiting;

namespace Brasator.FlowCore.Controllers
{
    /// <summary>
    /// Conversion requests share the "webAPI" limit with the other v2 endpoints.
    /// </summary>
    [EnableRateLimiting("webAPI")]
    [ApiController]
    [Route("webapi/v2/power/convert_html_docx")]
    public class PowerHtmlToWordController : ControllerBase
    {
        /// <summary>
        /// convertSettings binds from the request body, and a malformed body gets an automatic 400.
        /// </summary>
        [HttpPost]
        public HtmlToDocxResult Post(HtmlToDocxSettings convertSettings)
        {
            return null;
        }
    }
}

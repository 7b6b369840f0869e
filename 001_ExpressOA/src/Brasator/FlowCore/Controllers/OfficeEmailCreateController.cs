using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;
using System.Threading.RateLimiting;
using System.Threading.Tasks;

namespace Brasator.FlowCore.Controllers
{
    /// <summary>
    /// The "webAPI" policy limits this endpoint; rejected requests are answered by the limiter, not
    /// this controller.
    /// </summary>
    [Route("webapi/v2/office/email/create")]
    [EnableRateLimiting("webAPI")]
    [ApiController]
    public class OfficeEmailCreateController : ControllerBase
    {
        /// <summary>
        /// emailModel binds from the JSON body, and model validation errors short-circuit with an
        /// automatic 400.
        /// </summary>
        [HttpPost]
        public async Task<OfficeEmailCreateResult> Post(OfficeEmailModel emailModel)
        {
            return null;
        }
    }
}

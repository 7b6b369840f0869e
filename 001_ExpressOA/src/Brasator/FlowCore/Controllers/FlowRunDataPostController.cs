using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using System.Threading.RateLimiting;
using System.Threading.Tasks;
using Brasator.FlowCore;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers
{
    /// <summary>
    /// The "webAPI" limiter policy must be registered at startup under this exact name, or requests
    /// to this endpoint fail at run time.
    /// </summary>
    [Route("webapi/v2/flow/run_data/post")]
    [ApiController]
    [EnableRateLimiting("webAPI")]
    public class FlowRunDataPostController : ControllerBase
    {
        /// <summary>
        /// With ApiController, the complex parameter binds from the request body, and an invalid
        /// model gets an automatic 400.
        /// </summary>
        [HttpPost]
        public async Task<FlowRunDataPostResult> Post(FlowRunDataPost dataPost)
        {
            return null;
        }
    }
}

using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;
using Microsoft.AspNetCore.Mvc;
using System.Threading.RateLimiting;
using System.Threading.Tasks;

namespace Brasator.FlowCore.Controllers
{
    /// <summary>
    /// The route uses "workreport" as a single lowercase word, and clients must match it.
    /// </summary>
    [EnableRateLimiting("webAPI")]
    [ApiController]
    [Route("webapi/v2/office/workreport/create")]

    public class OfficeWorkReportCreateController : ControllerBase
    {
        /// <summary>
        /// workReportModel binds from the JSON body, and invalid input returns 400 before this
        /// method runs.
        /// </summary>
        [HttpPost]
        public async Task<OfficeWorkReportCreateResult> Post(OfficeWorkReportModel workReportModel)
        {
            return null;
        }
    }
}

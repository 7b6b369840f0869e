using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using System.Threading.RateLimiting;
using System.Threading.Tasks;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers
{
    /// <summary>
    /// The route segment is spelled "ancmt", and clients must call it exactly so.
    /// </summary>
    [Route("webapi/v2/office/ancmt/create")]
    [ApiController]
    [EnableRateLimiting("webAPI")]
    public class OfficeAnnouncementCreateController : ControllerBase
    {
        /// <summary>
        /// ancmtModel binds from the JSON body, and validation failures return 400 before this
        /// method runs.
        /// </summary>
        [HttpPost]
        public async Task<OfficeAnnouncementCreateResult> Post(OfficeAnnouncementModel ancmtModel)
        {
            return null;
        }
    }
}

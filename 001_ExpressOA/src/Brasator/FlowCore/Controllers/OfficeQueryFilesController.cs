using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Developer;
using Microsoft.AspNetCore.RateLimiting;
using System.Threading.RateLimiting;

namespace Brasator.FlowCore.Controllers
{
    /// <summary>
    /// Although it is a query, this GET still counts against the shared "webAPI" limit.
    /// </summary>
    [Route("webapi/v2/office/query/files")]
    [EnableRateLimiting("webAPI")]
    [ApiController]
    public class OfficeQueryFilesController : ControllerBase
    {
        /// <summary>
        /// attachmentId binds from the query string and is null when the parameter is absent.
        /// </summary>
        [HttpGet]
        public OfficeQueryFilesResult Get(string attachmentId)
        {
            return null;
        }
    }
}

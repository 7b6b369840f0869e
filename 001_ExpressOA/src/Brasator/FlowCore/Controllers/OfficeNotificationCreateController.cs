using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;
using System.Threading.RateLimiting;

namespace Brasator.FlowCore.Controllers
{
    /// <summary>
    /// Attribute order has no effect; routing, API behavior and rate limiting apply the same way in
    /// any order.
    /// </summary>
    [ApiController]
    [Route("webapi/v2/office/notification/create")]
    [EnableRateLimiting("webAPI")]
    public class OfficeNotificationCreateController : ControllerBase
    {
        /// <summary>
        /// notificationModel binds from the request body, and an invalid model yields 400
        /// automatically.
        /// </summary>
        [HttpPost]
        public OfficeNotificationCreateResult Post(OfficeNotificationModel notificationModel)
        {
            return null;
        }
    }
}

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;
namespace Brasator.FlowCore.Controllers {

	/// <summary>
	/// 获取工作流实例的讨论数据
	/// 
	/// 
	/// https://localhost:50001/webapi/v2/flow/query/run_comments?workflowId=84690&userId=<userId>
	/// </summary>
    [Route("webapi/v2/flow/query/run_comments")]
	[ApiController]
	[EnableRateLimiting("webAPI")]
	public class FlowQueryRunCommentsController : ControllerBase {

		/// <summary>
		/// 获取工作流实例的讨论数据
		/// </summary>
		/// <param name="workflowId"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		[HttpGet]
		public FlowQueryRunCommentsResult Get(long workflowId, string userId) {

			// Both arguments bind from the query. A missing workflowId becomes 0 and a missing
			// userId null. The "webAPI" policy name must match a registered limiter.
			return new FlowQueryRunCommentsResult();
		}

	}
}

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;
namespace Brasator.FlowCore.Controllers {

	/// <summary>
	/// 获取工作流RunSteps数据
	/// 
	/// https://localhost:50001/webapi/v2/flow/query/run_steps?workflowId=84690&userId=<userId>
	/// </summary>
    [Route("webapi/v2/flow/query/run_steps")]
	[ApiController]
	[EnableRateLimiting("webAPI")]
	public class FlowQueryRunStepsController : ControllerBase {

		/// <summary>
		/// 获取工作流实例步骤数据
		/// </summary>
		/// <param name="workflowId"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		[HttpGet]
		public FlowQueryRunStepsResult Get(long workflowId, string userId) {

			// workflowId and userId bind from the query string. Omitting them yields 0 and null
			// rather than a binding error, because neither is marked required.
			return new FlowQueryRunStepsResult();
		}

	}
}

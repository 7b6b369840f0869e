/*
 * Returns one workflow run's data under the run_data/get route, with the same body as the
 * query/run_data route. FlowApi.View passes the run row to a callback that fills FlowRunDataList
 * from FlowApi.RunData.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;
namespace Brasator.FlowCore.Controllers {

	/// <summary>
	/// 获取工作流实例的RunData
	/// 
	/// 此接口返回不完整内容，表单字段需要会调表单的Get接口
	/// </summary>
    [Route("webapi/v2/flow/run_data/get")]
	[ApiController]
	[EnableRateLimiting("webAPI")]
	public class FlowRunDataGetController : ControllerBase {

		/// <summary>
		/// 获取工作流实例的RunData
		/// </summary>
		/// <param name="workflowId"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		[HttpGet]
		public FlowRunDataGetResult Get(long workflowId, string userId) {
			FlowRunDataGetResult result = new FlowRunDataGetResult();
			return FlowApi.View(HttpContext, workflowId, userId, result, run => result.FlowRunDataList = FlowApi.RunData(workflowId, run));
		}

	}
}

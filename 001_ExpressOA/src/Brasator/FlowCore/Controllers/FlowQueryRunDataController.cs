/*
 * Returns the data of one workflow run as FlowRunDataList, built by FlowApi.RunData from the
 * workflow id and the run row that FlowApi.View passes to its callback.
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
	[Route("webapi/v2/flow/query/run_data")]
	[ApiController]
	[EnableRateLimiting("webAPI")]
	public class FlowQueryRunDataController : ControllerBase {

		/// <summary>
		/// 获取工作流实例的RunData
		/// </summary>
		/// <param name="workflowId"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		[HttpGet]
		public FlowQueryRunDataResult Get(long workflowId, string userId) {

			// The callback captures this same instance that is passed to View, so the list it sets
			// lands on the object View receives.
			FlowQueryRunDataResult result = new FlowQueryRunDataResult();
			return FlowApi.View(HttpContext, workflowId, userId, result, run => result.FlowRunDataList = FlowApi.RunData(workflowId, run));
		}

	}
}

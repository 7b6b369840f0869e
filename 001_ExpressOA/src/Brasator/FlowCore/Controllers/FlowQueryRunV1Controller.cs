/*
 * Returns the basic data of one workflow run to an apiKey caller on a route with no rate-limit
 * attribute. FlowApi.AuthorizeV1 checks the key and may change userId through ref, and
 * FlowApi.FillRun then fills the result as in the v2 route.
 */
using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers {

	/// <summary>
	/// 获取工作流RunBasicData数据
	/// 
	/// 只要RunBasicData，其他数据的获取受限。
	/// https://localhost:50001/webapi/v1/flow/query/run?apiKey=<apiKey>&workflowId=2682800&userId=<userId>
	/// </summary>
    [Route("webapi/v1/flow/query/run")]
	[ApiController]
	public class FlowQueryRunV1Controller : ControllerBase {

		/// <summary>
		/// 获取工作流RunBasicData数据
		/// </summary>
		/// <param name="apiKey"></param>
		/// <param name="workflowId"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		[HttpGet]
		public FlowQueryRunResultV1 Get(string apiKey, long workflowId, string userId) {

			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
			// ReturnCode starts as a failure. On the authorized path it is left to FillRun, and on
			// rejection only the error message is added.
			FlowQueryRunResultV1 result = new FlowQueryRunResultV1 { ReturnCode = FlowApi.Failure, WorkflowId = workflowId };
			if (FlowApi.AuthorizeV1(HttpContext, apiKey, ref userId, out string error))
				FlowApi.FillRun(result, workflowId, userId);
			else
				result.ErrorMessage = error;
			result.TotalMilliseconds = FlowApi.Milliseconds(watch);
			return result;
		}

	}
}

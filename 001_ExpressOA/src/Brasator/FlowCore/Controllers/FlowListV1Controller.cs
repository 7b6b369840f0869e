/*
 * Serves the v1 flow list to an apiKey caller. FlowApi.AuthorizeV1 checks the key, and
 * FlowListRequest.Fill then returns the total count and one page of flows for that user. The
 * result starts as a failure and becomes a success only on the authorized path, while the elapsed
 * time is filled on both paths.
 */
using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers {

    /// <summary>
    /// 获取工作流列表
    /// 
    /// apikey方式调用，访问受限，测试用API
	/// 
    /// 测试：
    /// https://localhost:50001/webapi/v1/flow/list?apiKey=<apiKey>&userId=<userId>&pageSize=0&pageIndex=0
	/// 
    /// </summary>
    [Route("webapi/v1/flow/list")]
	[ApiController]
	public class FlowListV1Controller : ControllerBase {

		/// <summary>
		///获取工作流列表
		/// </summary>
		/// <param name="apiKey"></param>
		/// <param name="userId"></param>
		/// <param name="pageSize"></param>
		/// <param name="pageIndex"></param>
		/// <returns></returns>
		[HttpGet]
		public FlowListResultV1  Get(string apiKey, string userId,long pageSize, long pageIndex) {

			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
			FlowListResultV1 result = new FlowListResultV1 { ReturnCode = FlowApi.Failure };
			// userId is passed by ref, so Fill receives whatever value AuthorizeV1 leaves in it,
			// which may differ from the query value.
			if (FlowApi.AuthorizeV1(HttpContext, apiKey, ref userId, out string error)) {
				(result.TotalItems, result.FlowList) = FlowListRequest.Fill(userId, pageSize, pageIndex);
				result.ReturnCode = FlowApi.Success;
			} else
				result.ErrorMessage = error;
			result.TotalMilliseconds = FlowApi.Milliseconds(watch);
			return result;
		}

	}
}

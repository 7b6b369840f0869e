/*
 * Returns a user's recent flows. FlowApi.Authorize checks the caller against userId, and only on
 * success does FlowApi.RecentList build the list from userId and strId.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;
namespace Brasator.FlowCore.Controllers {

	/// <summary>
	/// 获取工作流流程
	/// 
	/// https://localhost:50001/webapi/v2/flow/recent?userId=<userId>&strId=0
	/// 
	/// </summary>
    [Route("webapi/v2/flow/recent")]
	[ApiController]
	[EnableRateLimiting("webAPI")]
	public class FlowRecentController	: ControllerBase {

		/// <summary>
		///获取工作流流程
		///</summary>
		/// <param name="userId">Email账号</param>
		/// <param name="strId">最小ID</param>
		/// <returns></returns>
		[HttpGet]
		public FlowRecentResult Get(string userId, string strId) {
			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
			bool isAuthorized = FlowApi.Authorize(HttpContext, userId, out string error);
			// On rejection the list is null rather than empty. ErrorMessage holds Authorize's out
			// value in both cases, and strId reaches RecentList as the raw query string.
			return new FlowRecentResult { ReturnCode = isAuthorized ? FlowApi.Success : FlowApi.Failure, FlowRecentList = isAuthorized ? FlowApi.RecentList(userId, strId) : null,
				ErrorMessage = error, TotalMilliseconds = FlowApi.Milliseconds(watch) };
		}

	}
}

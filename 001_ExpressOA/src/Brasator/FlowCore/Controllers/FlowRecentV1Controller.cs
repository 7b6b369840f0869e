/*
 * Returns a user's recent flows to an apiKey caller. FlowApi.AuthorizeV1 checks the key, and
 * because userId is passed by ref it may change the user that RecentList then receives.
 */
using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers {

	/// <summary>
	/// 获取工作流流程
	/// 
	/// 测试：
	/// https://localhost:50001/webapi/v1/flow/recent?apiKey=<apiKey>&userId=<userId>&strId=0
	/// 
	/// </summary>
    [Route("webapi/v1/flow/recent")]
	[ApiController]
	public class FlowRecentV1Controller : ControllerBase {

		/// <summary>
		///获取工作流流程
		///</summary>
		/// <param name="apiKey">密钥APIKEY</param>
		/// <param name="userId">Email账号</param>
		/// <param name="strId">最小ID</param>
		/// <returns></returns>
		[HttpGet]
		public FlowRecentResultV1  Get(string apiKey, string userId, string strId) {

			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
			bool isAuthorized = FlowApi.AuthorizeV1(HttpContext, apiKey, ref userId, out string error);
			// Failure gives a null list. strId passes through unparsed, and ErrorMessage carries
			// AuthorizeV1's out value on both paths.
			return new FlowRecentResultV1 { ReturnCode = isAuthorized ? FlowApi.Success : FlowApi.Failure, FlowRecentList = isAuthorized ? FlowApi.RecentList(userId, strId) : null,
				ErrorMessage = error, TotalMilliseconds = FlowApi.Milliseconds(watch) };
		}

	}
}

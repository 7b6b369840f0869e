using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers {

    /// <summary>
    /// 提交讨论数据(只发讨论意见)
    /// </summary>
    [Route("webapi/v2/flow/run_comment/post")]
	[ApiController]
	[EnableRateLimiting("webAPI")]
	public class FlowRunCommentPostController : ControllerBase {


		/// <summary>
		/// 提交讨论数据(只发讨论意见)
		/// </summary>
		/// <param name="commentPost"></param>
		/// <returns></returns>
		[HttpPost]
		public async Task<FlowRunCommentPostResult> Post(FlowRunCommentPost commentPost) {

			// As a complex type under ApiController, commentPost binds from the JSON request body,
			// and an invalid model returns 400 before this method runs.
			return new FlowRunCommentPostResult();
		}
	}
}

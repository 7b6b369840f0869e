using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers {

	/// <summary>
	/// 获取附件的Files列表，json
	/// 
    /// https://localhost:50001/webapi/v2/flow/query/files?attachmentId=2304001
	/// </summary>
    [Route("webapi/v2/flow/query/files")]
	[ApiController]
	[EnableRateLimiting("webAPI")]
	public class FlowQueryFilesController : ControllerBase {

		/// <summary>
		/// 获取附件的Files列表
		/// </summary>
		/// <param name="attachmentId"></param>
		/// <returns></returns>
		[HttpGet]
		public FlowQueryFilesResult Get( string attachmentId) {

			// attachmentId binds as a string, not a number, so any query text reaches this method
			// unparsed. A missing value arrives as null.
			return new FlowQueryFilesResult();
		}

	}
}

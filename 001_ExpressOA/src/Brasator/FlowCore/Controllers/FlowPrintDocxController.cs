/*
 * Returns a Word print of one workflow's form under the webAPI rate-limit policy by handing every
 * argument to FlowPrint.PrintResultAsync.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers {

	/// <summary>
    /// 获取工作流实例打印Word文件
	/// 
    /// 测试：
    /// https://localhost:50001/webapi/v2/flow/print/docx?workflowId=835399&formId=7249965&userId=<userId>&culture=zh-CN
	/// 文件是bin64编码的，可以传回给Angular客户端，保存文件，然后打开。
    /// 
    /// </summary>
	[ApiController]
    [Route("webapi/v2/flow/print/docx")]
	[EnableRateLimiting("webAPI")]
	public class FlowPrintDocxController : ControllerBase {

		/// <summary>
		/// 获取工作流实例打印Word文件
		/// </summary>
		/// <param name="workflowId"></param>
		/// <param name="formId"></param>
		/// <param name="userId"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		[HttpGet]
		public async Task<FlowPrintResult> Get(long workflowId, int formId,string userId, string culture) {
			// The trailing flags are true and false here, while the PDF route passes false and its
			// conformance option. The first flag is therefore what separates this Word route from
			// the PDF one, and conformance is never requested here.
			return await FlowPrint.PrintResultAsync(HttpContext, workflowId, formId, userId, culture, true, false);
		}

	}
}

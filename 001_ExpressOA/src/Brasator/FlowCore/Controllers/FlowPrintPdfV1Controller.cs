using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers {

	/// <summary>
	/// 获取工作流实例打印Pdf文件
	/// 
	/// 接口调用需要使用window.open
	/// 
	/// https://localhost:50001/webapi/v1/flow/print/pdf?apiKey=<apiKey>&workflowId=2682800&formId=1&userId=<userId>&culture=zh-CN
	/// https://localhost:50001/webapi/v1/flow/print/pdf?apiKey=<apiKey>&workflowId=2683266&formId=2&userId=<userId>&culture=zh-CN
	/// 
	/// </summary>
    [Route("webapi/v1/flow/print/pdf")]
	[ApiController]
	public class FlowPrintPdfV1Controller : ControllerBase {

		/// <summary>
		/// 获取工作流实例打印Pdf文件
		/// </summary>
		/// <param name="apiKey"></param>
		/// <param name="workflowId"></param>
		/// <param name="formId"></param>
		/// <param name="userId"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		[HttpGet]
		public FlowPrintResultV1 Get(string apiKey, long workflowId, int formId, string userId, string culture, bool pdfConformancePdf_A1A =false) {
			// This route carries no rate limiting, unlike the v2 PDF route. pdfConformancePdf_A1A
			// defaults to false when omitted. workflowId and formId bind to 0 when missing.
			return new FlowPrintResultV1();
		}

	}
}

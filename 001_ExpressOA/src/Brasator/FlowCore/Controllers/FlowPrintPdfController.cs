/*
 * Returns a PDF print of one workflow's form through FlowPrint.PrintResultAsync, the same call the
 * Word route uses, under the webAPI rate-limit policy.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;
namespace Brasator.FlowCore.Controllers {

	/// <summary>
	/// 获取工作流实例打印Pdf文件
	/// 
	/// https://localhost:50001/webapi/v2/flow/print/pdf?workflowId=835501&formId=7250148&userId=<userId>&culture=zh-CN
	/// </summary>
    [Route("webapi/v2/flow/print/pdf")]
	[ApiController]
	[EnableRateLimiting("webAPI")]
	public class FlowPrintPdfController : ControllerBase {

		/// <summary>
		/// 获取工作流实例打印Pdf文件
		/// </summary>
		/// <param name="workflowId"></param>
		/// <param name="formId"></param>
		/// <param name="userId"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		[HttpGet]
		public async Task<FlowPrintResult> Get(long workflowId, int formId, string userId, string culture, bool pdfConformancePdf_A1A = false) {

			// Passing false as the first flag is what separates this route from the Word route.
			// pdfConformancePdf_A1A is an optional query value that stays false when omitted and
			// is forwarded unchanged.
			return await FlowPrint.PrintResultAsync(HttpContext, workflowId, formId, userId, culture, false, pdfConformancePdf_A1A);
		}

	}
}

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
		public async Task<FlowPrintResultV1> Get(string apiKey, long workflowId, int formId, string userId, string culture, bool pdfConformancePdf_A1A =false) {
			// This route carries no rate limiting, unlike the v2 PDF route. pdfConformancePdf_A1A
			// defaults to false when omitted. workflowId and formId bind to 0 when missing.
			// v1 接口：apiKey 经 IApiKeyProvider 对应到用户（userId 为空时即该用户，不为空时须为该用户，FlowApi.AuthorizeV1）；
			// 打印工作 workflowId 的表单 formId（编号或序号 1-3，0 为全部），文件存为附件 ReturnAttachId
			DateTime dtStartTime = DateTime.Now;
			string error;
			if (!FlowApi.AuthorizeV1(HttpContext, apiKey, ref userId, out error)) {
				return new FlowPrintResultV1 { ReturnCode = "02", ErrorMessage = error, TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString() };
			}
			(string attachId, string fileName, string printError, bool isExist) = await FlowPrint.PrintRunAsync(HttpContext, workflowId, formId, FlowApi.GetUser(userId), culture, false, pdfConformancePdf_A1A);
			return new FlowPrintResultV1 {
				ReturnCode = attachId != "" ? "01" : "02", IsExist = isExist, ReturnAttachId = attachId, ReturnFileName = fileName, ErrorMessage = printError,
				TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString()
			};
		}

	}
}

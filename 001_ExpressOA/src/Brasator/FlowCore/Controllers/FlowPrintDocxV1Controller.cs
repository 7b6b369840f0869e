using Microsoft.AspNetCore.Mvc;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers {

	/// <summary>
	/// 获取工作流实例打印Word文件
	/// 
	/// 由于接口需要文件下载，UI调用需要使用window.open
	/// https://localhost:50001/webapi/v1/flow/print/docx?apiKey=<apiKey>&workflowId=2683266&formId=1&userId=<userId>&culture=zh-CN
	/// </summary>
	[Route("webapi/v1/flow/print/docx")]
	[ApiController]
	public class FlowPrintDocxV1Controller : ControllerBase {

		/// <summary>
		/// 获取工作流实例打印Word文件
		/// </summary>
		/// <param name="apiKey"></param>
		/// <param name="workflowId"></param>
		/// <param name="formId"></param>
		/// <param name="userId"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		[HttpGet]
		public async Task<FlowPrintResultV1> Get(string apiKey, long workflowId, int formId, string userId, string culture) {
			// Unlike the v2 route, this one carries no EnableRateLimiting attribute, so the apiKey
			// query value is the only caller input that separates v1 callers.
			// v1 接口：apiKey 经 IApiKeyProvider 对应到用户（userId 为空时即该用户，不为空时须为该用户，FlowApi.AuthorizeV1）；
			// 打印工作 workflowId 的表单 formId（编号或序号 1-3，0 为全部），文件存为附件 ReturnAttachId
			DateTime dtStartTime = DateTime.Now;
			string error;
			if (!FlowApi.AuthorizeV1(HttpContext, apiKey, ref userId, out error)) {
				return new FlowPrintResultV1 { ReturnCode = "02", ErrorMessage = error, TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString() };
			}
			(string attachId, string fileName, string printError, bool isExist) = await FlowPrint.PrintRunAsync(HttpContext, workflowId, formId, FlowApi.GetUser(userId), culture, true, false);
			return new FlowPrintResultV1 {
				ReturnCode = attachId != "" ? "01" : "02", IsExist = isExist, ReturnAttachId = attachId, ReturnFileName = fileName, ErrorMessage = printError,
				TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString()
			};
		}

	}
}

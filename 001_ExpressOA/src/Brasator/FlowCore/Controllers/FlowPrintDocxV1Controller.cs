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
		public FlowPrintResultV1 Get(string apiKey, long workflowId, int formId, string userId, string culture) {
			// Unlike the v2 route, this one carries no EnableRateLimiting attribute, so the apiKey
			// query value is the only caller input that separates v1 callers.
			return new FlowPrintResultV1();
		}

	}
}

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
			// The rate-limit policy name "webAPI" has to match the registered policy exactly. A
			// missing formId binds to 0, and a missing culture binds to null before this line
			// runs.
			// v2 接口（OpenWebAPI 验证密钥与签名）：用户 userId（org_user.id，可查看该工作）打印工作 workflowId 的表单 formId（编号或序号 1-3，0 为全部），
			// 文件存为附件，回限时的下载与预览地址
			DateTime dtStartTime = DateTime.Now;
			string error = "";
			OpenWebAPI openWebAPI = new OpenWebAPI();
			if (!openWebAPI.ValidateRequest(HttpContext, ref error)) {
				Response.StatusCode = StatusCodes.Status401Unauthorized;
				return new FlowPrintResult { ReturnCode = "02", ErrorMessage = error, TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString() };
			}
			(string attachId, string fileName, string printError, bool isExist) = await FlowPrint.PrintRunAsync(HttpContext, workflowId, formId, FlowApi.GetUser(userId), culture, true, false);
			return new FlowPrintResult {
				ReturnCode = attachId != "" ? "01" : "02", IsExist = isExist, ReturnAttachId = attachId, ReturnFileName = fileName, ErrorMessage = printError,
				PreSignedDownloadUrl = openWebAPI.PreSignedDownload(attachId, fileName), PreSignedPreviewUrl = openWebAPI.PreSignedPreview(attachId, fileName),
				TotalMilliseconds = ((long)(DateTime.Now - dtStartTime).TotalMilliseconds).ToString()
			};
		}

	}
}

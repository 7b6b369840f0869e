using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;
namespace Brasator.FlowCore.Controllers {

	/// <summary>
	/// 获取工作流定义-表单关系数据
	/// 
	/// https://localhost:50001/webapi/v2/flow/query/forms_model?flowId=15&workflowId=0
	/// </summary>
    [Route("webapi/v2/flow/query/forms_model")]
	[ApiController]
	[EnableRateLimiting("webAPI")]
	public class FlowQueryFormsModelController : ControllerBase {

		/// <summary>
		/// 获取工作流定义-表单关系数据
		/// </summary>
		/// <param name="flowId"></param>
		/// <param name="workflowId"></param>
		/// <returns></returns>
		[HttpGet]
		public FlowQueryFormsModelResult Get(int flowId, long workflowId = 0) {
			// workflowId defaults to 0 when omitted, matching the sample call, while a missing
			// flowId also binds to 0. Both come from the query string.
			return new FlowQueryFormsModelResult();
		}

	}
}

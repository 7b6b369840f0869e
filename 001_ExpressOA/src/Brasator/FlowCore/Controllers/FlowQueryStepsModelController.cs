using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;

namespace Brasator.FlowCore.Controllers {

	/// <summary>
	/// 获取工作流定义-步骤数据
	/// 
	/// https://localhost:50001/webapi/v2/flow/query/steps_model?flowId=15
	/// </summary>
    [Route("webapi/v2/flow/query/steps_model")]
	[ApiController]
	[EnableRateLimiting("webAPI")]
	public class FlowQueryStepsModelController : ControllerBase {

		/// <summary>
		/// 获取工作流定义-步骤关系数据
		/// </summary>
		/// <param name="flowId"></param>
		/// <returns></returns>
		[HttpGet]
		public FlowQueryStepsModelResult Get(int flowId) {
			// Only flowId is taken. It binds from the query as an int, and a missing or unparsable
			// value leaves 0 under default binding.
			return new FlowQueryStepsModelResult();
		}

	}
}

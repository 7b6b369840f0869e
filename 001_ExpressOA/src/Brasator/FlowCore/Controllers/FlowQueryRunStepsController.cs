/*
 * Lists the processing steps recorded for one workflow run. In FlowApi.View's callback, each row
 * of WorkflowCore.GetAllRunPrcs becomes a FlowRunStepItem, with the requested workflowId copied
 * into every item.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Brasator.FlowCore.Developer;
namespace Brasator.FlowCore.Controllers {

	/// <summary>
	/// 获取工作流RunSteps数据
	/// 
	/// https://localhost:50001/webapi/v2/flow/query/run_steps?workflowId=84690&userId=<userId>
	/// </summary>
    [Route("webapi/v2/flow/query/run_steps")]
	[ApiController]
	[EnableRateLimiting("webAPI")]
	public class FlowQueryRunStepsController : ControllerBase {

		/// <summary>
		/// 获取工作流实例步骤数据
		/// </summary>
		/// <param name="workflowId"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		[HttpGet]
		public FlowQueryRunStepsResult Get(long workflowId, string userId) {

			FlowQueryRunStepsResult result = new FlowQueryRunStepsResult();
			// The row's id becomes RunPrcsId through Convert, so it must be non-null. FlowPrcs is
			// fed from to_prcs, not from a flow_prcs column, and is null when that value is null.
			// prcs_flag, host_flag, top_flag and time_out are read through FlowApi.Int.
			return FlowApi.View(HttpContext, workflowId, userId, result, run => result.FlowRunStepsList = WorkflowCore.GetAllRunPrcs(workflowId).AsEnumerable().Select(dr => new FlowRunStepItem
			{
				RunPrcsId = Convert.ToInt64(dr["id"]), WorkflowId = workflowId, PrcsId = FlowApi.Int(dr, "prcs_id"), PrcsName = FlowApi.Text(dr, "prcs_name"),
				FlowPrcs = dr["to_prcs"] == DBNull.Value ? null : FlowApi.Int(dr, "to_prcs"), UserId = FlowApi.Text(dr, "user_id"), UserName = FlowApi.Text(dr, "user_name"),
				DeptName = FlowApi.Text(dr, "dept_name"), PrcsTime = FlowApi.Time(dr, "prcs_time"), DeliverTime = FlowApi.Time(dr, "deliver_time"),
				PrcsFlag = FlowApi.Int(dr, "prcs_flag"), HostFlag = FlowApi.Int(dr, "host_flag"), TopFlag = FlowApi.Int(dr, "top_flag"), TimeOut = FlowApi.Int(dr, "time_out")
			}).ToList());
		}

	}
}
